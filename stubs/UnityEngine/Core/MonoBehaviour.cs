// Stand-in for the Unity engine (UnityEngine.MonoBehaviour, ScriptableObject): coroutines, Invoke and print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> mCoroutines = new List<Coroutine>();
        internal readonly List<InvokeCall> mInvokes = new List<InvokeCall>();

        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            var c = new Coroutine(this, routine);
            mCoroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value);
            var routine = (IEnumerator)Messages.Invoke(this, m, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine c = StartCoroutine(routine);
            if (c != null) c.methodName = methodName;
            return c;
        }

        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in mCoroutines.ToArray()) if (c.root == routine) c.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in mCoroutines.ToArray()) if (c.methodName == methodName) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in mCoroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            mInvokes.Add(new InvokeCall { methodName = methodName, time = Time.time + time, repeatRate = repeatRate });
            EngineLoop.RegisterInvoker(this);
        }

        public void CancelInvoke() { mInvokes.Clear(); }

        public void CancelInvoke(string methodName) { mInvokes.RemoveAll(i => i.methodName == methodName); }

        public bool IsInvoking() { return mInvokes.Count > 0; }

        public bool IsInvoking(string methodName) { return mInvokes.Exists(i => i.methodName == methodName); }

        public static void print(object message) { Debug.Log(message); }

        internal void RunInvokes()
        {
            foreach (InvokeCall call in mInvokes.ToArray())
            {
                if (!isActiveAndEnabled || call.time > Time.time || !mInvokes.Contains(call)) continue;
                if (call.repeatRate < 0f) mInvokes.Remove(call);
                else call.time += Mathf.Max(call.repeatRate, 1e-5f);
                MethodInfo m = Messages.Find(GetType(), call.methodName, null);
                if (m != null) Messages.Invoke(this, m, null);
            }
        }

        internal class InvokeCall
        {
            public string methodName;
            public float time;
            public float repeatRate;
        }
    }

    public partial class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> sAll = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Serializer.FillNulls(so);
            sAll.Add(so);
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
            return so;
        }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(className);
                if (t != null) return CreateInstance(t);
            }
            return null;
        }

        public void SetDirty() { }
    }
}
