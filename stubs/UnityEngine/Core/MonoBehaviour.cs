// Stand-in for the Unity engine (UnityEngine.MonoBehaviour, ScriptableObject): coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> mCoroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            // The routine starts even when the GameObject is inactive; Unity logs an error and
            // starts nothing in that case.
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

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in mCoroutines.ToArray()) if (c.methodName == methodName) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in mCoroutines.ToArray()) c.Stop();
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
    }
}
