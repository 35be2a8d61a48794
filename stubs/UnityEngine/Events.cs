// Stand-in for the Unity engine's UnityEngine.Events (plain: delegates and events that keep their listeners and call them in order).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Runtime listeners (AddListener) plus persistent ones (the calls wired in the inspector; the host adds
    /// them with AddPersistentListener). RemoveAllListeners clears the runtime ones only, as the engine does.</summary>
    public abstract class UnityEventBase<TAction> where TAction : System.Delegate
    {
        List<TAction> persistent = new List<TAction>();
        List<TAction> runtime = new List<TAction>();

        public void AddListener(TAction call) { runtime.Add(call); }
        public void RemoveListener(TAction call) { runtime.Remove(call); }
        public void RemoveAllListeners() { runtime.Clear(); }
        public void AddPersistentListener(TAction call) { persistent.Add(call); }

        // A copy, so a listener may add or remove listeners while the event runs.
        protected List<TAction> Calls() { var all = new List<TAction>(persistent); all.AddRange(runtime); return all; }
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
