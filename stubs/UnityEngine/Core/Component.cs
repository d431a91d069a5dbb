// Stand-in for the Unity engine (UnityEngine.Component, Behaviour): the link to the GameObject and the
// component calls forwarded to it.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        GameObject mGameObject;

        internal void Attach(GameObject go) { mGameObject = go; }

        public GameObject gameObject { get { return mGameObject; } }

        public Transform transform { get { return mGameObject?.transform; } }

        public bool CompareTag(string t) { return mGameObject.CompareTag(t); }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }

        public Component GetComponent(string type) { return mGameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }

        public void GetComponentsInChildren<T>(List<T> results) { mGameObject.GetComponentsInChildren(results); }

        public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }

        public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, parameter, options); }

        internal override void DestroyNow()
        {
            if (mDestroyed) return;
            // Destroying the Transform destroys its whole GameObject here; Unity refuses to
            // destroy a Transform and logs an error instead.
            if (this is Transform) { mGameObject.DestroyNow(); return; }
            mGameObject.RemoveComponent(this);
        }
    }

    public partial class Behaviour : Component
    {
        internal bool mEnabledField = true;

        public bool enabled
        {
            get { return mEnabledField; }
            set
            {
                if (mEnabledField == value) return;
                mEnabledField = value;
                if (gameObject != null && gameObject.activeInHierarchy && !mDestroyed) Lifecycle.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled { get { return mEnabledField && gameObject != null && gameObject.activeInHierarchy && !mDestroyed; } }
    }
}
