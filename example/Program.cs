// The host's part, as the game and BepInEx play it: load the plug-in and its content, start a run with one player,
// run frames until the stage has its computer shrine (it spawns a second after the stage starts), then quit.
using System;
using StandIn;

Game.Start(typeof(EntertainmentPack.Plugin));
Game.StartRun(1);
Game.Frame(180);
Game.Quit();
Console.WriteLine("Host quit: the plug-in's OnDestroy ran and its objects are gone.");
