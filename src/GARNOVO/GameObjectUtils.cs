using UnityEngine;

namespace GARNOVO
{
    /// <summary>
    /// Instantiates prefabs under a parent and measures objects by their renderers.
    /// </summary>
    public static class GameObjectUtils
    {
        /// <summary>
        /// Clones prefab (null gives null) and, when parent is set, puts the clone under it,
        /// keeping its world pose when worldPositionStays is true, else its local pose.
        /// </summary>
        public static GameObject Instantiate(this GameObject prefab, bool worldPositionStays = true, Transform parent = null)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject instance = Object.Instantiate(prefab);
            if (parent != null)
            {
                instance.transform.SetParent(parent, worldPositionStays);
            }
            return instance;
        }

        /// <summary>
        /// Like Instantiate, and returns the clone's T component (T may be an interface).
        /// </summary>
        public static T Instantiate<T>(this GameObject prefab, bool worldPositionStays = true, Transform parent = null)
        {
            GameObject instance = Instantiate(prefab, worldPositionStays, parent);
            return instance == null ? default(T) : instance.GetComponent<T>();
        }

        /// <summary>
        /// Size of the prefab's renderer bounds, its children's included when includeChildren.
        /// </summary>
        public static Vector3 SizeOfPrefab(GameObject prefab, bool includeChildren)
        {
            return RendererBounds(prefab, includeChildren).size;
        }

        /// <summary>
        /// Size of the bounds of the object's renderers and its children's.
        /// </summary>
        public static Vector3 SizeOfGameObject(GameObject gameObject)
        {
            return RendererBounds(gameObject, true).size;
        }

        /// <summary>
        /// World bounds enclosing the renderers of the object and its children; an object with no
        /// renderer gives empty bounds at its position.
        /// </summary>
        public static Bounds BoundsOfGameObject(this GameObject gameObject)
        {
            return RendererBounds(gameObject, true);
        }

        private static Bounds RendererBounds(GameObject gameObject, bool includeChildren)
        {
            Renderer[] renderers = includeChildren ? gameObject.GetComponentsInChildren<Renderer>(true) : gameObject.GetComponents<Renderer>();
            if (renderers.Length == 0)
            {
                return new Bounds(gameObject.transform.position, Vector3.zero);
            }
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            return bounds;
        }
    }
}
