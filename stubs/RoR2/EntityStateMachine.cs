// Stand-in for Risk of Rain 2, not Risk of Rain 2: EntityStateMachine, which runs one entity state at a time.
using EntityStates;
using UnityEngine;

namespace RoR2 {
public partial class EntityStateMachine : MonoBehaviour {
    public string customName;
    public SerializableEntityStateType initialStateType, mainStateType;
    public EntityState state { get; private set; }
    EntityState nextState;
    void Start() { if (state == null) SetState(initialStateType.Instantiate() ?? new Idle()); }
    void FixedUpdate() { if (nextState != null) { var s = nextState; nextState = null; SetState(s); } if (state != null) { state.fixedAge += Time.fixedDeltaTime; state.FixedUpdate(); } }
    void Update() { if (state != null) { state.age += Time.deltaTime; state.Update(); } }
    void OnDestroy() => state?.OnExit();
    public void SetNextState(EntityState newNextState) => nextState = newNextState;
    public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) { foreach (var m in gameObject.GetComponents<EntityStateMachine>()) if (m.customName == customName) return m; return null; }
    public void SetState(EntityState newState) { if (newState == null) return; state?.OnExit(); state = newState; newState.outer = this; newState.OnEnter(); }
}
}
