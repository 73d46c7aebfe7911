// Stand-in for the game's HG library, not HG: the plug-in only imports these namespaces.
namespace HG { internal static partial class ArrayUtils { } }
namespace HG.BlendableTypes { internal partial struct BlendableFloat { } }
