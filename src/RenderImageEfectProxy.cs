/*
 * Forwards Unity's OnRenderImage on this object to another behaviour's OnRenderImage method, which
 * is bound by name when targetBehaviour is set. If no target is bound, the proxy disables itself
 * on its next render.
 */
using UnityEngine;
using System;

public class RenderImageEfectProxy : MonoBehaviour
{
    protected Action<RenderTexture, RenderTexture> delegateMethod;
    protected static Type typeOfDelegate = typeof(Action<RenderTexture, RenderTexture>);

    public MonoBehaviour targetBehaviour
    {
        set
        {
            if (value == null)
            {
                delegateMethod = null;
                return;
            }

            // With throwOnBindFailure false, a missing or mismatched method yields null instead of
            // an exception; the render callback then treats that as unset.
            delegateMethod = (Action<RenderTexture, RenderTexture>)Delegate.CreateDelegate(typeOfDelegate, value, "OnRenderImage", false, false);
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (delegateMethod == null)
        {
            enabled = false;
            return;
        }

        delegateMethod(source, destination);
    }
}
