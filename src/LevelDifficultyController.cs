/*
 * Computes a shared difficulty level between 0 and 1 that rises over time through stages. It waits
 * for the LevelManager to start, then adjusts the stage time and offset for the mission's
 * difficulty level. Each Update advances the timers, recomputes the difficulty, and moves to the
 * next stage when the stage time runs out. A stage change notifies the static stageListeners and
 * the UnityEvent, multiplies the factor, and shortens the next stage down to a minimum. The
 * instance, current stage and difficulty level are static.
 */
using UnityEngine;
using UnityEngine.Events;

public class LevelDifficultyController : MonoBehaviour
{
	public delegate void StageEvent(LevelDifficultyController difficultyController, int newStage);
	public static StageEvent stageListeners;

	[Tooltip("Invoked when a new stage is entered")]
	[SerializeField]
	protected UnityEvent newStageEvent;

	#region Difficulty curve

	[Tooltip("Modify the overall difficulty without modifying the \"shape\" of the difficulty progression curve")]
	[Header("Difficulty curve")]
	[SerializeField]
	protected float baseDifficultyFactor = 1.0f;

	[Tooltip("Multiplies the current difficulty factor by the value at each time during each stage")]
	[SerializeField]
	protected AnimationCurve difficultyOverStageCurve;

	[Tooltip("At each new stage, this value is added to the base difficulty value")]
	[SerializeField]
	protected float difficultyIncrementPerStage = 0.1f;

	[Tooltip("At each new stage, this value multiplies the current difficulty factor")]
	[SerializeField]
	protected float difficultyFactorPerStage = 1.05f;

	[Tooltip("Raises/lowers the value of the difficulty as a whole, not proportionally")]
	[SerializeField]
	protected float baseDifficultyOffset = 0;


	[Header("Timing")]
	[Tooltip("Time that each stage lasts")]
	[SerializeField]
	protected float stageTime = 50;

	[Tooltip("Seconds added to each stage as time passes")]
	[SerializeField]
	protected float stageTimeIncrement = -5;

	[SerializeField]
	protected float minimumStageTime = 30;

	/// <summary>
	/// This is the reciprocal of stageTime, so the curve is sampled from 0 to 1 across each stage.
	/// </summary>
	protected float invStageTime = 1.0f;

	#endregion

	[Header("Difficulty progression over missions")]
	[Tooltip("Seconds added to the base duration with each difficulty level")]
	[SerializeField]
	protected float additionalStageDurationPerLevel = -5;

	[Tooltip("Difficulty value added per each difficulty level of the mission")]
	[SerializeField]
	protected float additionalDifficultyPerLevel = 0.1f;

	public float difficultyFactor
	{
		get
		{
			return baseDifficultyFactor;
		}
		set
		{
			baseDifficultyFactor = value;
		}
	}

	public float totalTime { get; protected set; }
	public float timeInCurrentStage { get; protected set; }
	public static LevelDifficultyController instance { get; protected set; }
	public static int currentStage { get; protected set; }

	protected static float mDifficultyLevel = 0f;

	public static float difficultyLevel
	{
		get
		{
			return mDifficultyLevel;
		}
		protected set
		{
			mDifficultyLevel = Mathf.Clamp01(value);
		}
	}

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		if (LevelManager.instanceAvailable == false)
			return;

		LevelManager lvlManager = LevelManager.instance;
		if (lvlManager.started)
			OnLevelStarted();
		else
		{
			// The component is disabled so that Update does not advance time before the level
			// starts.
			enabled = false;
			lvlManager.startListeners += OnLevelStarted;
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
			instance = null;

		if (LevelManager.instanceAvailable)
			LevelManager.instance.startListeners -= OnLevelStarted;
	}

	private void OnLevelStarted()
	{
		enabled = true;

		currentStage = 0;
		timeInCurrentStage = 0f;
		totalTime = 0;

		int currentDifficultyLevel = 0;
		MissionManager mgr = MissionManager.instance;

		if (mgr != null)
		{
			currentDifficultyLevel = mgr.GetDifficultyLevelForCurrentMission();
		}

		// This adds to the serialized value. For example, 50 seconds at mission level 2 with -5
		// per level becomes 40.
		stageTime += (additionalStageDurationPerLevel * currentDifficultyLevel);
		invStageTime = 1.0f / stageTime;
		// The offset is replaced, not accumulated, each time the level starts.
		baseDifficultyOffset = additionalDifficultyPerLevel * currentDifficultyLevel;

		UpdateDifficultyLevel();
	}

	private void Update()
	{
		float deltaTime = InGameTime.deltaTime;

		totalTime += deltaTime;
		timeInCurrentStage += deltaTime;

		UpdateDifficultyLevel();

		// At most one stage advances per frame, and the time left over past stageTime is dropped.
		if (timeInCurrentStage >= stageTime)
			AdvanceToNextStage();
	}

	private void UpdateDifficultyLevel()
	{
		// For example, with factor 1, stage 2, an increment of 0.1, a curve value of 0.3 and an
		// offset of 0.1, the result is 1 * (0.2 + 0.3) + 0.1 = 0.6. The setter clamps it to 0..1.
		difficultyLevel = difficultyFactor * (currentStage * difficultyIncrementPerStage + difficultyOverStageCurve.Evaluate(timeInCurrentStage * invStageTime)) + baseDifficultyOffset;
	}

	public void AdvanceToNextStage()
	{
		currentStage++;

		if (stageListeners != null) stageListeners(this, currentStage);
		newStageEvent.Invoke();

		// The factor compounds: after n stages it is the base factor times 1.05^n with the
		// defaults.
		difficultyFactor *= difficultyFactorPerStage;
		timeInCurrentStage = 0;

		// With the defaults the stage time goes 50, 45, 40, 35, 30 and then stays at 30.
		stageTime = Mathf.Max(minimumStageTime, stageTime + stageTimeIncrement);
		invStageTime = 1.0f / stageTime;
	}
}
