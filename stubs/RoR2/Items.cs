// Stand-in for Risk of Rain 2 (RoR2.Items), not the game: the plug-in only imports this namespace.
namespace RoR2.Items { internal abstract partial class BaseItemBodyBehavior { } }
