// Stand-in for UnityEngine.Rendering, not it: the namespace the plug-in imports, with the renderer shadow mode.
namespace UnityEngine.Rendering {
public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
