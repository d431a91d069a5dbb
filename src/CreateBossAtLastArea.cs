using UnityEngine;
using UnityEngine.Serialization;

public class CreateBossAtLastArea : MonoBehaviour {

    [SerializeField]
    protected TroopType bossType;

    [FormerlySerializedAs("bossGenerator")]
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
