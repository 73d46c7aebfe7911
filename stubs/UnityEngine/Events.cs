// Stand-in for UnityEngine.Events, not it: UnityAction and UnityEvent listener lists.
namespace UnityEngine.Events {
public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public partial class UnityEvent {
    /// <summary>
    /// Runtime listeners only. Unity also invokes persistent listeners set in the Inspector.
    /// </summary>
    UnityAction listeners;
    public void AddListener(UnityAction call)=>listeners+=call;
    public void RemoveListener(UnityAction call)=>listeners-=call;
    public void Invoke()=>listeners?.Invoke();
}
public partial class UnityEvent<T0> {
    UnityAction<T0> listeners;
    public void AddListener(UnityAction<T0> call)=>listeners+=call;
    public void RemoveListener(UnityAction<T0> call)=>listeners-=call;
    public void Invoke(T0 arg0)=>listeners?.Invoke(arg0);
}
}
