// Stand-in for Risk of Rain 2, not Risk of Rain 2: the InputBankTest skill buttons that the AI presses and BaseSkillState reads.
namespace RoR2 {
public partial class InputBankTest {
    public partial struct ButtonState { public bool down; public void PushState(bool newState) => down = newState; }
    public ButtonState skill1, skill2, skill3, skill4;
}
}
