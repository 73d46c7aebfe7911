// Stand-in for Risk of Rain 2, not Risk of Rain 2: players: NetworkUser, LocalUser, UserProfile, PlayerCharacterMasterController, CameraRigController.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
public partial class NetworkUser : NetworkBehaviour {
    static readonly List<NetworkUser> instances = new(), localPlayers = new();
    public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instances.AsReadOnly(), readOnlyLocalPlayersList = localPlayers.AsReadOnly();
    public LocalUser localUser;
    public PlayerCharacterMasterController masterController;
    public uint lunarCoins;
    public string userName = "";
    public CharacterMaster master => masterController ? masterController.master : null;
    public CameraRigController cameraRigController { get { foreach (var rig in CameraRigController.readOnlyInstancesList) if (rig && rig.localUserViewer != null && rig.localUserViewer == localUser) return rig; return null; } }
    public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
    public void DeductLunarCoins(uint count) { lunarCoins = count > lunarCoins ? 0 : lunarCoins - count; }
    void OnEnable() { instances.Add(this); if (localUser != null) localPlayers.Add(this); }
    void OnDisable() { instances.Remove(this); localPlayers.Remove(this); }
    internal void SetLocalUser(LocalUser user) { localUser = user; if (user != null) user.currentNetworkUser = this; localPlayers.Remove(this); if (user != null && isActiveAndEnabled) localPlayers.Add(this); }
}
public partial class LocalUser {
    public int id;
    public UserProfile userProfile;
    public Rewired.Player inputPlayer;
    public MPEventSystem eventSystem;
    public PauseScreenController pauseScreenController;
    public NetworkUser currentNetworkUser;
    public CharacterBody cachedBody => currentNetworkUser ? currentNetworkUser.GetCurrentBody() : null;
    public CameraRigController cameraRigController => currentNetworkUser ? currentNetworkUser.cameraRigController : null;
}
public partial class UserProfile {
    public string fileName, name;
}
public partial class PlayerCharacterMasterController : NetworkBehaviour {
    static readonly List<PlayerCharacterMasterController> list = new();
    public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();
    NetworkUser user;
    public NetworkUser networkUser { get => user; set { user = value; if (value) value.masterController = this; } }
    public CharacterMaster master => GetComponent<CharacterMaster>();
    public CharacterBody body => master ? master.GetBody() : null;
    bool equipmentHeld, interactHeld;
    void OnEnable() => list.Add(this);
    void OnDisable() => list.Remove(this);
    // The local player's Rewired buttons (5 interact, 6 equipment, 7-10 the four skills) drive the body's inputs, interactions, skills and equipment.
    void FixedUpdate() {
        var input = user && user.localUser != null ? user.localUser.inputPlayer : null; var body = this.body;
        if (input == null || !body) return;
        var skills = body.skillLocator; var bank = body.inputBank;
        var slots = skills ? new[] { skills.primary, skills.secondary, skills.utility, skills.special } : new GenericSkill[4];
        // Besides pushing each button into the input bank, this stub fires the skill itself with
        // ExecuteIfReady while the button is held, and the equipment on a press. In the game the
        // body's states read the input bank to do this.
        for (int i = 0; i < 4; i++) { bool down = input.GetButton(7 + i); if (bank) { if (i == 0) bank.skill1.PushState(down); else if (i == 1) bank.skill2.PushState(down); else if (i == 2) bank.skill3.PushState(down); else bank.skill4.PushState(down); } if (down && slots[i]) slots[i].ExecuteIfReady(); }
        bool equipment = input.GetButton(6);
        if (equipment && !equipmentHeld && body.equipmentSlot) body.equipmentSlot.ExecuteIfReady();
        equipmentHeld = equipment;
        bool interact = input.GetButton(5); var interactor = body.GetComponent<Interactor>();
        if (interact && !interactHeld && interactor) interactor.AttemptInteraction(interactor.FindBestInteractableObject());
        interactHeld = interact;
    }
}
public partial class CameraRigController : MonoBehaviour {
    static readonly List<CameraRigController> list = new();
    public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = list.AsReadOnly();
    public LocalUser localUserViewer;
    public Camera sceneCam;
    public GameObject target;
    public CharacterBody targetBody => target ? target.GetComponent<CharacterBody>() : null;
    void OnEnable() => list.Add(this);
    void OnDisable() => list.Remove(this);
    void LateUpdate() {
        var body = localUserViewer?.cachedBody;
        target = body ? body.gameObject : null;
        // The camera only sits 8 units behind the body's facing and 3 above its core, and its
        // rotation is left alone. The game's rig aims by the player's look input.
        if (body && sceneCam) sceneCam.transform.position = body.corePosition - body.transform.forward * 8 + Vector3.up * 3;
    }
}
}
