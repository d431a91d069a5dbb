/*
 * Drives every saw trap in the loaded level from the current difficulty. OnLevelLoaded collects
 * the SlaughterSawTrap objects, their RailingsFollowers and their starting values into arrays of
 * matching length. Each Update then interpolates the four configured ranges by
 * LevelDifficultyController.difficultyLevel. It writes the same speed, acceleration, travel
 * distance and stop time to every trap.
 */
using UnityEngine;
using GARNOVO;

public class SlaughterSawDifficultyProgression : MonoBehaviour
{
	public struct SawAttributes
	{
		public float speed;
		public float acceleration;
		public float distance;
		public float secondsStopped;
	}

	[TooltipAttribute("Min/Max speed for moving the saw")]
	[SerializeField]
	protected NumericPair speedRange;
	[TooltipAttribute("Min/Max acceleration for moving the saw")]
	[SerializeField]
	protected NumericPair accelerationRange;
	[TooltipAttribute("Min/Max distance the saw can travel")]
	[SerializeField]
	protected NumericPair distanceRange;
	[TooltipAttribute("Min/Max time stopped ")]
	[SerializeField]
	protected NumericPair secondsStoppedRange;

	protected SlaughterSawTrap[] sawTraps = new SlaughterSawTrap[0];
	protected RailingsFollower[] saws = new RailingsFollower[0];

	/// <summary>
	/// Per-trap values as they were at level load, indexed like sawTraps.
	/// </summary>
	protected SawAttributes[] trapsAttributes = new SawAttributes[0];

	private void Awake()
	{
		LevelLoadNotifier.levelLoadedListeners += OnLevelLoaded;
	}

	private void OnDestroy()
	{
		LevelLoadNotifier.levelLoadedListeners -= OnLevelLoaded;
	}

	private void OnLevelLoaded()
	{
		sawTraps = FindObjectsOfType<SlaughterSawTrap>();
		// All three arrays are rebuilt at each level load with the trap count, so index i refers
		// to the same trap in each.
		saws = new RailingsFollower[sawTraps.Length];
		trapsAttributes = new SawAttributes[sawTraps.Length];
		for (int i = 0; i < sawTraps.Length; ++i)
		{
			var trap = sawTraps[i];
			if (trap == null) continue;

			var attributes = new SawAttributes();
			attributes.secondsStopped = trap.secondsStopped;
			attributes.distance = trap.maxDistance;

			var follower = trap.railingsFollower;
			if (follower != null)
			{
				saws[i] = follower;
				
				attributes.speed = follower.speed;
				attributes.acceleration = follower.acceleration;
			}

			trapsAttributes[i] = attributes;
		}
	}

	private void Update()
	{
		// Values are recomputed every frame, so a change in difficulty takes effect immediately.
		var difficultyNormalized = LevelDifficultyController.difficultyLevel;

		float speed = speedRange.Lerp(difficultyNormalized);
		float acceleration = accelerationRange.Lerp(difficultyNormalized);
		float distance = distanceRange.Lerp(difficultyNormalized);
		float stopped = secondsStoppedRange.Lerp(difficultyNormalized);

		for (int i = 0; i < sawTraps.Length; ++i)
		{
			var attributes = trapsAttributes[i];
			var follower = saws[i];
			var trap = sawTraps[i];

			// saws[i] stays null for traps without a follower, so those traps only receive
			// distance and stop time.
			if (follower != null)
			{
				follower.speed = speed;
				follower.acceleration = acceleration;
			}

			if (trap != null)
			{
				trap.maxDistance = distance;
				trap.secondsStopped = stopped;
			}
		}
	}
}
