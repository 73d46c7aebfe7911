// Stand-in for the game's multiplayer join, not Risk of Rain 2: StandIn.Game.AcceptPlayer (the server adds a remote player) and JoinRun (the client's copies of the run, its user, master and body), with the commands an authority client sends.
using System;
using System.Linq;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn {
public static partial class Game {
    // UNet's own message types for a spawn and a [Command]; the plug-in's ids are far above them.
    const short SpawnMessage = 3, CommandMessage = 5;
    static string joinProfile; static int serverScene = -1;

    // The server: a remote client connected under key becomes a player with a body it has authority over.
    public static CharacterMaster AcceptPlayer(string key) {
        NetworkServer.RegisterHandler(CommandMessage, ReceiveCommand);
        var master = AddPlayer(NetworkServer.AcceptRemote(key), Players.Count, false);
        master.Respawn(new Vector3(2 * (Players.Count - 1), 0, 0), Quaternion.identity);
        return master;
    }
    // The client, in its own process: connect under key; the server's spawn message builds its copies, the local user playing as profile.
    public static void JoinRun(string key, string profile) {
        if (!NetworkManager.singleton) { var manager = new GameObject("NetworkManager"); Object.DontDestroyOnLoad(manager); manager.AddComponent<NetworkManagerSystem>(); }
        var client = NetworkManager.singleton.client = NetworkClient.ConnectRemote(key);
        client.RegisterHandler(SpawnMessage, ReceivePlayer); joinProfile = profile;
    }
    // Called when a remote player's body spawns: the owner learns the run, the stage and the ids of its user, master and body, and the body's health.
    internal static void SendPlayer(CharacterMaster master) {
        var user = master.playerCharacterMasterController.networkUser; var body = master.GetBody(); var scene = SceneCatalog.mostRecentSceneDef;
        user.connectionToClient.Send(SpawnMessage, new PlayerCopy { Run = Run.instance.netId, Seed = Run.instance.seed, Scene = SceneManager.GetActiveScene().handle, SceneName = scene ? scene.cachedName : "stage",
            Entry = Stage.instance ? Stage.instance.entryDifficultyCoefficient : 1, User = user.netId, UserName = user.userName, Master = master.netId, Body = body.netId, Position = body.transform.position, Health = body.healthComponent.health });
    }
    static void ReceivePlayer(NetworkMessage message) {
        var m = message.ReadMessage<PlayerCopy>();
        if (!Run.instance || Run.instance.netId != m.Run) {
            if (Run.instance) EndRun();
            var go = new GameObject("Run"); Object.DontDestroyOnLoad(go); Copy(go, m.Run); go.AddComponent<Run>().Begin(m.Seed);
        }
        if (serverScene != m.Scene) {
            serverScene = m.Scene; SceneManager.LoadStandIn(m.SceneName);
            SceneCatalog.mostRecentSceneDef = Enumerable.Range(0, SceneCatalog.sceneDefCount).Select(i => SceneCatalog.GetSceneDef((SceneIndex)i)).FirstOrDefault(d => d && d.cachedName == m.SceneName);
            var stage = new GameObject("Stage").AddComponent<Stage>(); stage.sceneDef = SceneCatalog.mostRecentSceneDef; stage.Begin(null); stage.entryDifficultyCoefficient = m.Entry;
        }
        var user = NetworkUser.readOnlyLocalPlayersList.FirstOrDefault(); var master = user ? user.master : null;
        if (!master) {
            master = AddPlayer(NetworkManager.singleton.client.connection, 0); user = master.playerCharacterMasterController.networkUser;
            user.userName = m.UserName; user.localUser.userProfile.fileName = user.localUser.userProfile.name = joinProfile;
            Copy(user.gameObject, m.User); Copy(master.gameObject, m.Master);
        }
        var body = master.GetBody();
        if (!body || body.netId != m.Body) { body = master.Respawn(m.Position, Quaternion.identity); Copy(body.gameObject, m.Body, true); body.healthComponent.Networkhealth = m.Health; }
    }
    static void Copy(GameObject go, NetworkInstanceId id, bool authority = false) { var view = go.GetComponent<NetworkIdentity>(); if (!view) view = go.AddComponent<NetworkIdentity>(); view.Register(id); view.hasAuthority = authority; }

    // An authority client's [Command] on its object (0 use equipment, 1 a skill activated, argument its index), run by the server for the owner only.
    internal static void Command(NetworkBehaviour part, byte command, int argument = 0) {
        var client = NetworkManager.singleton ? NetworkManager.singleton.client : null;
        client?.Send(CommandMessage, new CommandCopy { Object = part.netId, Command = command, Argument = (byte)argument });
    }
    static void ReceiveCommand(NetworkMessage message) {
        var m = message.ReadMessage<CommandCopy>(); var go = NetworkIdentity.Find(m.Object); var body = go ? go.GetComponent<CharacterBody>() : null;
        if (!body || go.GetComponent<NetworkIdentity>().clientAuthorityOwner != message.conn) return;
        var skills = go.GetComponents<GenericSkill>();
        if (m.Command == 0 && body.equipmentSlot) body.equipmentSlot.ExecuteIfReady();
        else if (m.Command == 1 && m.Argument < skills.Length) body.OnSkillActivated(skills[m.Argument]);
    }

    sealed class PlayerCopy : MessageBase {
        public NetworkInstanceId Run, User, Master, Body; public ulong Seed; public int Scene; public string SceneName, UserName; public float Entry, Health; public Vector3 Position;
        public override void Serialize(NetworkWriter w) { w.Write(Run); w.Write(Seed); w.Write(Scene); w.Write(SceneName); w.Write(Entry); w.Write(User); w.Write(UserName); w.Write(Master); w.Write(Body); w.Write(Position); w.Write(Health); }
        public override void Deserialize(NetworkReader r) { Run = r.ReadNetworkId(); Seed = r.ReadUInt64(); Scene = r.ReadInt32(); SceneName = r.ReadString(); Entry = r.ReadSingle(); User = r.ReadNetworkId(); UserName = r.ReadString(); Master = r.ReadNetworkId(); Body = r.ReadNetworkId(); Position = r.ReadVector3(); Health = r.ReadSingle(); }
    }
    sealed class CommandCopy : MessageBase {
        public NetworkInstanceId Object; public byte Command, Argument;
        public override void Serialize(NetworkWriter w) { w.Write(Object); w.Write(Command); w.Write(Argument); }
        public override void Deserialize(NetworkReader r) { Object = r.ReadNetworkId(); Command = r.ReadByte(); Argument = r.ReadByte(); }
    }
}
}
