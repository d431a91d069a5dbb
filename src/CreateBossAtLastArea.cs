using UnityEngine;

using V = UnityEngine.Serialization.FormerlySerializedAsAttribute;

public class CreateBossAtLastArea : MonoBehaviour {

    [SerializeField]
    protected TroopType bossType;

    [V("bossGenerator")]
    [SerializeField]
    protected TroopSpawner bossSpawner;

    public void CreateBoss()
    {
        if (bossSpawner == null)
            return;
        if (!GameSessionManager.instanceAvailable)
            return;

        // The spawned troop is initialized; its position is set only after creation because the
        // spawner places it first.
        Troop boss = bossSpawner.CreateAnyTroop(initialized:true);
        if (boss != null)
        {
            boss.transform.position = GameSessionManager.instance.FinalPosition();
        }
    }
	
}
