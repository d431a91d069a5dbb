// Stand-in for the Unity engine: delivers Awake, OnEnable, Start, OnDisable and OnDestroy by reflection, as Unity does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component
    {
        internal bool mAwoken;
        internal bool mStarted;
        /// <summary>OnEnable was delivered and no OnDisable since: Unity sends each once per enabled spell.</summary>
        internal bool mEnableSent;
    }

    internal static class Lifecycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type type, string name)
        {
            lock (sMethods)
            {
                if (sMethods.TryGetValue((type, name), out MethodInfo m)) return m;
                for (Type t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null && m.IsAbstract) m = null;
                }
                sMethods[(type, name)] = m;
                return m;
            }
        }

        /// <summary>Calls a lifecycle method; an exception is logged and the game goes on, as in Unity.</summary>
        internal static void Call(object target, string name)
        {
            MethodInfo m = Method(target.GetType(), name);
            if (m == null) return;
            object result = Messages.Invoke(target, m, null);
            if (result is System.Collections.IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
        }

        static bool Enabled(Component c) { return !(c is Behaviour b) || b.enabled; }

        internal static void ComponentAdded(Component c)
        {
            if (!c.gameObject.activeInHierarchy) return;
            Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.mDestroyed) return;
            if (!c.mAwoken)
            {
                c.mAwoken = true;
                Call(c, "Awake");
            }
            if (!c.mDestroyed && Enabled(c) && c.gameObject.activeInHierarchy && !c.mEnableSent)
            {
                c.mEnableSent = true;
                Call(c, "OnEnable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            if (active)
            {
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (go.activeInHierarchy) Wake(c);
                }
            }
            else
            {
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (c.mEnableSent) Disable(c);
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.mChildren.ToArray())
            {
                if (child.gameObject.activeSelf && !child.mDestroyed) HierarchyActivationChanged(child.gameObject, active);
            }
        }

        static void Disable(Component c)
        {
            c.mEnableSent = false;
            Call(c, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled) Wake(b);
            else if (b.mEnableSent) Disable(b);
        }

        internal static void Destroying(Component c, bool active)
        {
            if (c.mDestroyed) return;
            if (c.mEnableSent) Disable(c);
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c.mAwoken) Call(c, "OnDestroy");
        }

        /// <summary>The components that run this frame: alive, enabled and on active objects.</summary>
        internal static List<Component> Running()
        {
            var list = new List<Component>();
            foreach (GameObject go in GameObject.sAll.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.mComponents) if (!c.mDestroyed && Enabled(c)) list.Add(c);
            }
            return list;
        }

        internal static void Run(List<Component> components, string name)
        {
            foreach (Component c in components)
            {
                if (c.mDestroyed || !c.mStarted || !Enabled(c) || !c.gameObject.activeInHierarchy) continue;
                if (Method(c.GetType(), name) != null) Call(c, name);
            }
        }

        internal static void RunStarts()
        {
            foreach (Component c in Running())
            {
                if (c.mStarted || c.mDestroyed || !Enabled(c) || !c.gameObject.activeInHierarchy) continue;
                c.mStarted = true;
                Call(c, "Start");
            }
        }
    }
}
