using UnityEngine;

namespace GARNOVO
{
    /// <summary>
    /// Places another prefab inside a scene or prefab: on Awake it instantiates the prefab as a
    /// child of this object and hands the instance to every NestedPrefabProxyInterface on this
    /// object, so each can wire the new parts to the objects around it.
    /// </summary>
    public class NestedPrefab : MonoBehaviour
    {
        public GameObject prefab;

        private void Awake()
        {
            if (prefab == null)
            {
                return;
            }

            // The prefab keeps its own local position, rotation and scale under this object.
            GameObject instance = Instantiate(prefab, transform, false);

            NestedPrefabProxyInterface[] proxies = GetComponents<NestedPrefabProxyInterface>();
            for (int i = 0; i < proxies.Length; i++)
            {
                proxies[i].OnPrefabInstantiated(gameObject, instance);
            }
        }
    }
}
