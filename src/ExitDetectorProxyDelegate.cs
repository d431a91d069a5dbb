using UnityEngine;

/// <summary>
/// ExitDetectors are not shared between stages, but instead they need to be different for stories (where using a boss detector is common) and random missions (where a
/// linear detector is more common). ExitDetectorProxyDelegate implements NestedPrefabProxyInterface and specifies the desired detector for automatically overriden
/// proxies.
/// </summary>
public class ExitDetectorProxyDelegate : MonoBehaviour, GARNOVO.NestedPrefabProxyInterface
{
    [SerializeField]
    protected PlayerDetector newDetector;


    public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
    {
        ExitDetector exitDetector = gameObject.GetComponent<ExitDetector>();
        if(exitDetector != null)
        {
            // The setter moves the exit's listener from the old detector to the new one.
            exitDetector.playerDetector = newDetector;
        }
        // Only the component is removed; it is needed just for this one override.
        Destroy(this);
    }
}
