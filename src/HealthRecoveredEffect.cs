/*
 * Shows healing by fading a tint: negative amounts from a Damageable's damage events scale the
 * _TintColor alpha of the renderer's material from the alpha read at Start, then fire an animator
 * trigger.
 */
using UnityEngine;

public class HealthRecoveredEffect : MonoBehaviour
{
	public Damageable damageable;
	protected float initialAlpha;

	public Animator animator;
	public Renderer renderer;
	protected Material material;
	protected int colorID;

	public int minHealthRecovered = 1;
	public int maxHealthRecovered = 50;
	public float minAlpha = 0.2f;

	private void Start()
	{
		if (damageable != null)
		{
			damageable.listenersDamage += OnHealthRecovered;
		}

		colorID = Shader.PropertyToID ("_TintColor");

		if (renderer != null)
		{
			// Renderer.material hands this renderer its own material copy, so other objects
			// sharing the asset are not tinted.
			material = renderer.material;
			if (material != null)
			{
				initialAlpha = material.GetColor (colorID).a;
			}
		}
	}

	private void OnDestroy()
	{
		if (damageable != null)
		{
			damageable.listenersDamage -= OnHealthRecovered;
		}
	}
	
	protected void OnHealthRecovered (Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		if (amount >= 0 || material == null)
			return;
		
		amount = Mathf.Abs(amount);
		if (amount < minHealthRecovered)
		{
			// A heal below the minimum still shows, faintly (r = 1/49 with the defaults), when
			// current health is below that minimum.
			if (damaged.health < minHealthRecovered)
			{
				amount = minHealthRecovered + 1;
			}
			else
			{
				return;
			}
		}

		// Mathf.Lerp clamps r at 1, so heals above the maximum give the full initial alpha; with
		// the defaults, 26 healed gives r = 25/49 and alpha about 0.61 of the initial.
		float r = Mathf.Max (0f, amount - minHealthRecovered) / (maxHealthRecovered - minHealthRecovered);
		Color color = material.GetColor (colorID);
		color.a = initialAlpha * Mathf.Lerp (minAlpha, 1f, r);
		material.SetColor (colorID, color);

		if (animator != null)
		{
			animator.SetTrigger (HashedParameters.TR_GENERIC);
		}
	}
}
