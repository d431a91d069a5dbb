/*
 * Once the target boss dies, runs an escape countdown sized by the main-path room count and
 * reports MISSION_LOST when it runs out. OnBossKilled starts the timer and its floating UI, and
 * Update counts it down in game time.
 */
using UnityEngine;

public class LevelRulesKillAndEscape : LevelRulesKillTarget {
	public delegate void CountDownEvent(float timeLeft);
	[Tooltip("Shows a timer with the count down when the players have to escape")]
	[SerializeField]
	protected GameObject countDownUIPrefab;
	protected CountDownUI countDownUI;
	[Tooltip("Seconds needed to escape, per each room")]
	public float secondsPerRoom = 11f;

	[Header("Difficulty progression")]
	[Tooltip("Seconds addded to escape per room/difficulty level")]
	[SerializeField]
	protected float additionalSecondsPerRoom = -0.5f;

	public CountDownEvent countDownStartedListeners;
	public float secondsLeft { get; protected set; }
	void Update () {
		if(!bossKilled){
			return;
		}
		if(secondsLeft < 0){
			return;
		}
		secondsLeft -= InGameTime.deltaTime;
		if(secondsLeft < 0){
			// Pinned at -1 so the early return stops the countdown and the loss is reported only
			// once.
			secondsLeft = -1;
			OnLoss(LevelManager.CompletionType.MISSION_LOST);
		}else if(countDownUI != null){
			countDownUI.timeLeft = secondsLeft;
		}
	}

	protected override void LoadDifficultyLevel(int level){
		base.LoadDifficultyLevel(level);
		// With the defaults, level 4 gives 11 + (-0.5 × 4) = 9 seconds per room.
		secondsPerRoom += additionalSecondsPerRoom * level;
	}

	protected override void OnBossKilled () {
		if(bossKilled){
			return;
		}
		base.OnBossKilled();

		// For example, 6 rooms at 11 seconds give a 66-second countdown.
		secondsLeft = levelBuilder.RoomsInMainPath() * secondsPerRoom;
		if(countDownStartedListeners != null){
			countDownStartedListeners(secondsLeft);
		}

		if(countDownUI == null && countDownUIPrefab != null){
			GameObject countDownUIObject = UIStack.instance.PushFloatingUI(countDownUIPrefab, true);
			countDownUI = countDownUIObject.GetComponent<CountDownUI>();
			if(countDownUI != null){
				countDownUI.timeLeft = secondsLeft;
			}
		}
	}
}
