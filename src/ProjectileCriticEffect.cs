/*
 * Keeps a visual effect at a projectile's position and, once that projectile is disposed, recycles
 * the effect, or destroys it when no RecyclableObject is set. SetProjectile subscribes to the
 * dispose event and sets a generic animator trigger; a null projectile recycles the effect
 * immediately.
 */
using UnityEngine;

public class ProjectileCriticEffect : MonoBehaviour
{
	[SerializeField]
	[Tooltip("Component to make it recyclable, if any")]
	protected RecyclableObject recyclable;

	[SerializeField]
	protected Animator animator;

	protected Projectile projectile;

	private void OnDestroy()
	{
		if (projectile != null)
		{
			projectile.disposeListeners -= OnProjectileDisposed;
		}
	}

	public void SetProjectile(Projectile projectile_)
	{
		if (projectile_ == null)
		{
			Recycle();
			return;
		}
		projectile = projectile_;
		projectile.disposeListeners += OnProjectileDisposed;

		if (animator != null)
		{
			animator.SetTrigger(HashedParameters.TR_GENERIC);
		}
	}

	private void OnProjectileDisposed(Projectile projectile)
	{
		Recycle();
	}

	private void Update()
	{
		transform.position = projectile.transform.position;
	}

	private void Recycle()
	{
		if (projectile != null)
		{
			projectile.disposeListeners -= OnProjectileDisposed;
		}

		if (recyclable == null)
		{
			Destroy(gameObject);
		}
		else
		{
			recyclable.Recycle();
		}
	}
}
