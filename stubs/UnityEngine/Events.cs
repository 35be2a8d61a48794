// Stand-in for the Unity engine's UnityEngine.Events (plain: delegates and events that keep their listeners and call them in order).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>The listeners added with AddListener, called in order.</summary>
    public abstract class UnityEventBase<TAction> where TAction : System.Delegate
    {
        List<TAction> runtime = new List<TAction>();

        public void AddListener(TAction call) { runtime.Add(call); }
        public void RemoveListener(TAction call) { runtime.Remove(call); }
        public void RemoveAllListeners() { runtime.Clear(); }

        // A copy, so a listener may add or remove listeners while the event runs.
        protected List<TAction> Calls() => new List<TAction>(runtime);
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() { foreach (var c in Calls()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) { foreach (var c in Calls()) c(arg0); }
    }
}
