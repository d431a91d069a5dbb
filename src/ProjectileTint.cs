/*
 * Tints the projectile's first child renderer once with the colour of its first damage type. It
 * retries every LateUpdate while the renderer is missing or damages is empty, then disables
 * itself.
 */
using UnityEngine;

public class ProjectileTint : MonoBehaviour
{
	static protected int tintPropertyID = -1;

	protected Projectile projectile;
	protected Renderer projectileRenderer;

	private void Awake()
	{
		if (tintPropertyID == -1)
		{
			tintPropertyID = Shader.PropertyToID("_TintColor");
		}
		projectile = GetComponent<Projectile>();
		projectileRenderer = GetComponentInChildren<Renderer>();
	}

	private void LateUpdate()
	{
		if (projectileRenderer == null || projectile.damages.Length == 0)
		{
			return;
		}
		projectileRenderer.material.SetColor(tintPropertyID, Damage.ColorForDamageType(projectile.damages[0].type));
		enabled = false;
	}
}
