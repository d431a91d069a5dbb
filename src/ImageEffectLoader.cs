/*
 * Adds one RenderImageEfectProxy per listed effect to either the UI camera or the main camera,
 * each pointing at its effect, and ties the proxies' enabled state and lifetime to this component.
 */
using UnityEngine;

public class ImageEffectLoader : MonoBehaviour 
{
	[Tooltip("Use the UI camera instead of the main camera?")]
	[SerializeField]
	protected bool useUICamera;

	[Tooltip("This effects will have OnRenderImage called from the main Camera")]
	public MonoBehaviour[] effects = new MonoBehaviour[0];

	protected RenderImageEfectProxy[] proxies = new RenderImageEfectProxy[0];

	void Start () 
	{
		Camera mainCamera = useUICamera ? UICamera.currentCamera : Camera.main;

		// With no camera, proxies stays an empty array, so the enable, disable and destroy loops
		// do nothing.
		if (mainCamera == null)
			return;

		proxies = new RenderImageEfectProxy[effects.Length];
		for (int i = 0; i < effects.Length; i++)
		{
			proxies[i] = AssignProxyToComponent (effects[i], mainCamera);
		}
	}

	void OnEnable()
	{
		// On first activation OnEnable runs before Start, while proxies is still empty; this is
		// harmless because AddComponent creates each proxy already enabled.
		for (int i = 0; i < proxies.Length; i++)
		{
			RenderImageEfectProxy proxy = proxies[i];
			if (proxy != null)
			{
				proxy.enabled = true;
			}
		}
	}

	void OnDisable()
	{
		for (int i = 0; i < proxies.Length; i++)
		{
			RenderImageEfectProxy proxy = proxies[i];
			if (proxy != null)
			{
				proxy.enabled = false;
			}
		}
	}

	void OnDestroy()
	{
		for (int i = 0; i < proxies.Length; i++)
		{
			RenderImageEfectProxy proxy = proxies[i];
			if (proxy != null)
			{
				Destroy (proxy);
			}
		}
	}

	protected RenderImageEfectProxy AssignProxyToComponent (MonoBehaviour component, Camera mainCamera)
	{
		RenderImageEfectProxy proxy = mainCamera.gameObject.AddComponent<RenderImageEfectProxy>();
		proxy.targetBehaviour = component;
		return proxy;
	}
}
