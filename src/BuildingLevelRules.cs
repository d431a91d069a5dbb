/*
 * Runs the rules of a demolition level: on level start it collects bomb devices and reward vaults
 * from the decorator's parent objects and subscribes to each device's armed and explosion events,
 * unsubscribing again on destroy. Loading a difficulty level scales the decorator's device count,
 * reward count and per-bomb time by the level number. Every arming recounts armed devices and
 * picks the soonest to explode; arming all of them wins, and any explosion loses.
 */
using System;
using UnityEngine;

public class BuildingLevelRules : LevelRules
{
	[Serializable]
	public struct BuildingLevelProgression
	{
		public float additionalBombs;

		public float additionalRewards;

		public float timePerBombDifference;
	}

	public delegate void BuildingRulesEvent(bool armed, int detonatorsArmed, int totalDetonators);

	[Header("Demolition-specific rules")]
	[Tooltip("Modified depending on the current level, to add more bombs or modify the time per bomb")]
	public BuildingGameplayDecorator gameplayDecorator;

	protected int mDetonatorsArmed;

	protected BombDevice mNextDetonatorToExplode;

	public BuildingLevelRules.BuildingLevelProgression difficultyLevelProgression;

	protected BombDevice[] devices = new BombDevice[0];

	public BuildingLevelRules.BuildingRulesEvent listeners;

	public Damageable[] vaults
	{
		get;
		protected set;
	}

	/// <summary>
	/// Also true when no devices were found, since 0 equals 0.
	/// </summary>
	public bool bombsArmed => devicesArmed == devices.Length;

	public int detonatorsLeft => devices.Length - devicesArmed;

	public int totalDetonators => devices.Length;

	public int totalVaults => vaults.Length;

	public int devicesArmed
	{
		get
		{
			return mDetonatorsArmed;
		}
		protected set
		{
			mDetonatorsArmed = value;
			// Listeners hear the new count before victory is checked, and victory is raised on
			// every assignment made while all devices are armed.
			if (listeners != null)
			{
				listeners(bombsArmed, devicesArmed, totalDetonators);
			}
			if (bombsArmed)
			{
				NotifyVictory();
			}
		}
	}

	public BombDevice nextDeviceToExplode
	{
		get
		{
			return mNextDetonatorToExplode;
		}
		protected set
		{
			// Ticking changes only when the device actually changes, so the old device is stopped
			// before the new one starts.
			if (!(mNextDetonatorToExplode == value))
			{
				if (mNextDetonatorToExplode != null)
				{
					mNextDetonatorToExplode.UpdateTicking(ticking: false);
				}
				mNextDetonatorToExplode = value;
				if (mNextDetonatorToExplode != null)
				{
					mNextDetonatorToExplode.UpdateTicking(ticking: true);
				}
			}
		}
	}

	public BuildingLevelRules()
	{
	}

	protected override void OnDestroy()
	{
		for (int i = 0; i < devices.Length; i++)
		{
			BombDevice bombDevice = devices[i];
			if (!(bombDevice == null))
			{
				// Removing a newly built delegate works because delegates compare by method and
				// target.
				bombDevice.armedListeners = (BombDevice.BombEvent)Delegate.Remove(bombDevice.armedListeners, new BombDevice.BombEvent(OnDeviceArmed));
				bombDevice.explosionListeners = (BombDevice.BombEvent)Delegate.Remove(bombDevice.explosionListeners, new BombDevice.BombEvent(OnDeviceExploded));
			}
		}
		base.OnDestroy();
	}

	protected override void OnLevelStarted()
	{
		if (gameplayDecorator != null)
		{
			if (gameplayDecorator.devicesParent != null)
			{
				devices = gameplayDecorator.devicesParent.GetComponentsInChildren<BombDevice>();
			}
			if (gameplayDecorator.rewardsParent != null)
			{
				vaults = gameplayDecorator.rewardsParent.GetComponentsInChildren<Damageable>();
			}
		}
		for (int i = 0; i < devices.Length; i++)
		{
			BombDevice bombDevice = devices[i];
			if (!(bombDevice == null))
			{
				bombDevice.armedListeners = (BombDevice.BombEvent)Delegate.Combine(bombDevice.armedListeners, new BombDevice.BombEvent(OnDeviceArmed));
				bombDevice.explosionListeners = (BombDevice.BombEvent)Delegate.Combine(bombDevice.explosionListeners, new BombDevice.BombEvent(OnDeviceExploded));
			}
		}
		base.OnLevelStarted();
	}

	protected override void LoadDifficultyLevel(int level)
	{
		base.LoadDifficultyLevel(level);
		if (gameplayDecorator != null)
		{
			// Example: additionalBombs 0.5 at level 3 adds FloorToInt(1.5) = 1 device; values are
			// added to the current ones, so each call builds on earlier results.
			gameplayDecorator.numberOfDevices += Mathf.FloorToInt(difficultyLevelProgression.additionalBombs * (float)level);
			gameplayDecorator.detonationTimePerBomb += difficultyLevelProgression.timePerBombDifference * (float)level;
			gameplayDecorator.numberOfRewards += Mathf.FloorToInt(difficultyLevelProgression.additionalRewards * (float)level);
		}
	}

	protected void OnDeviceArmed(BombDevice device_)
	{
		// Clearing first stops the old device ticking; if it is still the soonest, the loop sets
		// it again and it restarts.
		nextDeviceToExplode = null;
		float shortestTimeLeft = float.MaxValue;
		int armedCount = 0;
		for (int i = 0; i < devices.Length; i++)
		{
			BombDevice bombDevice = devices[i];
			if (bombDevice.armed)
			{
				armedCount++;
				if (bombDevice.timeLeft < shortestTimeLeft)
				{
					nextDeviceToExplode = bombDevice;
					shortestTimeLeft = bombDevice.timeLeft;
				}
			}
		}
		// Goes through the setter so listeners and the victory check run on each arming.
		devicesArmed = armedCount;
	}

	protected void OnDeviceExploded(BombDevice device)
	{
		OnLoss(LevelManager.CompletionType.MISSION_LOST);
	}
}
