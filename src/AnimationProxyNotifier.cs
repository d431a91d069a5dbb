/*
 * Forwards animation events raised on this object to a component implementing
 * IAnimationProxyDelegate, which can live elsewhere in the scene.
 */
using UnityEngine;

public class AnimationProxyNotifier : MonoBehaviour {

    [SerializeField]
    public Component delegateComponent;
    protected IAnimationProxyDelegate animationDelegate;

    private void Awake()
    {
        // A component that doesn't implement the interface leaves the delegate null, and both
        // forwarding methods then do nothing.
        animationDelegate = delegateComponent as IAnimationProxyDelegate;
    }

    public void CustomAnimationEvent()
    {
        if(animationDelegate != null)
        {
            animationDelegate.CustomAnimationEvent();
        }
    }

    public void OnAnimationEnded()
    {
        if (animationDelegate != null)
        {
            animationDelegate.OnAnimationEnded();
        }
    }
}
