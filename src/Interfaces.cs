/*
 * Declares the contracts through which gameplay and UI components call each other without knowing
 * concrete classes: damage reaction, pooling, item carrying, player use, weapon and projectile
 * events, scene loading, UI navigation and mission, perk and prompt results. Many callbacks take
 * the sending object as their first argument, so one implementer can serve several senders and
 * tell them apart. Parameters marked ref or out let implementers hand values back to the caller: a
 * replaced pool or damage array, a changed charge time, or a validity flag beside the main result.
 */
using Rewired;
using Rewired.Data.Mapping;
using Rewired.UI.ControlMapper;
using Narrative;
using GARNOVO;
using UnityEngine;
using UnityEngine.EventSystems;

public interface ChasingProjectileInterface
{
	void SetTarget(Transform target);
}

public interface IAnimationProxyDelegate
{
	void CustomAnimationEvent();
	void OnAnimationEnded();
}

public interface IDamageReactor
{
	void AttachReactorToDamageable(Damageable damageable_);
	void DetachReactor();
	int ReactToDamage(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor);
	/// <summary>
	/// Same arguments as ReactToDamage plus the Projectile involved, so reactors can treat
	/// projectile hits apart from other damage.
	/// </summary>
	int ReactToDamageFromProjectile(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor, Projectile projectile);
}

public interface IDelegatedCreator
{
	GameObject Spawn();
	void SetDelegated(bool delegated);
	void ResetDelegated();
	bool CreationEnded();
}

/// <summary>
/// The Component constraint limits pooling to Unity components, which can be attached to
/// GameObjects.
/// </summary>
public interface IEntityPool<T> where T : Component
{
	/// <summary>
	/// Get an instance from the pool, create one not available
	/// </summary>
	T Create();
	/// <summary>
	/// Destroy a specific object
	/// </summary>
	void Destroy(T instance);
	/// <summary>
	/// Destroy all objects from the pool. (Make sure they are not used)
	/// </summary>
	void Clear();
}

public interface IGameCondition
{
	bool Check();
}

public interface IItemCarrier
{
	/// <summary>
	/// Works with IPortableItem, whose CanBePickedByCarrier, PickedByCarrier and ReleasedByCarrier
	/// receive the carrier back.
	/// </summary>
	bool PickUpItem(IPortableItem item);
	IPortableItem GetCurentItemCarried();
	void ReleaseCurrentItem();
}

public interface IPlayerInteractable
{
	bool UseByPlayer(PlayerActionManager player);
}

public interface IPlayerPrefs
{
	/// <summary>
	/// Save the Data if it is pending to do by the AutoSave, normally called when 
	/// quiting the game
	/// </summary>
	void OnApplicationExit();
	/// <summary>
	/// Save the Data
	/// </summary>
	void SaveData();
	/// <summary>
	/// Erase all the data VERY DANGEROUS
	/// </summary>
	void Reset();
	void SetGenericValue<T>(string keyID, T value);
	/// <summary>
	/// Omitting defaultValue passes default(T): null for reference types, zero or false for value
	/// types.
	/// </summary>
	T GetGenericValue<T>(string keyID, T defaultValue = default(T));
}

public interface IPortableItem
{
	PortableItemType GetPortableItemType();
	bool CanBePickedByCarrier(IItemCarrier carrier);
	void PickedByCarrier(IItemCarrier carrier);
	void ReleasedByCarrier(IItemCarrier carrier);
	Transform GetTransform();
	Vector3 GetHoldingPoint();
}

public interface IRoomModifier
{
	void SetRoom(Room room_);
}

public interface ISceneLoaderDelegate
{
	/// <summary>
	/// Gets both the previous and new State, so implementers can react to specific transitions
	/// rather than only the current state.
	/// </summary>
	void OnLoaderStateChanged(UISceneLoader loader, UISceneLoader.State previousState, UISceneLoader.State newState);
}

public interface ITroopSpawnerSubscriber
{
	void AssignTroopSpawner(TroopSpawner troopSpawner_);
}

public interface KeyItemInterface
{
	void OnKeyPicked(KeyItem key, PlayerActionManager player);
}

public interface LedgeClimberDelegate
{
	bool CanJump();
	/// <summary>
	/// validDecision is an out parameter, so every implementation must assign it before returning,
	/// beside the bool result.
	/// </summary>
	bool ShouldJump(Vector3 ledgePosition, out bool validDecision);
}

public interface MappingResultInterface
{
	void OnMappingDone(UIMappingButton button);
	void OnMappingSwap(UIMappingButton button, int otherActionId);
}

public interface MissionRewardSummaryInterface
{
	void ConfirmReward();
	void OnRewardEnded();
}

public interface PerkSelectionUIInterface
{
	void OnSelectionDone(PerkSelectionUI ui, GenericPerk perk);
}

public interface ProjectileDelegate
{
	void OnProjectileDamage(Projectile projectile, int amount, Damageable damageable);
	void OnProjectileWillDamage(Projectile projectile, Damageable damageable);
	Transform WeaponTransform();
}

public interface PromptUIInterface
{
	void OnUserInteraction(PromptUI prompt, bool accepted);
	void OnPromptClosed(PromptUI prompt);
}

public interface RailingsFollowerCreatorDelegate
{
	/// <summary>
	/// Because pool is passed by ref, assigning a different pool here changes the caller's
	/// variable.
	/// </summary>
	void WillSpawn(RailingsFollowerCreator creator, ref EntityPool<RecyclableObject> pool);
}

public interface UIMissionCompletePlayerSummaryInterface
{
	int RewardsLeftToBeAssigned(PlayerActionManager player);
	void OnRewardAssignedToPlayerSummary(UIMissionCompletePlayerSummary playerSummary);
	void OnRewardingEnded(UIMissionCompletePlayerSummary playerSummary);
}

public interface UIMissionDescriptionDelegate
{
	void OnMissionAccepted(UIMissionDescription missionUI, Mission mission);
	bool CanAcceptMission(Mission mission);
	void OnMissionRejected(UIMissionDescription missionUI);
}

public interface UINavigationInteractionInterface
{
	bool ShouldSubmitSelection(UIControllerNavigable controller, UIInteractableComponent current);
	bool ShouldCancelSelection(UIControllerNavigable controller, UIInteractableComponent current);
}

public interface UINavigationSelectorInterface
{
	/// <summary>
	/// Implementations must assign validSelection on every return path; the method gets both a
	/// selection direction and the raw input direction.
	/// </summary>
	UIInteractableComponent SelectNext(
		UIInteractableComponent current, 
		Vector2 selectionDirection, 
		Vector2 rawDirection, 
		out bool validSelection);

	/// <summary>
	/// Unlike SelectNext, receives only the raw direction.
	/// </summary>
	UIInteractableComponent SelectContinuous(
		UIInteractableComponent current, 
		Vector2 rawDirection,
		out bool validSelection);

	bool KeepTrackOfSelection();

	UIInteractableComponent OnSelectorEnabled(
		UIInteractableComponent selected, 
		Vector2 selectionDirection);

	void FetchComponents();
	void OnItemSelected(UIControllerNavigable controller, UIInteractableComponent selected);
}

public interface UIPerkGrantedSelectionSummaryDelegate
{
	void OnSelectionDone(PlayerActionManager player, GenericPerk perk);
}

public interface UISliderCountInterface
{
	NumericPair SliderValueRange(UISlider slider);
}

public interface WeaponChargeDelegate
{
	void OnWeaponChargeChanged(Weapon weapon, float ratio);
}

public interface WeaponDelegate
{
	void OnWeaponReady(Weapon weapon);
	void OnWeaponAttacked(Weapon weapon);
	void OnWeaponTargetDead(Weapon weapon);
	/// <summary>
	/// The target count is passed apart from the array, so the array can hold more slots than
	/// numberOfTargets.
	/// </summary>
	void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets);
	void OnWeaponAnimationEnded(Weapon weapon);
}

public interface WeaponSubscriberInterface
{
	void OnWeaponAttacked(Weapon weapon, float chargedRatio);
	void OnWeaponDamaged(Weapon weapon, Damageable damageable, int amount);
	/// <summary>
	/// damages is passed by ref, so assigning a new array changes the caller's variable, not only
	/// its elements.
	/// </summary>
	void OnWeaponWillDamage(Weapon weapon, Damageable damageable, ref Damage[] damages);
	void OnWeaponUnloaded(Weapon weapon);
	void OnWeaponCannotAttack(Weapon weapon);
	void OnWeaponChanged(Weapon weapon);
}

public interface WeaponTriggererDelegate
{
	void OnWeaponStartedCharging(WeaponAttackTriggerer triggerer, Weapon weapon);
	/// <summary>
	/// Returns a bool and may rewrite chargeTime through ref, which the caller sees after the call.
	/// </summary>
	bool OnWeaponWillAttack(WeaponAttackTriggerer triggerer, Weapon weapon, Damageable target, ref float chargeTime);
}
