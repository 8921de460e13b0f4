// Stand-in for UnityEngine.Events: UnityEvent and UnityAction, whose listeners are really called on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Keeps its listeners in a plain list field, so that an instantiated copy of a component carries them
    /// over (with targets inside the cloned tree remapped), as the inspector-bound calls of a prefab are.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase {
        List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call) {
            if (call != null) calls.Add(call);
        }

        protected void RemoveCall(Delegate call) => calls.RemoveAll(c => c.Equals(call));

        /// <summary>A copy, so that listeners added or removed while invoking take effect on the next Invoke.</summary>
        protected Delegate[] Calls() => calls.ToArray();

        public void RemoveAllListeners() => calls.Clear();

        public int GetListenerCount() => calls.Count;

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) => AddCall(call);

        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke() {
            foreach (UnityAction call in Calls()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0) {
            foreach (UnityAction<T0> call in Calls()) call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);

        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1) {
            foreach (UnityAction<T0, T1> call in Calls()) call(arg0, arg1);
        }
    }
}
