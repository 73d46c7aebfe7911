// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the BaseSkillState hook events.
namespace On.EntityStates { public static partial class BaseSkillState {
  public delegate bool orig_IsKeyDownAuthority(global::EntityStates.BaseSkillState self);
  public delegate bool hook_IsKeyDownAuthority(orig_IsKeyDownAuthority orig, global::EntityStates.BaseSkillState self);
  public static event hook_IsKeyDownAuthority IsKeyDownAuthority { add => StandIn.Hooks.Add(ref isKeyDownAuthority, value); remove => StandIn.Hooks.Remove(ref isKeyDownAuthority, value); }
  internal static hook_IsKeyDownAuthority[] isKeyDownAuthority = [];
} }
