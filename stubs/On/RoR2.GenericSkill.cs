// Stand-in for the generated On.* hooks (MMHOOK), not MMHOOK: the GenericSkill hook events.
namespace On.RoR2 { public static partial class GenericSkill {
  public delegate bool orig_ExecuteIfReady(global::RoR2.GenericSkill self);
  public delegate bool hook_ExecuteIfReady(orig_ExecuteIfReady orig, global::RoR2.GenericSkill self);
  public static event hook_ExecuteIfReady ExecuteIfReady { add => StandIn.Hooks.Add(ref executeIfReady, value); remove => StandIn.Hooks.Remove(ref executeIfReady, value); }
  internal static hook_ExecuteIfReady[] executeIfReady = [];
  public delegate bool orig_CanExecute(global::RoR2.GenericSkill self);
  public delegate bool hook_CanExecute(orig_CanExecute orig, global::RoR2.GenericSkill self);
  public static event hook_CanExecute CanExecute { add => StandIn.Hooks.Add(ref canExecute, value); remove => StandIn.Hooks.Remove(ref canExecute, value); }
  internal static hook_CanExecute[] canExecute = [];
} }
