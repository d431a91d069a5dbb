/*
 * Spawns troops where a projectile ends. The spawner subscribes to the projectile's disposal in
 * Start and, when the projectile is disposed, creates troopsToCreate troops. Each troop gets its
 * own random x offset within the projectile's radius.
 */
using UnityEngine;

public class ProjectileTroopSpawner : TroopSpawner
{
    [SerializeField]
    protected Projectile projectile;
    [SerializeField]
    protected int troopsToCreate = 1;

    protected override void Start()
    {
        projectile.disposeListeners += OnProjectileDisposed;
        base.Start();
    }

    protected override void OnDestroy()
    {
        if (projectile != null) {
            projectile.disposeListeners -= OnProjectileDisposed;
        }
        base.OnDestroy();
    }

    private void OnProjectileDisposed(Projectile projectile)
    {
        for (int i = 0; i < troopsToCreate; i++) {
            startPosition = transform.position + Vector3.right * Random.Range(-projectile.radius, projectile.radius);
            CreateAnyTroop(true);
        }
    }
}
