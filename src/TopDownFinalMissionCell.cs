/*
 * Tracks the final boss of a mission cell and keeps its defeat in session player prefs under the
 * cell's UniqueID. ConfigureCell subscribes to the boss spawner when no defeat is stored;
 * otherwise it flags that a corpse must be restored, and Start spawns it at the stored X and Y.
 * OnBossCreated follows whichever spawned troop has the Boss attribute. OnBossDestroyed saves the
 * flag and the position, then spawns the corpse.
 */
using UnityEngine;
using GARNOVO;

public class TopDownFinalMissionCell : TopDownMissionCell
{
	[SerializeField]
	protected TroopSpawner bossSpawner;
	[Tooltip("Spawned when the boss is destroyed")]
	[SerializeField]
	protected GameObject bossCorpsePrefab;

	[SerializeField]
	protected UniqueID uniqueID;

	protected Damageable bossDamageable;
	protected bool needsToSpawnBoss;

	void Start()
	{
		// Relies on ConfigureCell having set the flag before Start runs; otherwise nothing spawns
		// here.
		if (needsToSpawnBoss)
		{
			string missionKey = GetKeyForMission();
			SpawnCorpse(BasePlayerPrefs<SessionPlayerPrefs>.GetFloat(GetKeyForBossPosX(missionKey)),
						BasePlayerPrefs<SessionPlayerPrefs>.GetFloat(GetKeyForBossPosY(missionKey)));
		}
	}

	public override TopDownCell ConfigureCell(int x_, int y_, int areaID, int maxAreaID, CityDecorator decorator)
	{
		base.ConfigureCell(x_, y_, areaID, maxAreaID, decorator);

		string missionKey = GetKeyForMission();
		
		if (!BasePlayerPrefs<SessionPlayerPrefs>.GetBool(missionKey))
		{
			if (bossSpawner != null)
			{
				bossSpawner.troopCreatedListeners += OnBossCreated;
			}
			return this;
		}
		
		needsToSpawnBoss = true;
		return this;
	}

	protected string GetKeyForMission()
	{
		return uniqueID.uniqueId;
	}

	protected string GetKeyForBossPosX(string missionKey)
	{
		return string.Format("{0}_X", missionKey);
	}

	protected string GetKeyForBossPosY(string missionKey)
	{
		return string.Format("{0}_Y", missionKey);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (bossDamageable != null)
		{
			bossDamageable.listeners -= OnBossDestroyed;
		}
		if (bossSpawner != null)
		{
			bossSpawner.troopCreatedListeners -= OnBossCreated;
		}
	}

	void OnBossCreated(Troop troop)
	{
		// Only troops with the Boss attribute are tracked, and a new boss replaces the earlier
		// subscription.
		if (TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.Boss))
		{
			if (bossDamageable != null)
			{
				bossDamageable.listeners -= OnBossDestroyed;
			}

			bossDamageable = troop.damageable;
			if (bossDamageable != null)
			{
				bossDamageable.listeners += OnBossDestroyed;
			}
		}
	}

	void OnBossDestroyed(Damageable damaged)
	{
		if (bossDamageable != null)
		{
			bossDamageable.listeners -= OnBossDestroyed;
		}

		string missionKey = GetKeyForMission();
		// The flag goes under the bare UniqueID key and the position under key_X and key_Y, which
		// Start reads back.
		BasePlayerPrefs<SessionPlayerPrefs>.SetBool(missionKey, true);

		Vector3 pos = damaged.transform.position;
		BasePlayerPrefs<SessionPlayerPrefs>.SetFloat(GetKeyForBossPosX(missionKey), pos.x);
		BasePlayerPrefs<SessionPlayerPrefs>.SetFloat(GetKeyForBossPosY(missionKey), pos.y);

		SpawnCorpse(pos.x, pos.y);
	}

	void SpawnCorpse(float x, float y)
	{
		// Spawn the boss's corpse
		GameObject corpse = GameObjectUtils.Instantiate(bossCorpsePrefab, true, null);
		// Only X and Y are saved, so the corpse is placed at z 0.
		corpse.transform.position = new Vector3(x, y, 0f);
	}
}
