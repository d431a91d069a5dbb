/*
 * Runs a level's win and loss rules and serves the mission-complete rewards. Initialize subscribes
 * to the LevelManager start and end callbacks, fires the intro events and pushes an instructions
 * UI; the first UI change for it, or no UI at all, calls LevelManager.StartLevel. OnLevelStarted
 * hooks every player's Damageable, and a DEAD loss is reported only when no player is left alive,
 * while subclasses add their own conditions through NotifyVictory and OnLoss. A successful exit
 * gathers rewards, which the mission-complete menu pulls one at a time per player before
 * OnRewardsGranted closes the result.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.Events;
using I2.Loc;

public interface MissionCompleteRewardsProvider{
	MissionReward NextReward(PlayerActionManager player);
	void OnRewardsGranted();
	int RewardsLeft(PlayerActionManager player);
}

public class LevelRules : MonoBehaviour, MissionCompleteRewardsProvider {
	/// <summary>
	/// Inspector mapping from a completion type to an action; PerformActionForResult runs only the
	/// first entry whose type matches.
	/// </summary>
	[System.Serializable]
	public struct ResultToAction{
		public LevelManager.CompletionType resultType;
		public IAction action;
	}

	[SerializeField]
	protected GameObject instructionsUIPrefab;
	/// <summary>
	/// Set by ShowInstructions; while it is non-null, OnUIChanged ignores UI changes about any
	/// other object.
	/// </summary>
	protected GameObject instructionsUIObject;
	public UnityEvent introEndEvents;
	[SerializeField]
	protected UIMissionCompleteMultiMenu missionCompleteUIPrefab;
	[Tooltip("Delegate, if any")]
	[SerializeField]
	protected LevelRulesDelegate rulesDelegate;

	[Tooltip("Creates the level structure")]
	public ILevelBuilder levelBuilder;
	protected LevelManager levelManager;
	protected bool didPerfectScore;

	[SerializeField]
	protected ScriptableObject scoreDelegateObject;
	/// <summary>
	/// Set in Awake by casting scoreDelegateObject; it stays null when the asset does not implement
	/// LevelRulesScoreDelegate, and every score query then returns its default.
	/// </summary>
	protected LevelRulesScoreDelegate scoreDelegate;

	[SerializeField]
	protected ResultToAction[] resultsToActions = new ResultToAction[0];

	[SerializeField]
	protected PlayerActionManager.PlayerScope levelScope = PlayerActionManager.PlayerScope.Character;

	/// <summary>
	/// Built in OnExitReached from the mission's rewards, with PerfectScore rewards removed unless
	/// the score was perfect.
	/// </summary>
	protected List<MissionReward> levelRewards = new List<MissionReward>();
	/// <summary>
	/// Next reward position for each player, indexed by playerID - 1; it stays empty until the
	/// mission-complete menu is pushed, so reward queries return nothing before that.
	/// </summary>
	protected int[] currentRewardIndices = new int[0];
	/// <summary>
	/// Last reported result; OnLoss compares against it so the same loss type is not reported
	/// twice.
	/// </summary>
	protected LevelManager.CompletionType resultType = LevelManager.CompletionType.IN_PROGRESS;

	public PlayerActionManager.PlayerScope GetLevelScope(){
		return levelScope;
	}

	void Awake(){
		MissionManager.instance.currentScope = levelScope;
		levelManager = LevelManager.instance;
		LevelManager.instance.levelRules = this;
		scoreDelegate = scoreDelegateObject as LevelRulesScoreDelegate;
	}

	public virtual void Initialize(){
		if(levelManager != null){
			// Remove before add so calling Initialize twice never subscribes twice.
			levelManager.endListeners -= OnExitReached;
			levelManager.endListeners += OnExitReached;
			levelManager.startListeners -= OnLevelStarted;
			levelManager.startListeners += OnLevelStarted;
		}
		// Starts the intro chain at once: intro events, then instructions, then level start.
		OnCutSceneEnded();
	}

	protected virtual void OnDestroy(){
		if(UIStack.instance != null){
			UIStack.instance.listeners -= OnUIChanged;
		}
		if(levelManager != null){
			levelManager.startListeners -= OnLevelStarted;
			levelManager.endListeners -= OnExitReached;
		}
		if(scoreDelegate != null){
			scoreDelegate.CleanUp(this);
		}
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
		foreach(PlayerActionManager player_ in PlayerActionManager.GetPlayers()){
			if(player_ != null && player_.damageable != null){
				player_.damageable.listeners -= OnPlayerDead;
			}
		}
	}

	protected virtual void OnLevelStarted(){
		if(scoreDelegate != null){
			scoreDelegate.OnLevelStarted(this);
		}
		// Removed before added so a repeated start keeps one subscription; players already present
		// are hooked directly.
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
		PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
		foreach(PlayerActionManager player_ in PlayerActionManager.GetPlayers()){
			OnPlayerJoined(player_);
		}
	}

	public virtual void SetupLevel(){
		MissionManager missionManager = MissionManager.instance;
		if(missionManager != null){
			// Difficulty is loaded before CreateLayout, so delegate and subclass changes happen
			// before the layout is built.
			LoadDifficultyLevel(missionManager.GetDifficultyLevelForCurrentMission());
		}
		if(levelBuilder != null){
			levelBuilder.CreateLayout();
		}
	}

	protected virtual void LoadDifficultyLevel(int level){
		if(rulesDelegate != null){
			rulesDelegate.OnLevelWillBeCreated(this, level);
		}
	}

	public virtual void OnLevelCreated(){
		if(rulesDelegate != null){
			rulesDelegate.OnLevelWasCreated(this);
		}
	}

	/// <summary>
	/// A second call with the type already stored returns early; a different type replaces it and
	/// is reported again.
	/// </summary>
	protected void OnLoss(LevelManager.CompletionType lossType_ = LevelManager.CompletionType.DEAD){
		if(resultType == lossType_){
			return;
		}
		resultType = lossType_;
		NotifyLoss();
	}

	protected void NotifyLoss(){
		// A loss after the players have exited is not reported, though OnLoss has already stored
		// its type.
		if(PlayersExited()){
			return;
		}
		if(levelManager != null){
			levelManager.OnGameEnded(resultType);
		}
		PerformActionForResult(resultType);
	}

	protected void NotifyVictory(){
		// Returns if the LevelManager already reports the level as ended.
		if(HasEnded()){
			return;
		}
		resultType = LevelManager.CompletionType.SUCCESS;
		if(levelManager != null){
			levelManager.OnGameEnded(resultType);
		}
		PerformActionForResult(resultType);
		PlayerActionManager[] players = PlayerActionManager.GetPlayers();
		for (int i = 0; i < players.Length; i++){
			players[i].OnVictory();
		}
	}

	protected void PerformActionForResult(LevelManager.CompletionType resultType){
		for (int i = 0; i < resultsToActions.Length; i++) {
			ResultToAction resultToAction = resultsToActions[i];
			if(resultToAction.resultType == resultType){
				if(resultToAction.action != null){
					resultToAction.action.Act();
				}
				// Stops at the first match even when its action is null, so later entries for the
				// same result never run.
				break;
			}
		}
	}

	/// <summary>
	/// Any result other than success skips rewards and closes the result phase at once.
	/// </summary>
	protected virtual void OnExitReached(LevelManager levelManager, LevelManager.CompletionType completionType = LevelManager.CompletionType.SUCCESS){
		if(completionType != LevelManager.CompletionType.SUCCESS){
			OnRewardsGranted();
			return;
		}
		didPerfectScore = IsPerfectScore();
		if(MissionManager.instanceAvailable){
			levelRewards.AddRange(MissionManager.instance.GetLevelRewards());
		}
		MissionReward reward = null;
		for (int i = 0; i < levelRewards.Count; i++) {
			reward = levelRewards[i];
			// PerfectScore rewards are dropped when the score was not perfect; i-- re-examines the
			// element that shifted into slot i. For [A, P, B] with P a PerfectScore reward, P is
			// removed and B is then checked at index 1.
			if(!didPerfectScore && reward.rewardReason == MissionReward.RewardReason.PerfectScore){
				levelRewards.RemoveAt(i);
				i--;
			}
		}
		if(missionCompleteUIPrefab != null){
			GameObject missionCompleteUIObject = UIStack.instance.PushUI(missionCompleteUIPrefab.gameObject);
			// One cursor per current player, all starting at 0; the menu pulls rewards through
			// this provider.
			currentRewardIndices = new int[PlayerActionManager.GetPlayers().Length];
			UIMissionCompleteMultiMenu complete = missionCompleteUIObject.GetComponent<UIMissionCompleteMultiMenu>();
			if(complete != null){
				complete.rewardsProvider = this;
			}
		}else{
			OnRewardsGranted();
		}
	}

	/// <summary>
	/// Uses the delegate's exit check once players have exited, otherwise its normal check once the
	/// level has ended; before either, or with no delegate, the result is false.
	/// </summary>
	public bool IsPerfectScore(){
		if(scoreDelegate != null){
			if(PlayersExited()){
				return scoreDelegate.IsPerfectScoreAtExit(this);
			}else if(HasEnded()){
				return scoreDelegate.IsPerfectScore(this);
			}
		}
		return false;
	}

	public int ScoreByPlayer(PlayerActionManager player){
		int result = 0;
		if(scoreDelegate != null && player != null){
			result = scoreDelegate.ScoreByPlayer(this, player);
		}
		return result;
	}

	public string LocalizedNameForScore(int score){
		if(scoreDelegate != null){
			return scoreDelegate.LocalizedNameForScore(score);
		}
		return string.Empty;
	}

	protected bool HasEnded(){
		if (levelManager == null) {
			return false;
		}
		return levelManager.isEnded;
	}

	protected bool PlayersExited(){
		if (levelManager == null) {
			return false;
		}
		return levelManager.playersExited;
	}

	protected void OnPlayerJoined(PlayerActionManager player){
		Damageable damageable = player.damageable;
		if(damageable != null){
			// Removing first keeps a single death listener when a player is hooked both by
			// OnLevelStarted and by playerJoinedListeners.
			damageable.listeners -= OnPlayerDead;
			damageable.listeners += OnPlayerDead;
		}
	}

	protected void OnPlayerDead(Damageable damageable_){
		// Any living player cancels the check; players without a Damageable do not block the loss.
		foreach(PlayerActionManager player in PlayerActionManager.GetPlayers()){
			Damageable damageable = player.damageable;
			if(damageable != null && ! damageable.isDead){
				return;
			}
		}
		OnLoss(LevelManager.CompletionType.DEAD);
	}

	protected void OnUIChanged(GameObject uiObject, bool pushed) {
		// The pushed flag is not checked; with no instructions object, any call starts the level.
		if (uiObject != instructionsUIObject && instructionsUIObject != null) {
			return;
		}
		// Unsubscribed before starting so the level is started only once.
		UIStack.instance.listeners -= OnUIChanged;
		if (levelManager != null)
			levelManager.StartLevel();
	}

	protected void OnCutSceneEnded(){
		introEndEvents.Invoke();
		ShowInstructions();
	}

	protected void ShowInstructions(){
		instructionsUIObject = UIStack.instance.PushUI(instructionsUIPrefab);
		if(instructionsUIObject != null){
			UIStack.instance.listeners -= OnUIChanged;
			UIStack.instance.listeners += OnUIChanged;
		}else{
			// With no instructions pushed, the level starts immediately.
			OnUIChanged(null, false);
		}
	}

	/// <summary>
	/// Player IDs are 1-based, so player 1 uses slot 0. Returns null before the cursors are sized,
	/// for an ID beyond them, or when nothing remains.
	/// </summary>
	public MissionReward NextReward(PlayerActionManager player){
		if(player == null){
			return null;
		}
		if(currentRewardIndices.Length <= player.playerID - 1){
			return null;
		}
		int rewardIndex = currentRewardIndices[player.playerID - 1];
		if(rewardIndex >= levelRewards.Count){
			return null;
		}
		MissionReward result = null;
		// Stores the position after each reward looked at and stops at the first one this player
		// may receive; with three rewards and a cursor of 0, successive calls return rewards 0, 1
		// and 2, then null.
		for (; rewardIndex < levelRewards.Count; rewardIndex++) {
			result = levelRewards[rewardIndex];
			currentRewardIndices[player.playerID - 1] = rewardIndex + 1;
			if(didPerfectScore || result.rewardReason != MissionReward.RewardReason.PerfectScore){
				break;
			}
		}
		// Reached when every remaining reward was skipped as PerfectScore.
		if(rewardIndex >= levelRewards.Count){
			return null;
		}
		return result;
	}

	public int RewardsLeft(PlayerActionManager player){
		if(player == null){
			return 0;
		}
		if(currentRewardIndices.Length <= player.playerID - 1){
			return 0;
		}
		int rewardIndex = currentRewardIndices[player.playerID - 1];
		if(rewardIndex >= levelRewards.Count){
			return 0;
		}
		// For five rewards and a cursor of 2 this returns 3.
		return levelRewards.Count - rewardIndex;
	}

	public void OnRewardsGranted(){
		levelManager.OnLevelResultDone();
	}
}

/// <summary>
/// Wins once every main-path room that was still uncleared at level start has been cleared.
/// </summary>
public class LevelRulesClearNeighbourhood : LevelRules {
	protected List<Room> rooms = new List<Room>();
	protected override void OnDestroy () {
		for (int i = 0; i < rooms.Count; i++) {
			Room room = rooms[i];
			if(room == null){
				continue;
			}
			room.clearedListeners -= OnRoomCleared;
		}
		base.OnDestroy();
	}
	protected override void OnLevelStarted(){
		if(levelBuilder != null){
			// Only a RoomRandomBuilder supplies rooms; with any other builder nothing is
			// subscribed and no room clear can trigger victory.
			RoomRandomBuilder roomsBuilder = levelBuilder as RoomRandomBuilder;
			if(roomsBuilder != null){
				rooms.AddRange(roomsBuilder.mainPathRooms);
			}
		}
		for (int i = 0; i < rooms.Count; i++) {
			Room room = rooms[i];
			if(room == null){
				continue;
			}
			// Rooms already cleared are dropped, with i-- keeping the loop on the element that
			// shifted into place; null entries are skipped and stay in the list.
			if(room.clearedFromEnemies){
				rooms.Remove(room);
				i--;
			}else{
				room.clearedListeners += OnRoomCleared;
			}
		}
		base.OnLevelStarted();
	}
	protected void OnRoomCleared(Room room){
		if(room == null){
			return;
		}
		room.clearedListeners -= OnRoomCleared;
		if(rooms.Contains(room)){
			rooms.Remove(room);
		}
		if(rooms.Count == 0){
			NotifyVictory();
		}
	}
}

/// <summary>
/// Defends tagged targets against waves: any callback from a target's Damageable loses the mission,
/// and victory comes after the last wave once at most one troop is counted alive.
/// </summary>
public class LevelRulesDefend : LevelRules{
	[System.Serializable]
	public struct WavesLevelProgression {
		public float additionalStartingEnemies;
		public float additionalEnemiesPerWave;
		public float wavesBetweenMaxTroopLevel;
		public float wavesBetweenMinTroopLevel;
		public float additionalWaves;
	}
	public WavesLevelProgression difficultyLevelProgression;
	public string targetsTag = "LevelTarget";
	public List<Damageable> damageableTargets { get; protected set; }

	public override void Initialize () {
		// Drops a troop-defeat subscription from an earlier run; OnWaveSent adds it again only
		// after the final wave.
		Troop.defeatedListeners -= OnTroopDead;
		// Created here, so Initialize must run before OnLevelStarted or OnDestroy iterate it.
		damageableTargets = new List<Damageable>(1);
		base.Initialize();
	}

	protected override void OnDestroy () {
		if(damageableTargets != null){
			foreach (Damageable damageable in damageableTargets) {
				if(damageable != null){
					damageable.listeners -= OnTargetDestroyed;
				}
			}
		}
		WavesManager wavesManager = WavesManager.instance;
		if(wavesManager != null){
			wavesManager.wavesListeners -= OnWaveSent;
		}
		Troop.defeatedListeners -= OnTroopDead;
		base.OnDestroy();
	}

	protected override void OnLevelStarted () {
		// Old targets are unhooked and the list rebuilt from the tag search, so a repeated start
		// does not subscribe twice.
		foreach (Damageable damageable in damageableTargets) {
			if(damageable != null){
				damageable.listeners -= OnTargetDestroyed;
			}
		}
		damageableTargets.Clear();
		GameObject[] objects = GameObject.FindGameObjectsWithTag(targetsTag);
		foreach (GameObject gameObject in objects) {
			Damageable damageable = gameObject.GetComponent<Damageable>();
			if(damageable != null){
				damageable.listeners += OnTargetDestroyed;
				damageableTargets.Add(damageable);
			}
		}
		WavesManager wavesManager = WavesManager.instance;
		if(wavesManager != null){
			wavesManager.wavesListeners += OnWaveSent;
		}
		base.OnLevelStarted();
	}

	protected override void LoadDifficultyLevel(int level){
		base.LoadDifficultyLevel(level);
		IncrementalWavesManager wavesManager = WavesManager.instance as IncrementalWavesManager;
		if(wavesManager==null){
			return;
		}
		// Each count grows by the floored product of its factor and the level; at level 2 a factor
		// of 1.5 adds 3 enemies.
		wavesManager.enemiesPerWave += Mathf.FloorToInt(difficultyLevelProgression.additionalStartingEnemies * level);
		wavesManager.addedEnemiesPerWave += Mathf.FloorToInt(difficultyLevelProgression.additionalEnemiesPerWave * level);
		float wavesToRaise = wavesManager.wavesToRaiseMaxTroopLevel;
		wavesToRaise -= Mathf.FloorToInt(difficultyLevelProgression.wavesBetweenMaxTroopLevel * level);
		// Clamped to at least 1; a count of 4, factor 1.5 and level 3 give 4 - floor(4.5) = 0,
		// stored as 1.
		wavesManager.wavesToRaiseMaxTroopLevel = Mathf.Max(1, wavesToRaise);
		wavesToRaise = wavesManager.wavesToRaiseMinTroopLevel;
		wavesToRaise -= Mathf.FloorToInt(difficultyLevelProgression.wavesBetweenMinTroopLevel * level);
		wavesManager.wavesToRaiseMinTroopLevel = Mathf.Max(1, wavesToRaise);
		wavesManager.numberOfWaves += Mathf.FloorToInt(difficultyLevelProgression.additionalWaves * level);
	}

	/// <summary>
	/// Any callback is treated as losing the mission, without checking the target's health.
	/// </summary>
	protected void OnTargetDestroyed(Damageable damageable){
		OnLoss(LevelManager.CompletionType.MISSION_MISSED);
	}

	protected void OnTroopDead(Troop troop){
		TroopManager troopManager = TroopManager.instance;
		if(troopManager == null || troopManager.troopsAlive <= 1){
			NotifyVictory();
		}
	}

	protected void OnWaveSent(WavesManager wavesManager){
		// Acts only after the final wave: wins at once if at most one troop is alive, otherwise
		// rechecks on each troop defeat.
		if(wavesManager.hasEnded){
			TroopManager troopManager = TroopManager.instance;
			if(troopManager == null || troopManager.troopsAlive <= 1){
				NotifyVictory();
			}else{
				Troop.defeatedListeners -= OnTroopDead;
				Troop.defeatedListeners += OnTroopDead;
			}
		}
	}
}

/// <summary>
/// Optional hooks around level creation: OnLevelWillBeCreated receives the difficulty before the
/// layout is built and OnLevelWasCreated runs after; both do nothing unless overridden.
/// </summary>
public class LevelRulesDelegate : MonoBehaviour {
	public virtual void OnLevelWillBeCreated(LevelRules rules, int difficultyLevel){}
	public virtual void OnLevelWasCreated(LevelRules rules){}
}
