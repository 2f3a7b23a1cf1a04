// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction) (not Unity): runtime listeners are kept and invoked for real; there are no persistent (inspector) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) listeners.Add(call); }
        protected void RemoveCall(Delegate call)
        {
            int i = listeners.FindIndex(d => d.Equals(call));
            if (i >= 0) listeners.RemoveAt(i);
        }
        // A copy, so listeners added or removed while invoking take effect on the next Invoke.
        protected Delegate[] Calls() { return listeners.ToArray(); }

        public void RemoveAllListeners() { listeners.Clear(); }
        internal int ListenerCount { get { return listeners.Count; } }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (var d in Calls()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { foreach (var d in Calls()) ((UnityAction<T0>)d)(arg0); }
    }
}
