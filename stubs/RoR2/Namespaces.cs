// Stand-in for Risk of Rain 2 (RoR2.ConVar, RoR2.Audio, RoR2.Artifacts), not the game: the plug-in only imports these namespaces.
namespace RoR2.ConVar { internal abstract partial class BaseConVar { } }
namespace RoR2.Audio { internal partial class NetworkSoundEventDef { } }
namespace RoR2.Artifacts { internal static partial class CommandArtifactManager { } }
