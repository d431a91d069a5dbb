// Stand-in for the Unity engine (UnityEngine.GameObject): components, activation, tags, layers and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> sAll = new List<GameObject>();
        internal readonly List<Component> mComponents = new List<Component>();
        bool mActiveSelf = true;
        /// <summary>True on the templates that Resources loads: never active, in no scene.</summary>
        internal bool isPrefabAsset;
        /// <summary>The active state a template gives its clones.</summary>
        internal bool prefabActive = true;
        Scene mScene;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            mScene = SceneManager.GetActiveScene();
            sAll.Add(this);
            var t = new Transform();
            t.Attach(this);
            mComponents.Add(t);
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get { return (Transform)mComponents[0]; } }

        public GameObject gameObject { get { return this; } }

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity rejects a tag that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool isStatic { get; set; }

        public Scene scene
        {
            get { var p = transform.parent; return p != null ? p.gameObject.scene : mScene; }
            internal set { mScene = value; }
        }

        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return !mDestroyed && mActiveSelf && !isPrefabAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            // Calling SetActive on a destroyed GameObject quietly does nothing in this stub, while
            // Unity throws a MissingReferenceException for any use of a destroyed GameObject.
            if (mActiveSelf == value || mDestroyed) return;
            bool was = activeInHierarchy;
            mActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now) Lifecycle.HierarchyActivationChanged(this, now);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c;
            if (type == typeof(Transform) || type.IsSubclassOf(typeof(Transform)))
            {
                c = (Component)Activator.CreateInstance(type, true);
                var old = transform;
                ((Transform)c).TakeOver(old);
                c.Attach(this);
                mComponents[0] = c;
                old.mDestroyed = true;
                return c;
            }
            // Only the first type of each RequireComponent is added in this stub; Unity adds every
            // type the attribute names.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            Serializer.FillNulls(c);
            mComponents.Add(c);
            Lifecycle.ComponentAdded(c);
            return c;
        }

        internal void AddClonedComponent(Component c)
        {
            c.Attach(this);
            if (c is Transform t) { mComponents[0] = t; } else { mComponents.Add(c); }
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents) if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            return mComponents.FirstOrDefault(c => !c.mDestroyed && c.GetType().Name == type);
        }

        public T[] GetComponents<T>() { return mComponents.Where(c => !c.mDestroyed && c is T).Cast<T>().ToArray(); }

        public Component[] GetComponents(Type type) { return mComponents.Where(c => !c.mDestroyed && type.IsInstanceOfType(c)).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<object>().Cast<T>().ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            Collect(this, type, includeInactive, result);
            return result.ToArray();
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !(go.transform.root.gameObject.isPrefabAsset ? (go.isPrefabAsset ? go.prefabActive : go.mActiveSelf) : go.activeInHierarchy)) return;
            result.AddRange(go.GetComponents(type));
            foreach (Transform child in go.transform.mChildren.ToArray()) Collect(child.gameObject, type, includeInactive, result);
        }

        public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = Broadcast(this, methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        static bool Broadcast(GameObject go, string methodName, object parameter)
        {
            if (!go.activeInHierarchy) return false;
            bool any = Messages.Send(go, methodName, parameter);
            foreach (Transform child in go.transform.mChildren.ToArray()) any |= Broadcast(child.gameObject, methodName, parameter);
            return any;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Roots())
                {
                    if (root.name != parts[0]) continue;
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return sAll.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that is not defined gives null here, and an empty array from
        /// FindGameObjectsWithTag, unlike Unity, which throws a UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return sAll.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }

        public static GameObject[] FindGameObjectsWithTag(string tag) { return sAll.Where(g => g.activeInHierarchy && g.tag == tag).ToArray(); }

        internal static IEnumerable<GameObject> Roots() { return sAll.Where(g => !g.mDestroyed && !g.isPrefabAsset && g.transform.parent == null).ToArray(); }

        internal override void DestroyNow()
        {
            if (mDestroyed) return;
            foreach (Transform child in transform.mChildren.ToArray()) child.gameObject.DestroyNow();
            bool active = activeInHierarchy;
            foreach (Component c in mComponents.ToArray().Reverse()) Lifecycle.Destroying(c, active);
            if (transform.parent != null) transform.parent.mChildren.Remove(transform);
            foreach (Component c in mComponents) c.mDestroyed = true;
            mDestroyed = true;
            sAll.Remove(this);
        }

        internal void RemoveComponent(Component c)
        {
            Lifecycle.Destroying(c, activeInHierarchy);
            c.mDestroyed = true;
            mComponents.Remove(c);
        }
    }

    /// <summary>Delivers messages by name to the components of a GameObject, as Unity's SendMessage does.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> sCache = new Dictionary<(Type, string), MethodInfo[]>();

        internal static MethodInfo Find(Type type, string name)
        {
            lock (sCache)
            {
                if (!sCache.TryGetValue((type, name), out MethodInfo[] ms))
                {
                    var found = new List<MethodInfo>();
                    for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                    {
                        found.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract));
                    }
                    ms = found.ToArray();
                    sCache[(type, name)] = ms;
                }
                return ms.FirstOrDefault();
            }
        }

        internal static MethodInfo Find(Type type, string name, object arg)
        {
            Find(type, name);
            MethodInfo[] ms;
            lock (sCache) ms = sCache[(type, name)];
            foreach (MethodInfo m in ms)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
            }
            return ms.FirstOrDefault(m => m.GetParameters().Length == 0) ?? ms.FirstOrDefault(m => m.GetParameters().Length == 1 && arg == null);
        }

        /// <summary>toDisabled: physics messages reach disabled behaviours too, as in Unity.</summary>
        internal static bool Send(GameObject go, string name, object arg, bool toDisabled = false)
        {
            bool any = false;
            foreach (Component c in go.mComponents.ToArray())
            {
                if (c.mDestroyed || (c is Behaviour b && !b.enabled && !toDisabled)) continue;
                MethodInfo m = Find(c.GetType(), name, arg);
                if (m == null) continue;
                any = true;
                object result = Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is System.Collections.IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            return any;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
