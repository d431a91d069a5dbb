/*
 * Wins the level when a boss troop is defeated. Depending on waitForLastRoomBoss, the boss is
 * either the first created troop with the Boss attribute or the one spawned by the last room's
 * boss spawner. Either way OnBossCreated subscribes to its defeat, and OnBossKilled reports
 * victory once.
 */
using UnityEngine;

public class LevelRulesKillTarget : LevelRules {
	public delegate void BossEvent(Troop troop);
	[Tooltip("Instead of waiting for a generic boss to die, wait for the one generated at the last room")]
	[SerializeField]
	protected bool waitForLastRoomBoss = false;
	protected TroopSpawner bossSpawner;
	public BossEvent bossCreatedListeners;
	public bool bossKilled { get; protected set; }
	protected override void OnDestroy () {
		Troop.creationListeners -= OnTroopCreated;
		if(bossSpawner != null){
			bossSpawner.troopCreatedListeners -= OnBossCreated;
		}
		base.OnDestroy();
	}
	protected override void OnLevelStarted () {
		if(!waitForLastRoomBoss){
			Troop.creationListeners += OnTroopCreated;
		}else{
			RoomRandomBuilder roomsBuilder = levelBuilder as RoomRandomBuilder;
			if(roomsBuilder != null){
				Room lastRoom = roomsBuilder.lastRoom;
				if(lastRoom != null){
					bossSpawner = lastRoom.bossSpawner;
					if(bossSpawner != null){
						bossSpawner.troopCreatedListeners += OnBossCreated;
					}
				}
			}
		}
		base.OnLevelStarted();
	}

	protected void OnBossCreated (Troop troop) {
		if(bossCreatedListeners != null){
			bossCreatedListeners(troop);
		}
		troop.troopDefeatedListeners += OnBossDead;
	}

	protected void OnTroopCreated (Troop troop) {
		if(TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.Boss)){
			OnBossCreated(troop);
			// Only the first boss is followed; later boss troops are not watched.
			Troop.creationListeners -= OnTroopCreated;
		}
	}

	protected void OnBossDead (Troop troop) {
		OnBossKilled();
	}
	protected virtual void OnBossKilled(){
		if(bossKilled){
			return;
		}
		bossKilled = true;
		NotifyVictory();
	}
}

/// <summary>
/// Scoring strategy set through LevelRules.scoreDelegateObject: it is told when the level starts
/// and is torn down, and is asked for perfect-score checks, per-player scores and score names.
/// </summary>
public interface LevelRulesScoreDelegate {
	bool IsPerfectScore(LevelRules levelRules);
	bool IsPerfectScoreAtExit(LevelRules levelRules);
	void OnLevelStarted(LevelRules levelRules);
	void CleanUp(LevelRules levelRules);
	int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player);
	string LocalizedNameForScore(int score);
}
