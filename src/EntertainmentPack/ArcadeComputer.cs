/*
 * Builds a retro-computer shrine from an embedded mesh and texture, spawns one copy per scene near
 * a living player, and runs per-player computer browser sessions on it. The server keeps one
 * ArcadeActor per player body in sessions, checks each open session every 0.4 s and sends a
 * terminal snapshot to each remote owner through a custom network message. A client that gets a
 * snapshot for its own local body takes UI input focus for it. Tick must run every frame: it
 * re-registers the message handler when the client changes, resets all state on a scene change or
 * when no run exists, and drives spawning. Install hooks the pause screen so Escape closes the
 * browser instead of pausing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace EntertainmentPack {
/// <summary>
/// Holds the mesh, texture and materials that Build creates once and shares between the shrine
/// prefab, CreateVisual and PortableComputer.Build; CreateVisual relies on Build having run first,
/// and Dispose destroys every one of them.
/// </summary>
internal static class ComputerShrineModel {
 internal static GameObject Prefab;
 static Mesh mesh;static Texture2D texture;static Material material;static Material pedestalMaterial;
 /// <summary>
 /// A missing resource throws here rather than returning a null stream into the readers below.
 /// </summary>
 static Stream Resource(string name){return typeof(ComputerShrineModel).Assembly.GetManifestResourceStream("EntertainmentPack.Computer."+name)??throw new InvalidDataException("Missing computer model resource: "+name);}
 internal static void Build(ContentPack pack){
  using(BinaryReader r=new BinaryReader(Resource("mesh"))){
   // The mesh stream is a four-character header, a vertex count and an index count, then eight
   // floats per vertex (position, normal, UV), then the triangle indices.
   if(new string(r.ReadChars(4))!="RCM1")throw new InvalidDataException("Invalid computer mesh header");
   int v=r.ReadInt32(),t=r.ReadInt32();
   // The index count must be a whole number of triangles, so t=180 gives 60 triangles while t=181
   // is rejected; the vertex cap keeps every index within Unity's default 16-bit index format.
   if(v<3||v>60000||t<3||t>300000||t%3!=0)throw new InvalidDataException("Invalid computer mesh size");
   var p=new Vector3[v];var n=new Vector3[v];var u=new Vector2[v];
   for(int i=0;i<v;i++){p[i]=new Vector3(r.ReadSingle(),r.ReadSingle(),r.ReadSingle());n[i]=new Vector3(r.ReadSingle(),r.ReadSingle(),r.ReadSingle());u[i]=new Vector2(r.ReadSingle(),r.ReadSingle());}
   // Each index is checked against the vertex count before the Mesh is built, so a corrupt file
   // fails with a clear error.
   var ids=new int[t];for(int i=0;i<t;i++){ids[i]=r.ReadInt32();if(ids[i]<0||ids[i]>=v)throw new InvalidDataException("Invalid computer triangle");}
   mesh=new Mesh{name="Retro-computer by garvonex",vertices=p,normals=n,uv=u,triangles=ids};mesh.RecalculateBounds();
  }
  // The 2x2 size is a placeholder because LoadImage resizes the texture to the decoded image; the
  // true argument requests mipmaps.
  texture=new Texture2D(2,2,TextureFormat.RGBA32,true){name="Retro-computer original albedo",filterMode=FilterMode.Bilinear,wrapMode=TextureWrapMode.Clamp};
  using(Stream s=Resource("albedo"))using(MemoryStream m=new MemoryStream()){s.CopyTo(m);if(!texture.LoadImage(m.ToArray()))throw new InvalidDataException("Invalid computer texture");}
  // The shader comes from an existing material and is checked with Unity's null test, so Build
  // throws if that template has no usable shader.
  Shader shader=Plugin.ComputerMaterialTemplate.shader;if(!shader)throw new System.InvalidOperationException("Computer shrine material shader unavailable");
  material=new Material(shader){name="Retro-computer original texture",mainTexture=texture,color=Color.white};
  // These properties are set only when the borrowed shader declares them.
  if(material.HasProperty("_MainTex"))material.SetTexture("_MainTex",texture);
  if(material.HasProperty("_Smoothness"))material.SetFloat("_Smoothness",.12f);
  // Copies the computer material and then swaps in a plain white texture tinted dark grey for the
  // pedestal.
  pedestalMaterial=new Material(material){name="Computer shrine pedestal",mainTexture=Texture2D.whiteTexture,color=new Color(.18f,.20f,.23f)};
  // The template stays inactive so copies made by TrySpawn stay hidden until they are placed, and
  // DontDestroyOnLoad keeps it alive across scene loads.
  Prefab=new GameObject("MicroGamerComputerShrine");Prefab.SetActive(false);Object.DontDestroyOnLoad(Prefab);
  Prefab.layer=LayerIndex.entityPrecise.intVal;
  Prefab.AddComponent<NetworkIdentity>();
  var shrine=Prefab.AddComponent<ComputerShrine>();
  var display=Prefab.AddComponent<GenericDisplayNameProvider>();display.displayToken="EP_COMPUTER_NAME";
  var visual=new GameObject("Retro-computer");visual.transform.SetParent(Prefab.transform,false);visual.transform.localPosition=Vector3.up*.65f;
  visual.AddComponent<MeshFilter>().sharedMesh=mesh;var renderer=visual.AddComponent<MeshRenderer>();renderer.sharedMaterial=material;
  var pedestal=GameObject.CreatePrimitive(PrimitiveType.Cylinder);pedestal.name="Computer shrine pedestal";
  pedestal.transform.SetParent(Prefab.transform,false);pedestal.transform.localPosition=Vector3.up*.325f;pedestal.transform.localScale=new Vector3(1.65f,.325f,1.65f);
  // The cylinder's own collider is removed, so the two box colliders below handle collision for
  // both pedestal and computer.
  Object.DestroyImmediate(pedestal.GetComponent<Collider>());pedestal.GetComponent<Renderer>().sharedMaterial=pedestalMaterial;
  // Centre 1.025 and height 2.05 put the box's bottom at the prefab origin and cover the pedestal
  // and the raised computer; this collider sits on the entityPrecise layer.
  var physical=Prefab.AddComponent<BoxCollider>();physical.center=new Vector3(0,1.025f,0);physical.size=new Vector3(1.7f,2.05f,1.7f);
  // A child on the world layer has a matching box that blocks movement, and its EntityLocator
  // points back at the prefab root.
  var solid=new GameObject("Solid pedestal and computer"){layer=LayerIndex.world.intVal};solid.transform.SetParent(Prefab.transform,false);
  var blocker=solid.AddComponent<BoxCollider>();blocker.center=physical.center;blocker.size=physical.size;
  solid.AddComponent<EntityLocator>().entity=Prefab;
  var highlight=Prefab.AddComponent<Highlight>();highlight.targetRenderer=renderer;highlight.highlightColor=Highlight.HighlightColor.interactive;highlight.strength=1;
  // The prefab is registered as a network prefab and added to the content pack, which
  // NetworkServer.Spawn in TrySpawn depends on.
  PrefabAPI.RegisterNetworkPrefab(Prefab);pack.networkedObjectPrefabs.Add(new[]{Prefab});
  PortableComputer.Build(pack,mesh,material);
 }
 /// <summary>
 /// Adds a bare computer model under the parent, with no collider or pedestal, sharing the mesh and
 /// material from Build.
 /// </summary>
 internal static GameObject CreateVisual(Transform parent){
  var v=new GameObject("Retro-computer");v.transform.SetParent(parent,false);
  v.AddComponent<MeshFilter>().sharedMesh=mesh;v.AddComponent<MeshRenderer>().sharedMaterial=material;
  return v;
 }
 internal static void Dispose(){
  if(Prefab)Object.Destroy(Prefab);if(mesh)Object.Destroy(mesh);if(texture)Object.Destroy(texture);
  if(material)Object.Destroy(material);if(pedestalMaterial)Object.Destroy(pedestalMaterial);
 }
}

/// <summary>
/// Retro-computer interactor. Opens the computer browser for the interacting player
/// when they are alive and close enough.
/// </summary>
public sealed class ComputerShrine : NetworkBehaviour, IInteractable {
 public string GetContextString(Interactor activator){return Language.GetString("EP_COMPUTER_CONTEXT");}
 /// <summary>
 /// A missing activator, body, master or health component, a dead body, no run, or a run that is
 /// over all give Disabled.
 /// </summary>
 public Interactability GetInteractability(Interactor activator){
  CharacterBody body=activator?activator.GetComponent<CharacterBody>():null;
  return body&&body.master&&body.healthComponent&&body.healthComponent.alive&&Run.instance&&!Run.instance.isGameOverServer
   ?Interactability.Available:Interactability.Disabled;
 }
 public void OnInteractionBegin(Interactor activator){
  // Only the server acts, and it checks interactability again because this call can come in after
  // the state has changed.
  if(!NetworkServer.active||GetInteractability(activator)!=Interactability.Available)return;
  // Only bodies with a player-controlled master may open the browser; AI bodies are turned away
  // here.
  var body=activator.GetComponent<CharacterBody>();if(!body||!body.master||!body.master.GetComponent<PlayerCharacterMasterController>())return;
  // The squared distance is compared with 64, so a player more than 8 m from the shrine is
  // ignored.
  if((body.corePosition-transform.position).sqrMagnitude>8*8)return;
  ComputerTerminals.Open(body,this);
 }
 public bool ShouldIgnoreSpherecastForInteractibility(Interactor activator){return false;}
 public bool ShouldShowOnScanner(){return true;}
 public bool ShouldProximityHighlight(){return true;}
 public int GetInteractablePriority(Interactor activator){return 0;}
 public bool ShouldSpawnLesserInteractionRewards(Interactor activator){return false;}
}

/// <summary>
/// Server and client session bookkeeping for the computer browser, together with the local player's
/// input focus ("gate") and the per-scene spawn of the public shrine.
/// </summary>
internal static class ComputerTerminals {
 const short MessageId=29128;
 static readonly Dictionary<NetworkInstanceId,ArcadeActor> sessions=new Dictionary<NetworkInstanceId,ArcadeActor>();
 /// <summary>
 /// Stores, per body, the round at which the local player closed the browser; Receive passes it to
 /// ComputerRules.Show.
 /// </summary>
 static readonly Dictionary<NetworkInstanceId,uint> closed=new Dictionary<NetworkInstanceId,uint>();
 static NetworkClient client;static int scene=-1,closedFrame=-1;static bool spawned;static float spawnAt,snapshotAt;
 /// <summary>
 /// Cursor lock and visibility saved when the gate is created, restored by ReleaseInput.
 /// </summary>
 static GameObject inputGate;static LocalUser gateUser;static bool oldVisible;static CursorLockMode oldLock;
 internal static ArcadeActor Local{get;private set;}
 internal static void Install(){On.RoR2.UI.PauseScreenController.InstantiatePauseScreen+=Pause;}
 internal static ArcadeActor Resolve(GameObject obj){
  if(!obj)return null;var body=obj.GetComponent<CharacterBody>();ArcadeActor actor;
  // Returns null when the object has no body or its session entry is missing or destroyed.
  return body&&sessions.TryGetValue(body.netId,out actor)&&actor?actor:null;
 }
 internal static bool Owns(ArcadeActor actor,NetworkConnection connection){
  if(!actor||!actor.Body||!actor.Body.master)return false;
  var player=actor.Body.master.GetComponent<PlayerCharacterMasterController>();
  // The && operators bind before ||, so this is true when the connection is the player's client
  // connection, or when a non-proxy actor's own connection matches.
  return player&&player.networkUser&&player.networkUser.connectionToClient==connection
   ||!actor.TerminalProxy&&actor.connectionToClient==connection;
 }
 /// <summary>
 /// Makes a disabled proxy actor in the Waiting phase at the body's position and stores it under
 /// the body's netId, replacing any destroyed entry.
 /// </summary>
 static ArcadeActor Create(CharacterBody body){
  var go=new GameObject("Computer browser data - "+body.netId);go.AddComponent<NetworkIdentity>();
  var actor=go.AddComponent<ArcadeActor>();actor.TerminalProxy=true;actor.Body=body;actor.enabled=false;actor.Phase=ArcadePhase.Waiting;
  actor.TerminalScene=SceneManager.GetActiveScene().handle;go.transform.position=body.corePosition;
  sessions[body.netId]=actor;return actor;
 }
 internal static bool Open(CharacterBody body,ComputerShrine shrine=null){
  if(!NetworkServer.active||!Run.instance||Run.instance.isGameOverServer||!body||!body.master||!body.healthComponent.alive||!(PlayerSupport.User(body)))return false;
  ArcadeActor actor;if(!sessions.TryGetValue(body.netId,out actor)||!actor)actor=Create(body);
  // A session that is already browsing returns false, so a second interaction does nothing.
  if(actor.Phase==ArcadePhase.Browser)return false;
  actor.TerminalSource=shrine;actor.TerminalPortable=!shrine;actor.TerminalScene=SceneManager.GetActiveScene().handle;
  // The browser opens, protection starts and the snapshot goes to a remote owner before a local
  // owner takes input focus.
  actor.OpenTerminalBrowser();DesktopProtection.Begin(body);Send(actor);
  if(actor.InputAuthority)Acquire(actor);
  return true;
 }
 internal static bool ValidSession(ArcadeActor actor){
  if(!actor||!actor.TerminalProxy||!actor.Body||!PlayerSupport.User(actor.Body))return false;
  bool sameScene=actor.TerminalScene==SceneManager.GetActiveScene().handle;
  bool alive=actor.Body.healthComponent.alive;
  // Unity's null test turns a destroyed shrine into false, and the distance then becomes infinity.
  bool visible=actor.TerminalSource;
  float distance=visible?Vector3.Distance(actor.Body.corePosition,actor.TerminalSource.transform.position):float.PositiveInfinity;
  return ComputerRules.Keep(sameScene,alive,visible,distance,actor.TerminalPortable);
 }
 internal static void CloseServer(ArcadeActor actor){
  if(!NetworkServer.active||!actor||!actor.TerminalProxy)return;
  // Incrementing Round marks earlier snapshots as old, and the Waiting snapshot goes to the remote
  // owner right away.
  DesktopProtection.End(actor.Body);actor.Phase=ArcadePhase.Waiting;actor.Round++;Send(actor);
  if(Local==actor){closed[actor.SessionId]=actor.Round;Local=null;closedFrame=Time.frameCount;}
 }
 internal static void RequestClose(){
  var actor=Local;if(!actor)return;
  // Client side: records the closed round, asks the server to close, and drops Local at once
  // without waiting for a reply.
  closed[actor.SessionId]=actor.Round;closedFrame=Time.frameCount;
  ArcadeNetwork.Send(actor,(short)ArcadeMessage.Close);
  actor.Phase=ArcadePhase.Waiting;Local=null;
 }
 static void Send(ArcadeActor actor){
  if(!NetworkServer.active||!actor.Body)return;
  var user=PlayerSupport.User(actor.Body);
  // Users with a local user, such as the host's own player, are skipped because they use the
  // server's actor directly.
  if(!user||user.localUser!=null)return;
  var connection=user.connectionToClient;
  if(connection==null)return;
  var writer=new NetworkWriter();actor.WriteTerminal(writer);
  connection.Send(MessageId,new ComputerMessage{Run=Run.instance.netId,Body=actor.SessionId,Payload=writer.ToArray()});
 }
 static void Receive(NetworkMessage message){
  var msg=message.ReadMessage<ComputerMessage>();
  // Only clients handle this message, and snapshots from another run's netId are dropped.
  if(NetworkServer.active||!Run.instance||msg.Run!=Run.instance.netId)return;
  var bodyObject=Util.FindNetworkObject(msg.Body);
  var body=bodyObject?bodyObject.GetComponent<CharacterBody>():null;
  if(!body||!body.healthComponent.alive||PlayerSupport.User(body)?.localUser==null)return;
  ArcadeActor actor;if(!sessions.TryGetValue(msg.Body,out actor)||!actor)actor=Create(body);
  var reader=new NetworkReader(msg.Payload);actor.ReadTerminal(reader);
  // Leftover bytes mean WriteTerminal and ReadTerminal no longer agree, so this throws instead of
  // using partly read state.
  if(reader.Position!=msg.Payload.Length)throw new System.InvalidOperationException("Trailing computer browser data");
  uint suppressed;closed.TryGetValue(msg.Body,out suppressed);
  if(ComputerRules.Show(body.healthComponent.alive,actor.Phase==ArcadePhase.Browser,actor.Round,suppressed))Acquire(actor);
  else if(Local==actor){Local=null;closedFrame=Time.frameCount;}
 }
 static void Acquire(ArcadeActor actor){
  var user=PlayerSupport.User(actor.Body)?.localUser;
  if(user==null||!user.eventSystem)return;
  Local=actor;
  // An existing gate for the same user is kept; a gate for another user is released before a new
  // one is made.
  if(inputGate&&gateUser==user)return;ReleaseInput();
  gateUser=user;oldLock=Cursor.lockState;oldVisible=Cursor.visible;
  // The object is built inactive so the event system and providers are set up before its
  // components become active.
  inputGate=new GameObject("Computer browser input focus");inputGate.SetActive(false);
  var provider=inputGate.AddComponent<MPEventSystemProvider>();provider.fallBackToMainEventSystem=false;provider.eventSystem=user.eventSystem;
  inputGate.AddComponent<MPEventSystemLocator>();inputGate.AddComponent<CursorOpener>();
  inputGate.SetActive(true);Cursor.lockState=CursorLockMode.None;Cursor.visible=false;
 }
 internal static bool OwnCursor(MPEventSystem events){
  if(!Local||!inputGate||events.localUser!=gateUser)return false;
  Cursor.lockState=CursorLockMode.None;Cursor.visible=false;return true;
 }
 internal static bool Blocked(CameraRigController view,bool input=true){
  var user=view.localUserViewer;
  // Blocked when the view belongs to another user, the pause screen is open, time is frozen (for
  // input, or while focused), or input is asked for while the window is unfocused.
  if(user==null||user!=gateUser||user.pauseScreenController||
     (Time.timeScale==0&&(input||Application.isFocused))||(input&&!Application.isFocused))return true;
  var events=user.eventSystem;
  // The gate is itself a cursor opener, so a count of 1 means only the browser holds the cursor
  // and input is not blocked.
  return events&&events.cursorOpenerCount>1;
 }
 static void ReleaseInput(){
  if(inputGate){inputGate.SetActive(false);Object.Destroy(inputGate);Cursor.lockState=oldLock;Cursor.visible=oldVisible;}
  inputGate=null;gateUser=null;
 }
 static bool ButtonsReleased(){
  if(gateUser==null)return true;
  int[] buttons={4,5,6,7,8,9,10};
  // The gate stays until these inputs are all up, so a click or key held when the browser closes
  // does not reach gameplay.
  foreach(var button in buttons)if(gateUser.inputPlayer.GetButton(button))return false;
  return !Input.GetMouseButton(0)&&!Input.GetMouseButton(1)&&!Input.GetKey(KeyCode.Escape);
 }
 static GameObject Pause(On.RoR2.UI.PauseScreenController.orig_InstantiatePauseScreen orig,bool minimallyPause){
  // Covers the frame in which the browser closed as well, so the same Escape press does not also
  // open the pause menu; the hook returns null instead of a screen.
  if(Local||closedFrame==Time.frameCount){RequestClose();return null;}
  return orig(minimallyPause);
 }
 internal static void Tick(){
  var current=NetworkManager.singleton?NetworkManager.singleton.client:null;
  if(client!=current){
   client?.UnregisterHandler(MessageId);client=current;
   client?.RegisterHandler(MessageId,Receive);
  }
  int active=SceneManager.GetActiveScene().handle;
  if(scene!=active||!Run.instance){
   foreach(var actor in sessions.Values)if(actor){DesktopProtection.End(actor.Body);Object.Destroy(actor.gameObject);}
   // The next spawn attempt is pushed back one second after a reset, and snapshotAt=0 makes the
   // next server pass run right away.
   sessions.Clear();closed.Clear();Local=null;ReleaseInput();scene=active;spawned=false;spawnAt=Time.unscaledTime+1;snapshotAt=0;
   if(!Run.instance)return;
  }
  if(NetworkServer.active&&Time.unscaledTime>=snapshotAt){
   snapshotAt=Time.unscaledTime+0.4f;
   var stale=new List<NetworkInstanceId>();
   foreach(var pair in sessions){
    var actor=pair.Value;
    // Entries whose actor, body or master is gone are collected and removed after the loop,
    // because the dictionary can't change while being enumerated.
    if(!actor||!actor.Body||!actor.Body.master){if(actor){DesktopProtection.End(actor.Body);Object.Destroy(actor.gameObject);}stale.Add(pair.Key);continue;}
    if(actor.Phase==ArcadePhase.Browser&&!ValidSession(actor))CloseServer(actor);
    actor.RefreshTerminal();Send(actor);
   }
   foreach(var key in stale)sessions.Remove(key);
  }
  if(Local){
   if(!Local.Body||!Local.Body.healthComponent.alive||Local.Phase!=ArcadePhase.Browser){Local=null;closedFrame=Time.frameCount;}
  }
  if(Local&&Application.isFocused&&Input.GetKeyDown(KeyCode.Escape))RequestClose();
  // Input is also released at once if the gate user's body is gone or dead.
  if(!Local&&inputGate&&(ButtonsReleased()||gateUser?.cachedBody==null||!gateUser.cachedBody.healthComponent.alive))ReleaseInput();
  TrySpawn();
 }
 static void TrySpawn(){
  if(!NetworkServer.active||spawned||!ComputerShrineModel.Prefab||!Run.instance||Time.unscaledTime<spawnAt)return;
  // On a failed attempt TrySpawn retries every 2 s until a shrine is placed.
  spawnAt=Time.unscaledTime+2;
  var scene=SceneCatalog.mostRecentSceneDef;
  // Only stage scenes, or scenes whose name contains "bazaar", get a shrine.
  if(!scene||(scene.sceneType!=SceneType.Stage&&!scene.cachedName.ToLowerInvariant().Contains("bazaar")))return;
  foreach(var controller in PlayerCharacterMasterController.instances){
   var body=controller&&controller.master?controller.master.GetBody():null;
   if(!body||!body.healthComponent.alive)continue;
   Vector3 origin=body.corePosition;
   for(int attempt=0;attempt<16;attempt++){
    // Attempts 0–7 use angles 0 to 7π/8 at 10 m and attempts 8–15 use π to 15π/8 at 14 m; attempt
    // 4 is π/2, so 10 m along +x.
    float angle=attempt*Mathf.PI/8,distance=attempt<8?10:14;
    Vector3 start=origin+new Vector3(Mathf.Sin(angle),0,Mathf.Cos(angle))*distance+Vector3.up*12;
    RaycastHit hit;
    // A point counts if a downward ray from 12 m above hits world ground, the surface is no
    // steeper than a dot of 0.8 with up, and a 0.9 m sphere 1.2 m above it is clear.
    if(Physics.Raycast(start,Vector3.down,out hit,600,LayerIndex.world.mask,QueryTriggerInteraction.Ignore)
       &&Vector3.Dot(hit.normal,Vector3.up)>=.8f
       &&!Physics.CheckSphere(hit.point+Vector3.up*1.2f,.9f,LayerIndex.world.mask,QueryTriggerInteraction.Ignore)){
     Vector3 direction=origin-hit.point;direction.y=0;
     // The shrine turns to face the player on the horizontal plane, or keeps identity rotation
     // when the player is within about 0.1 m horizontally.
     var shrine=Object.Instantiate(ComputerShrineModel.Prefab,hit.point+Vector3.up*.03f,direction.sqrMagnitude>.01f?Quaternion.LookRotation(direction):Quaternion.identity);
     SceneManager.MoveGameObjectToScene(shrine,SceneManager.GetActiveScene());shrine.SetActive(true);NetworkServer.Spawn(shrine);spawned=true;
     Debug.Log("TORRARO: spawned public computer shrine in "+scene.cachedName);return;
    }
   }
  }
 }
 internal static void Dispose(){
  On.RoR2.UI.PauseScreenController.InstantiatePauseScreen-=Pause;
  client?.UnregisterHandler(MessageId);client=null;
  foreach(var actor in sessions.Values)if(actor){DesktopProtection.End(actor.Body);Object.Destroy(actor.gameObject);}
  sessions.Clear();closed.Clear();Local=null;ReleaseInput();scene=-1;spawned=false;
 }
}

/// <summary>
/// Wire layout is the run id, body id, a ushort length and the payload bytes; the 24000-byte cap is
/// checked on both ends and stays within the ushort range.
/// </summary>
public sealed class ComputerMessage : MessageBase {
 public NetworkInstanceId Run,Body;public byte[] Payload=System.Array.Empty<byte>();
 public override void Serialize(NetworkWriter writer){
  if(Payload.Length>24000)throw new System.InvalidOperationException("Computer snapshot too large");
  writer.Write(Run);writer.Write(Body);writer.Write((ushort)Payload.Length);writer.Write(Payload,Payload.Length);
 }
 public override void Deserialize(NetworkReader reader){
  Run=reader.ReadNetworkId();Body=reader.ReadNetworkId();int length=reader.ReadUInt16();
  if(length>24000)throw new System.InvalidOperationException("Computer snapshot too large");
  Payload=reader.ReadBytes(length);
 }
}
}
