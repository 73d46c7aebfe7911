// Stand-in for Risk of Rain 2, not Risk of Rain 2: InputBankTest (the body's move and aim input).
using UnityEngine;

namespace RoR2 {
public partial class InputBankTest : MonoBehaviour {
    public Vector3 moveVector;
    Vector3 aim = Vector3.forward;
    public Vector3 aimDirection { get => aim; set => aim = value.sqrMagnitude > 0 ? value.normalized : Vector3.forward; }
    public Vector3 aimOrigin => transform.position + Vector3.up;
}
}
