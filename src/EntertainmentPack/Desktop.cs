/*
 * Keeps per-player combat statistics on the server and lets a player at an arcade terminal pay to
 * book the run's next stage. Requests and status snapshots travel over two custom network message
 * types. It also decodes PCM WAV data and cuts random short fragments from it. Tick must be
 * polled: it resets all shared state when the run changes, keeps message handlers registered,
 * bumps a revision on each scene change, and once per second pushes a snapshot to browsing
 * players. A booking goes from Book to Accept, called directly on the host or through a
 * SiteCommand that Receive checks, and each result comes back as a SiteSnapshot stored in Views.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace EntertainmentPack {
  internal static class SiteServices {
    /// <summary>
    /// Input carries SiteCommand from clients to the server and Output carries SiteSnapshot from
    /// the server to clients, so both sides must use the same pair of ids.
    /// </summary>
    private const short Input = 29132;
    private const short Output = 29133;
    /// <summary>
    /// registered records whether the server's Input handler is in place; client is the
    /// NetworkClient that currently holds the Output handler.
    /// </summary>
    private static bool registered;
    private static NetworkClient client;
    private static Run run;
    private static SceneDef booked;
    private static readonly HashSet<int> routeIds = new();
    /// <summary>
    /// Holds the last active scene handle seen; -1 makes the first Tick of a run count as a scene
    /// change.
    /// </summary>
    private static int scene = -1;
    /// <summary>
    /// The server's booking version, raised on every scene change and every successful booking. A
    /// command carrying a different Revision is refused, so a choice made from an outdated snapshot
    /// cannot go through.
    /// </summary>
    private static uint revision = 1;
    private static float next;
    /// <summary>
    /// Ledgers are keyed by the owning player's master id, so minion damage and kills add to that
    /// player's totals; actions holds each master's last booking attempt time.
    /// </summary>
    private static readonly Dictionary<NetworkInstanceId, CombatLedger> ledgers = new();
    private static readonly Dictionary<NetworkInstanceId, float> actions = new();

    /// <summary>
    /// Install and Dispose must attach and detach the same five handlers; Dispose also drops the
    /// message handlers and all cached state.
    /// </summary>
    internal static void Install() {
      GlobalEventManager.onServerDamageDealt += Damage;
      GlobalEventManager.onCharacterDeathGlobal += Death;
      On.RoR2.HealthComponent.Heal += Heal;
      On.RoR2.Run.PickNextStageScene += Pick;
      On.RoR2.SceneExitController.Begin += Exit;
    }
    internal static void Dispose() {
      GlobalEventManager.onServerDamageDealt -= Damage;
      GlobalEventManager.onCharacterDeathGlobal -= Death;
      On.RoR2.HealthComponent.Heal -= Heal;
      On.RoR2.Run.PickNextStageScene -= Pick;
      On.RoR2.SceneExitController.Begin -= Exit;
      if (registered && NetworkServer.active) NetworkServer.UnregisterHandler(Input);
      client?.UnregisterHandler(Output);
      registered = false;
      client = null;
      Reset();
    }
    /// <summary>
    /// Leaves registered and client alone, since they follow the network session rather than the
    /// run.
    /// </summary>
    private static void Reset() {
      booked = null;
      routeIds.Clear();
      ledgers.Clear();
      Views.Clear();
      actions.Clear();
      scene = -1;
      revision = 1;
      next = 0;
    }

    internal static void Tick() {
      // A new run instance, or none, discards every ledger, view and booking before anything else
      // in Tick uses them.
      if (run != Run.instance) {
        run = Run.instance;
        Reset();
      }
      if (NetworkServer.active && !registered) {
        NetworkServer.RegisterHandler(Input, Receive);
        registered = true;
      }
      // When the server stops, only the flag is cleared, so the next server session registers
      // Input again on its next Tick.
      if (!NetworkServer.active) registered = false;
      NetworkClient now = UnityEngine.Networking.NetworkManager.singleton ? UnityEngine.Networking.NetworkManager.singleton.client : null;
      // The Output handler follows whatever client NetworkManager currently holds, moving from the
      // old client to the new one on change.
      if (now != client) {
        client?.UnregisterHandler(Output);
        client = now;
        client?.RegisterHandler(Output, Read);
      }
      if (!run) return;
      int id = SceneManager.GetActiveScene().handle;
      // A new scene handle makes every outstanding snapshot stale. Only arrival in a Stage scene
      // clears the booking and its route list; other scene types keep them.
      if (id != scene) {
        scene = id;
        revision++;
        if (SceneCatalog.mostRecentSceneDef && SceneCatalog.mostRecentSceneDef.sceneType == SceneType.Stage) {
          booked = null;
          routeIds.Clear();
        }
      }
      // Runs at most once per second of unscaled time and only for users whose current body
      // resolves to an actor in the Browser phase.
      if (NetworkServer.active && Time.unscaledTime >= next) {
        next = Time.unscaledTime + 1;
        foreach (NetworkUser user in NetworkUser.readOnlyInstancesList) {
          CharacterBody body = user ? user.GetCurrentBody() : null;
          ArcadeActor actor = ComputerTerminals.Resolve(body ? body.gameObject : null);
          if (user && actor && actor.Phase == ArcadePhase.Browser) Publish(user);
        }
      }
    }
    /// <summary>
    /// Climbs minion ownership up to five links to the first master with a player controller. For
    /// example, a minion owned by a player resolves on the second pass, and anything unowned after
    /// five hops yields null.
    /// </summary>
    private static CharacterMaster Owner(CharacterMaster master) {
      for (int i = 0; i < 5 && master; i++) {
        if (master.playerCharacterMasterController) return master;
        MinionOwnership link = master.GetComponent<MinionOwnership>();
        master = link ? link.ownerMaster : null;
      }
      return null;
    }
    private static CombatLedger Ledger(CharacterMaster master) {
      master = Owner(master);
      if (!master) return null;
      // Creates the ledger on first use; callers get null only when no player owns the master, and
      // they then record nothing.
      if (!ledgers.TryGetValue(master.netId, out CombatLedger value)) ledgers[master.netId] = value = new CombatLedger();
      return value;
    }
    internal static void Pink(CharacterBody body, bool negative) {
      if (!NetworkServer.active) return;
      CombatLedger ledger = Ledger(body ? body.master : null);
      if (ledger == null) return;
      // Counts cap at one billion so repeated increments cannot overflow int.
      if (negative) ledger.Drawbacks = Math.Min(1000000000, ledger.Drawbacks + 1);
      else ledger.Pinks = Math.Min(1000000000, ledger.Pinks + 1);
    }
    private static void Damage(DamageReport report) {
      if (!NetworkServer.active || report == null || !CombatLedger.Valid(report.damageDealt) || report.damageDealt <= 0 || report.damageInfo == null || report.damageInfo.rejected) return;
      // Taken is credited only when the victim master is itself a player, not one of its minions;
      // totals cap at 1e30.
      CombatLedger taken = report.victimMaster && report.victimMaster.playerCharacterMasterController ? Ledger(report.victimMaster) : null;
      if (taken != null) taken.Taken = Math.Min(1e30, taken.Taken + report.damageDealt);
      CombatLedger attacker = Ledger(report.attackerMaster);
      // Damage to Player-team victims or bodiless victims is not credited to the attacker.
      if (attacker == null || !report.victimBody || report.victimTeamIndex == TeamIndex.Player) return;
      attacker.Hit(report.damageDealt, PinkItems.ReportSource(report.damageInfo));
    }
    private static void Death(DamageReport report) {
      if (NetworkServer.active && report != null && report.victimTeamIndex != TeamIndex.Player) {
        CombatLedger ledger = Ledger(report.attackerMaster);
        if (ledger != null) ledger.Kills = Math.Min(1000000000, ledger.Kills + 1);
      }
    }
    /// <summary>
    /// Calls the original first so the amount actually healed is recorded, and returns it
    /// unchanged. Bodies that DesktopProtection protects are left out.
    /// </summary>
    private static float Heal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent health, float amount, ProcChainMask mask, bool nonRegen) {
      float healed = orig(health, amount, mask, nonRegen);
      if (NetworkServer.active && !DesktopProtection.Protects(health.body) && CombatLedger.Valid(healed) && healed > 0) {
        CombatLedger ledger = health.body && health.body.master && health.body.master.playerCharacterMasterController ? Ledger(health.body.master) : null;
        if (ledger != null) ledger.Healing = Math.Min(1e30, ledger.Healing + healed);
      }
      return healed;
    }
    /// <summary>
    /// Returns an empty list off a Stage, on the final stage or without a run. Otherwise it lists
    /// unique, pickable, online Stage destinations sorted by localized name, so ids and names stay
    /// in a stable order between Publish and Accept. The cap of 64 matches SiteSnapshot's read
    /// limit.
    /// </summary>
    private static SceneDef[] Destinations() {
      SceneDef current = SceneCatalog.mostRecentSceneDef;
      if (!Run.instance || !current || current.sceneType != SceneType.Stage || current.isFinalStage) return Array.Empty<SceneDef>();
      WeightedSelection<SceneDef> pool = new(8);
      current.AddDestinationsToWeightedSelection(pool, Run.instance.CanPickStage);
      List<SceneDef> value = new();
      for (int i = 0; i < pool.Count; i++) {
        SceneDef scene = pool.GetChoice(i).value;
        if (scene && scene.sceneType == SceneType.Stage && !scene.isOfflineScene && Run.instance.CanPickStage(scene) && !value.Contains(scene)) value.Add(scene);
      }
      return value.OrderBy(s => Language.GetString(s.nameToken), StringComparer.Ordinal).Take(64).ToArray();
    }
    private static void Pick(On.RoR2.Run.orig_PickNextStageScene orig, Run self, WeightedSelection<SceneDef> choices) {
      orig(self, choices);
      // The game's own pick stands unless the booked scene was among the offered choices and can
      // still be picked.
      if (NetworkServer.active && booked && self.CanPickStage(booked) && Enumerable.Range(0, choices.Count).Any(i => choices.GetChoice(i).value == booked)) self.nextStageScene = booked;
    }
    private static void Exit(On.RoR2.SceneExitController.orig_Begin orig, SceneExitController exit) {
      // An exit is redirected only when it has no fixed destination or its destination was one of
      // the stages offered at booking time; exits leading elsewhere keep their target.
      if (NetworkServer.active && Run.instance && booked && (!exit.destinationScene || routeIds.Contains((int)exit.destinationScene.sceneDefIndex))) {
        Run.instance.nextStageScene = booked;
        if (exit.destinationScene) exit.destinationScene = booked;
      }
      orig(exit);
    }

    internal static void Book(ArcadeActor actor, int destination) {
      // Requires a snapshot for this master in Views, whose Revision is sent so the server can
      // reject the request if state has moved on since.
      if (!Run.instance || !actor.Body.master || !Views.TryGetValue(actor.Body.master.netId, out SiteSnapshot view)) return;
      SiteCommand command = new() { Run = Run.instance.netId, Owner = actor.Body.master.netId, Round = actor.Round, Revision = view.Revision, Destination = destination };
      NetworkUser user = PlayerSupport.User(actor.Body);
      if (!user) return;
      if (NetworkServer.active) Accept(user, command);
      else client?.Send(Input, command);
    }
    private static void Receive(NetworkMessage message) {
      SiteCommand input = message.ReadMessage<SiteCommand>();
      // Accepts only when the named owner belongs to the user whose connection sent the message,
      // so a client cannot book for another player's master; unmatched messages are dropped.
      NetworkUser user = NetworkUser.readOnlyInstancesList.FirstOrDefault(u => u && u.master && u.master.netId == input.Owner && u.connectionToClient == message.conn);
      if (user) Accept(user, input);
    }
    private static void Accept(NetworkUser user, SiteCommand message) {
      if (!NetworkServer.active || !Run.instance || Run.instance.NetworkinSceneTransition || message.Run != Run.instance.netId || !user.master) return;
      CharacterBody body = user.GetCurrentBody();
      ArcadeActor actor = ComputerTerminals.Resolve(body ? body.gameObject : null);
      if (!body || !actor || actor.Phase != ArcadePhase.Browser || !ComputerTerminals.ValidSession(actor) || message.Round != actor.Round) return;
      // The timestamp is stored before the booking rules run, so a refused attempt also starts the
      // 0.25 s wait: attempts at 10.0 and 10.1 drop the second, while one at 10.3 proceeds.
      if (actions.TryGetValue(user.master.netId, out float last) && Time.unscaledTime < last + .25f) return;
      actions[user.master.netId] = Time.unscaledTime;
      var destinations = Destinations();
      // An id not among the current destinations gives null, and the scene != booked test also
      // refuses rebooking the stage already booked.
      SceneDef scene = destinations.FirstOrDefault(s => (int)s.sceneDefIndex == message.Destination);
      ArcadeBank bank = ArcadeBank.For(actor);
      uint cost = ShopRules.Scale(RunDifficulty.NormalChestCost, 5);
      // On refusal the user gets a fresh snapshot, so their terminal shows the current revision
      // and destinations.
      if (!TravelRules.Book(body.healthComponent.alive, true, true, message.Revision == revision, scene && scene != booked, bank.Pending != null, bank.Debit, cost)) { Publish(user); return; }
      booked = scene;
      // routeIds keeps the destinations valid at booking time, which Exit uses to decide which
      // exits to redirect.
      routeIds.Clear();
      foreach (SceneDef candidate in destinations) routeIds.Add((int)candidate.sceneDefIndex);
      Run.instance.nextStageScene = booked;
      bank.Debit -= cost;
      bank.Revision++;
      bank.Error = "DESTINATION BOOKED";
      // Makes every snapshot issued before this booking stale before all users are republished.
      revision++;
      actor.RefreshTerminal();
      foreach (NetworkUser other in NetworkUser.readOnlyInstancesList) if (other && other.master) Publish(other);
    }
    private static void Publish(NetworkUser user) {
      if (!Run.instance || !user.master) return;
      // A player with no ledger yet sees zeros from a throwaway ledger that is not stored.
      CombatLedger ledger = Ledger(user.master) ?? new CombatLedger();
      var destinations = Destinations();
      var sources = ledger.Top();
      SiteSnapshot view = new() {
        Run = Run.instance.netId,
        Owner = user.master.netId,
        Revision = revision,
        Booked = booked ? Language.GetString(booked.nameToken) : "",
        DestinationIds = destinations.Select(s => (int)s.sceneDefIndex).ToArray(),
        DestinationNames = destinations.Select(s => Language.GetString(s.nameToken)).ToArray(),
        Dealt = ledger.Dealt,
        Taken = ledger.Taken,
        Healing = ledger.Healing,
        Kills = ledger.Kills,
        Pinks = ledger.Pinks,
        Drawbacks = ledger.Drawbacks,
        SourceNames = sources.Select(p => p.Item1).ToArray(),
        SourceDamage = sources.Select(p => p.Item2).ToArray()
      };
      // Host-local players have their view written straight into Views; remote players get an
      // Output message.
      if (user.localUser != null) Views[user.master.netId] = view;
      else user.connectionToClient?.Send(Output, view);
    }
    private static void Read(NetworkMessage message) {
      SiteSnapshot value = message.ReadMessage<SiteSnapshot>();
      // Clients keep only snapshots for the current run addressed to one of their local players;
      // the host ignores them because Publish already filled Views.
      if (!NetworkServer.active && Run.instance && value.Run == Run.instance.netId && NetworkUser.readOnlyLocalPlayersList.Any(u => u.master && u.master.netId == value.Owner)) Views[value.Owner] = value;
    }
    /// <summary>
    /// Latest snapshot per master id, read by Book and cleared by Reset.
    /// </summary>
    internal static readonly Dictionary<NetworkInstanceId, SiteSnapshot> Views = new();
  }

  /// <summary>
  /// Round and Revision let the server refuse requests from an earlier terminal round or an older
  /// snapshot.
  /// </summary>
  public sealed class SiteCommand : MessageBase {
    public NetworkInstanceId Run, Owner;
    public uint Round, Revision;
    public int Destination;
    public override void Serialize(NetworkWriter w) { w.Write(Run); w.Write(Owner); w.Write(Round); w.Write(Revision); w.Write(Destination); }
    /// <summary>
    /// An out-of-range destination throws while reading, so Receive stops before Accept.
    /// </summary>
    public override void Deserialize(NetworkReader r) { Run = r.ReadNetworkId(); Owner = r.ReadNetworkId(); Round = r.ReadUInt32(); Revision = r.ReadUInt32(); Destination = r.ReadInt32(); if (Destination < 0 || Destination > 100000) throw new InvalidOperationException("Invalid travel destination"); }
  }

  /// <summary>
  /// DestinationIds with DestinationNames, and SourceNames with SourceDamage, are parallel arrays
  /// that must have equal lengths, because Serialize indexes both by the first array's length.
  /// </summary>
  public sealed class SiteSnapshot : MessageBase {
    public NetworkInstanceId Run, Owner;
    public uint Revision;
    public string Booked = "";
    public int[] DestinationIds = Array.Empty<int>();
    public string[] DestinationNames = Array.Empty<string>();
    public double Dealt, Taken, Healing;
    public int Kills, Pinks, Drawbacks;
    public string[] SourceNames = Array.Empty<string>();
    public double[] SourceDamage = Array.Empty<double>();
    public override void Serialize(NetworkWriter w) {
      w.Write(Run); w.Write(Owner); w.Write(Revision); w.Write(Booked); w.Write(Dealt); w.Write(Taken); w.Write(Healing);
      // Counts travel as single bytes; the reader accepts at most 64 destinations and 12 sources.
      w.Write(Kills); w.Write(Pinks); w.Write(Drawbacks); w.Write((byte)DestinationIds.Length);
      for (int i = 0; i < DestinationIds.Length; i++) { w.Write(DestinationIds[i]); w.Write(DestinationNames[i]); }
      w.Write((byte)SourceNames.Length);
      for (int i = 0; i < SourceNames.Length; i++) { w.Write(SourceNames[i]); w.Write(SourceDamage[i]); }
    }
    /// <summary>
    /// Reads fields in exactly the order Serialize writes them. Any bound failure, including
    /// strings over 120 characters, throws and discards the whole snapshot.
    /// </summary>
    public override void Deserialize(NetworkReader r) {
      Run = r.ReadNetworkId(); Owner = r.ReadNetworkId(); Revision = r.ReadUInt32(); Booked = r.ReadString(); Dealt = r.ReadDouble(); Taken = r.ReadDouble(); Healing = r.ReadDouble();
      Kills = r.ReadInt32(); Pinks = r.ReadInt32(); Drawbacks = r.ReadInt32();
      if (Booked.Length > 120 || !CombatLedger.Valid(Dealt) || !CombatLedger.Valid(Taken) || !CombatLedger.Valid(Healing) || Kills < 0 || Pinks < 0 || Drawbacks < 0) throw new InvalidOperationException("Invalid combat report");
      int count = r.ReadByte(); if (count > 64) throw new InvalidOperationException("Too many destinations");
      DestinationIds = new int[count]; DestinationNames = new string[count];
      for (int i = 0; i < count; i++) { DestinationIds[i] = r.ReadInt32(); DestinationNames[i] = r.ReadString(); if (DestinationIds[i] < 0 || DestinationIds[i] > 100000 || DestinationNames[i].Length > 120) throw new InvalidOperationException("Invalid destination"); }
      count = r.ReadByte(); if (count > 12) throw new InvalidOperationException("Too many damage sources");
      SourceNames = new string[count]; SourceDamage = new double[count];
      for (int i = 0; i < count; i++) { SourceNames[i] = r.ReadString(); SourceDamage[i] = r.ReadDouble(); if (SourceNames[i].Length > 120 || !CombatLedger.Valid(SourceDamage[i])) throw new InvalidOperationException("Invalid damage source"); }
    }
  }

  public static class WaveAudio {
    /// <summary>
    /// Samples are interleaved by channel and scaled to about -1 to 1.
    /// </summary>
    public readonly struct Pcm {
      public readonly float[] Samples;
      public readonly int Channels, Rate;
      public Pcm(float[] samples, int channels, int rate) { Samples = samples; Channels = channels; Rate = rate; }
    }

    /// <summary>
    /// Copies one random contiguous slice of 0.08 to 0.70 seconds, clamped to between one frame and
    /// the whole clip. At 22050 Hz with a random draw of 0.5 it keeps 8599 frames, starting
    /// anywhere from 0 to frames minus 8599.
    /// </summary>
    public static Pcm GlitchFragment(Pcm source, System.Random random) {
      int frames = source.Samples.Length / source.Channels;
      if (frames < 1) throw new System.IO.InvalidDataException("Empty quote fragment");
      int wanted = Math.Min(frames, Math.Max(1, (int)(source.Rate * (0.08 + random.NextDouble() * 0.62))));
      int start = random.Next(frames - wanted + 1);
      float[] fragment = new float[wanted * source.Channels];
      Array.Copy(source.Samples, start * source.Channels, fragment, 0, fragment.Length);
      return new Pcm(fragment, source.Channels, source.Rate);
    }

    /// <summary>
    /// Accepts only uncompressed PCM RIFF/WAVE between 44 bytes and 4 MiB, with 1 or 2 channels, 8
    /// to 48 kHz and 8 or 16 bits; anything else throws InvalidDataException.
    /// </summary>
    public static Pcm Decode(byte[] bytes) {
      if (bytes.Length < 44 || bytes.Length > 4 * 1024 * 1024) throw new System.IO.InvalidDataException("Speech WAV size");
      using var stream = new System.IO.MemoryStream(bytes, false);
      using var reader = new System.IO.BinaryReader(stream);
      string Four() => System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
      // The RIFF size field plus its 8 header bytes must fit inside the buffer.
      if (Four() != "RIFF" || reader.ReadUInt32() + 8UL > (ulong)bytes.Length || Four() != "WAVE") throw new System.IO.InvalidDataException("Speech WAV header");
      int format = 0, channels = 0, rate = 0, bits = 0, dataPosition = 0, dataSize = 0;
      // Skips unknown chunks, and adds size & 1 because chunks are padded to even lengths. If a
      // chunk id repeats, the last one read wins.
      while (stream.Position + 8 <= stream.Length) {
        string id = Four();
        uint size = reader.ReadUInt32();
        long next = stream.Position + size;
        if (next > stream.Length) throw new System.IO.InvalidDataException("Truncated speech WAV");
        if (id == "fmt ") {
          if (size < 16) throw new System.IO.InvalidDataException("Speech format size");
          format = reader.ReadUInt16();
          // Skips the byte-rate and block-align fields between rate and bit depth.
          channels = reader.ReadUInt16(); rate = reader.ReadInt32(); reader.ReadInt32(); reader.ReadUInt16(); bits = reader.ReadUInt16();
        } else if (id == "data") { dataPosition = (int)stream.Position; dataSize = (int)size; }
        stream.Position = next + (size & 1);
      }
      // The data must hold whole frames; stereo 16-bit, for example, needs a multiple of 4 bytes.
      if (format != 1 || channels < 1 || channels > 2 || rate < 8000 || rate > 48000 || bits != 8 && bits != 16 || dataPosition == 0 || dataSize == 0 || dataSize % (channels * (bits / 8)) != 0) throw new System.IO.InvalidDataException("Unsupported speech PCM");
      // This counts individual samples across all channels, which Pcm keeps interleaved.
      int frames = dataSize / (bits / 8);
      var samples = new float[frames];
      stream.Position = dataPosition;
      // Signed 16-bit values divide by 32768, so -32768 maps to -1. Unsigned 8-bit values are
      // centred on 128, so byte 0 maps to -1 and byte 255 to 0.9921875.
      for (int i = 0; i < frames; i++) samples[i] = bits == 16 ? reader.ReadInt16() / 32768f : (reader.ReadByte() - 128) / 128f;
      return new Pcm(samples, channels, rate);
    }
  }
}
