// Stand-in for the Unity engine (UnityEngine.Object): identity, Unity's null for destroyed objects,
// Destroy at the end of the frame, DontDestroyOnLoad, Instantiate and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        static int sNextID = 1;
        int mInstanceID = sNextID++;
        string mName;
        internal bool mDestroyed;

        public string name
        {
            get { return this is Component c && c.gameObject is GameObject go && !ReferenceEquals(go, this) ? go.name : mName; }
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else mName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return mInstanceID; }

        public override int GetHashCode() { return mInstanceID; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), bb = Alive(b);
            if (!aa || !bb) return aa == bb;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return Alive(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!Alive(obj)) return;
            // allowDestroyingAssets is ignored, so a prefab asset is destroyed here as well, while
            // Unity refuses to destroy an asset unless it is true.
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { mDestroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child object moves its root across loads here without complaint; Unity warns that
            // DontDestroyOnLoad only works for root GameObjects and components on them.
            go.transform.root.gameObject.scene = SceneManagement.SceneManager.dontDestroyScene;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, true, null, null); }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in GameObject.sAll)
            {
                if (!go.activeInHierarchy || go.isPrefabAsset) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { result.Add(go); continue; }
                foreach (Component c in go.mComponents)
                {
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) result.Add(c);
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                result.AddRange(ScriptableObject.sAll.Where(s => Alive(s) && type.IsInstanceOfType(s)));
            }
            return result.ToArray();
        }
    }
}
