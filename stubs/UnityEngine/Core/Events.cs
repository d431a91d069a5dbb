// Stand-in for the Unity engine (UnityEngine.Events): runtime listeners plus the persistent calls that a
// prefab wires (a target object, a method name and an optional object argument, called by reflection).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A call wired in a prefab: the method of that name on the target (a component, or the first component of a GameObject that has it), given the object or else the string argument when the event passes none.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public Object objectArgument;
        public string stringArgument;

        internal void Invoke(object[] args)
        {
            if (args.Length == 0 && objectArgument != null) args = new object[] { objectArgument };
            else if (args.Length == 0 && !string.IsNullOrEmpty(stringArgument)) args = new object[] { stringArgument };
            var targets = target is GameObject go ? (object[])go.GetComponents<Component>() : new object[] { target };
            if (target is GameObject g && methodName == "SetActive") { g.SetActive(args.Length > 0 && args[0] is bool b && b); return; }
            foreach (object t in targets)
            {
                if (t == null) continue;
                MethodInfo m = Messages.Find(t.GetType(), methodName, args.Length > 0 ? args[0] : null);
                if (m == null) continue;
                Messages.Invoke(t, m, m.GetParameters().Length == 0 ? null : new[] { args.Length > 0 ? args[0] : null });
                return;
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToArray()) if (call.target) call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> mListeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { mListeners.Add(call); }
        public void RemoveListener(UnityAction call) { mListeners.Remove(call); }
        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction a in mListeners.ToArray()) a();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { mListeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { mListeners.Remove(call); }
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> a in mListeners.ToArray()) a(arg0);
        }
    }
}
