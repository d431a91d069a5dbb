/*
 * Starts a bullet-time interval whenever a player releases a fully charged weapon attack. It
 * listens for player spawns and also registers players that already have an army. Each registered
 * player gets one PlayerWeaponSubscriber that passes attack callbacks back to this object; the
 * other interface callbacks are empty. The object persists across scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChargeShotBulletTime : MonoBehaviour, WeaponSubscriberInterface
{
	private void Start()
	{
		PlayerActionManager.playerSpawnedListeners += OnPlayerJoined;
		foreach (PlayerActionManager playerActionManager in PlayerActionManager.GetPlayers())
		{
			if (playerActionManager.army != null)
			{
				OnPlayerJoined(playerActionManager);
			}
		}
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		PlayerActionManager.playerSpawnedListeners -= OnPlayerJoined;
	}

	private void OnPlayerJoined(PlayerActionManager player)
	{
		PlayerWeaponSubscriber playerWeaponSubscriber = new PlayerWeaponSubscriber(player);
		subscribers.Add(playerWeaponSubscriber);
		playerWeaponSubscriber.ResetConnections(PlayerWeaponSubscriber.SubscriptionMode.Attack, false, true, true, false, false);
		playerWeaponSubscriber.subscriberDelegate = this;
	}

	public void OnWeaponAttacked(Weapon weapon, float chargedRatio)
	{
		// Only a full charge counts; a ratio of 0.9, for example, does nothing.
		if (chargedRatio >= 1f)
		{
			bulletTime.StartBulletTime();
		}
	}

	public void OnWeaponDamaged(Weapon weapon, Damageable damageable, int amount)
	{
	}

	public void OnWeaponWillDamage(Weapon weapon, Damageable damageable, ref Damage[] damages)
	{
	}

	public void OnWeaponUnloaded(Weapon weapon)
	{
	}

	public void OnWeaponCannotAttack(Weapon weapon)
	{
	}

	public void OnWeaponChanged(Weapon weapon)
	{
	}

	[SerializeField]
	protected BulletTimeInterval bulletTime;

	/// <summary>
	/// Holds one subscriber for each player that joins; nothing in this class removes entries.
	/// </summary>
	protected List<PlayerWeaponSubscriber> subscribers = new List<PlayerWeaponSubscriber>(2);
}
