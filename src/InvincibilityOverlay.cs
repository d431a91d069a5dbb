/*
 * Swaps renderers to an invincibility material while a DR_TemporaryInvincible reactor is enabled,
 * and restores the saved materials when it is disabled, replaced or this object is destroyed; the
 * property setter moves the listener between reactors.
 */
using UnityEngine;

public class InvincibilityOverlay : MonoBehaviour 
{
	[SerializeField]
	[HideInInspector]
	protected DR_TemporaryInvincible mInvincibilityDamageReactor;
	public DR_TemporaryInvincible invincibilityDamageReactor
	{
		get
		{
			return mInvincibilityDamageReactor;
		}
		set
		{
			if (mInvincibilityDamageReactor != null)
			{
				mInvincibilityDamageReactor.listeners -= OnInvincibilityChanged;
				RestoreMaterials ();
			}

			mInvincibilityDamageReactor = value;

			if (mInvincibilityDamageReactor != null)
			{
				mInvincibilityDamageReactor.listeners += OnInvincibilityChanged;
				ChangeMaterials ();
			}
		}
	}

	public Material invincibilityMaterial;
	public Renderer[] renderers = new Renderer[0];
	protected Material[] previousMaterials = new Material[0];
	protected bool mMaterialsApplied;

	void Start()
	{
		// Self-assignment pushes the serialized reference through the setter, which subscribes and
		// applies the material if the reactor is already enabled.
		invincibilityDamageReactor = invincibilityDamageReactor;
	}

	void OnDestroy()
	{
		// Going through the setter unsubscribes from the reactor and puts the saved materials
		// back.
		invincibilityDamageReactor = null;
	}
	
	protected void OnInvincibilityChanged (DR_TemporaryInvincible reactor)
	{
		if (reactor == null)
			return;

		if (!reactor.enabled)
		{
			RestoreMaterials ();
		}
		else
		{
			ChangeMaterials ();
		}
	}

	protected void RestoreMaterials ()
	{
		mMaterialsApplied = false;
		// Bounded by both arrays, since renderers can change size between saving and restoring.
		for (int i = 0; i < renderers.Length && i < previousMaterials.Length; i++)
		{
			Renderer renderer = renderers [i];
			if (renderer == null)
			{
				continue;
			}

			renderer.material = previousMaterials [i];
		}
	}

	protected void ChangeMaterials ()
	{
		// The flag stops a second call from overwriting previousMaterials with the invincibility
		// material itself.
		if (!invincibilityDamageReactor.enabled || mMaterialsApplied)
			return;
		mMaterialsApplied = true;

		previousMaterials = new Material[renderers.Length];
		for (int i = 0; i < renderers.Length; i++)
		{
			Renderer renderer = renderers [i];
			if (renderer == null)
			{
				continue;
			}
			previousMaterials [i] = renderer.material;
			renderer.material = invincibilityMaterial;
		}
	}
}
