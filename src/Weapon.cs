/*
 * Base weapon component that turns attack requests into damage, sound and animation, with a clip
 * loader deciding when an attack is available. Attack checks ready, stores the charge time and
 * target, then PerformAttack either resolves the hit at once or, when tiedToAnimation is set,
 * waits until the animation calls EnableAttackWithAnimation and later AnimationEnded. Each hit
 * runs through DealDamage: TransferDamages builds the damages scaled by the charge,
 * willDamageListeners may change them, the target receives them and damageListeners hear the
 * amount taken. waitingState, waitingEndAnimation and mAttackingContinuously are shared by Attack,
 * the loader callback OnAttackLoaded, StopAttack and the animation callbacks, and together they
 * decide when continuous fire starts its next attack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Weapon : MonoBehaviour {

	public enum WeaponType {
		Default,
		MachineGun,
		TaserGun,
		Flamethrower,
		Shotgun,
		HMG,
		Rifle,
		Chainsaw,
		Grenade,
		Gun,
		FlareGun,
		SpinWeapon,
		Tank_MachineGun,
		Tank_Cannon,
		Tank_Landmine,
		PickUp_MachineGun,
		PickUp_Bazooka,
        PickUp_Landmine,
		CC_Knife,
        HadoukenWeapon,
        IrascibleWeapon
    }

	/// <summary>
	/// Compares weapon types by enum value and hashes each to its integer value, so Default can be
	/// handed to collections keyed by WeaponType.
	/// </summary>
	public struct WeaponTypeComparer : IEqualityComparer<WeaponType> {
		static public readonly WeaponTypeComparer Default = new WeaponTypeComparer();

		public bool Equals( WeaponType a, WeaponType b ) {
			return a == b;
		}
		public int GetHashCode( WeaponType a ) {
			return (int) a;
		}
	}
	
	public WeaponType type;

	// Way, way more efficient.
	public static int hashedTriggerAttack = Animator.StringToHash( "TR_Attack" );
	/// <summary>
	/// Animator parameter IDs are hashed once and shared by every weapon; B_Attack is the looping
	/// bool, and TR_ChargedAttack is only fired on the muzzle animator.
	/// </summary>
	public static int hashedBoolAttack = Animator.StringToHash( "B_Attack" );
	public static int hashedTriggerChargedAttack = Animator.StringToHash( "TR_ChargedAttack" );

#region Reference

	/// <summary>
	/// Backing field of clipLoader. ready, timeBetweenAttacks, OnDisable, StopAttack and the reload
	/// helpers dereference the loader directly, so they expect one to be set.
	/// </summary>
	[SerializeField, HideInInspector]
	protected WeaponClipLoader mClipLoader;

	/// <summary>
	/// Read and written through chargeTime so the charge delegate hears every change.
	/// </summary>
	protected float mChargeTime;

	[SerializeField]
	protected GARNOVO.FMODExtensions.FMODEventWrapper attackEvent;
	/// <summary>
	/// Fetched from attackEvent as its Power parameter in Awake; PerformAttack only sets it when it
	/// is non-null.
	/// </summary>
	protected GARNOVO.FMODExtensions.FMODParameterWrapper attackPowerParam;

	[Tooltip("The transform supposed to be using this weapon for dealing the attacks")]
	public Transform attacker;
	/// <summary>
	/// Copied to the range detector and compared with each target's team; a target on the same team
	/// gets no damage unless allowFriendlyFire is set. DealRawDamage does not check it.
	/// </summary>
	public TeamID teamID;
	public bool allowFriendlyFire;
	/// <summary>
	/// Set by AttackContinuous and cleared by StopAttack or PerformLastAttack; while set,
	/// OnAttackLoaded and AnimationEnded start the next attack on their own.
	/// </summary>
	protected bool mAttackingContinuously;
	protected Damageable mCurrentTarget;

	public TargetsRangeDetector rangeDetector;

	public WeaponDelegate weaponDelegate;
	public WeaponChargeDelegate weaponChargeDelegate;

#endregion

#region Events

	public delegate void WeaponEvent( Weapon weapon );
	public delegate void AttackEvent( Weapon weapon, float chargedRatio );
	public delegate void WeaponDamageEvent( Weapon weapon, Damageable damageable, int amount );
	/// <summary>
	/// Listeners get the damages by reference just before they are applied and may change or
	/// replace them; WeaponAddCriticDamage scales their factors here.
	/// </summary>
	public delegate void WeaponWillDamageEvent( Weapon weapon, Damageable damageable, ref Damage[] damages );

	public WeaponEvent weaponChangedListeners;
	public WeaponEvent weaponUnloadedListeners;
	public WeaponEvent weaponCannotAttackListeners;
	public WeaponDamageEvent damageListeners;
	public WeaponWillDamageEvent willDamageListeners;
	/// <summary>
	/// Raised with the charge ratio just before damage is dealt, both for immediate attacks and at
	/// the animation's hit point.
	/// </summary>
	public AttackEvent attackListeners;

#endregion
	
#region Inspector

    /// <summary>
    /// With tiedToAnimation, PerformAttack only starts the animation and damage waits for
    /// EnableAttackWithAnimation.
    /// </summary>
    [Header( "Animation" )]
    public bool tiedToAnimation;
    [Tooltip( "Should update the animator to reflect the attack state?" )]
	public bool updateAnimator;
	[Tooltip( "Shouild loop the animation instead of a single attack?" )]
    public bool loopAttackAnimation;

	public Animator muzzleAnimator;
	/// <summary>
	/// Never assigned in this class; PlayAnimationWeapon and StopAttack skip it while it is null or
	/// inactive.
	/// </summary>
	[HideInInspector]
	public Animator attackerAnimator;
	
	/// <summary>
	/// notifyWhenNoDamage makes NotifyDamage raise damageListeners even when the target reports
	/// zero damage.
	/// </summary>
	[Header( "Other fields" )]
	public bool notifyWhenNoDamage;
	/// <summary>
	/// After each hit DealDamage sets every factor in this array back to 1.
	/// </summary>
	[HideInInspector, SerializeField]
	public Damage[] damages = new Damage[0];
	/// <summary>
	/// chargeRatio is chargeTime / timeToCharge clamped to 0..1, e.g. 0.5 / 1.0 = 0.5, and
	/// isCharged turns true once chargeTime reaches this value.
	/// </summary>
	public float timeToCharge = 1.0f;
	// Used with the parameter within the attack event
	public int chargedPowerFactor = 5;

#endregion

	/// <summary>
	/// Passed to the target next to the main damages on each hit.
	/// </summary>
	public List< Damage > additionalDamages{
		get; protected set;
	}

	/// <summary>
	/// Sum of GetRawDamage over the non-null entries of damages, recomputed by OnDamagesUpdated.
	/// </summary>
	public float totalRawDamage{
		get; protected set;
	}
	/// <summary>
	/// Reciprocal of the total fixed in Awake or the last OnDamagesUpdated(true); PerformAttack
	/// uses totalRawDamage * invBaseRawDamage as the ratio of current to base damage.
	/// </summary>
	public float invBaseRawDamage{
		get; protected set;
	}

	public WeaponClipLoader clipLoader{
		get{
			return mClipLoader;
		}
		set{
			// Assigning the same loader again does nothing; a new loader gets this weapon as its
			// back link.
			if ( mClipLoader == value ) return;
			mClipLoader = value;
			if ( mClipLoader != null ) mClipLoader.weapon = this;
		}
	}

	/// <summary>
	/// Every set, even to the same value, notifies the charge delegate; OnDisable and
	/// AttackInternal set it to 0, which WeaponChargeEffect treats as the end of charging.
	/// </summary>
	public virtual float chargeTime{
		get{
			return mChargeTime;
		}
		set{
			mChargeTime = value;
			if ( weaponChargeDelegate != null ) weaponChargeDelegate.OnWeaponChargeChanged( this, mChargeTime );
		}
	}

	public float chargeRatio{
		get{
			return Mathf.Clamp01( chargeTime / timeToCharge );
		}
	}

	public bool isCharged{
		get{
			return chargeTime >= timeToCharge;
		}
	}

	/// <summary>
	/// Treats a missing loader as ready and looks only at the loader; ready also checks the wait
	/// state.
	/// </summary>
	public bool isReady{
		get{
			return clipLoader == null || clipLoader.attackAvailable;
		}
	}

	public bool isClipLoaded{
		get{
			return clipLoader == null || clipLoader.batchLoaded;
		}
	}

	public bool isReloadFull{
		get{
			return clipLoader == null || clipLoader.isReloadFull;
		}
	}

	public virtual bool attackingContinuously{
		get{
			return mAttackingContinuously;
		}
	}

	public Damageable currentTarget{
		get{
			return mCurrentTarget;
		}
		// Moves the death subscription from the old target to the new one, so only the current
		// target can clear it; the same target is a no-op.
		protected set{
			if ( mCurrentTarget == value ) return;
			if ( mCurrentTarget != null ) mCurrentTarget.listeners -= OnCurrentTargetDead;
			mCurrentTarget = value;
			if ( mCurrentTarget != null ) mCurrentTarget.listeners += OnCurrentTargetDead;
		}
	}

	public Damageable[] targetsAvailable
    {
        get
        {
            // Null without a range detector, otherwise the detector's current target array.
            if ( rangeDetector == null)
                return null;

            return rangeDetector.targets;
        }
    }

	/// <summary>
	/// Gate checked by Attack. Without animation ties any wait blocks; with them, continuous fire
	/// may start while waiting for reload but not while the hit or the animation end is pending.
	/// Example: tied, continuous, WaitForReload, waitingEndAnimation false, loader available gives
	/// true.
	/// </summary>
	public virtual bool ready{
		get{
			// Conditions when not available
			if ( !clipLoader.attackAvailable ) return false;
			if ( !tiedToAnimation ) return waitingState == WaitState.None;
			if ( mAttackingContinuously ) return !waitingEndAnimation && waitingState != WaitState.WaitForAnimation;
			return waitingState == WaitState.None;
		}
	}

	public float timeBetweenAttacks{
		get{
			return clipLoader.timeBetweenAttacks;
		}
		set{
			clipLoader.timeBetweenAttacks = value;
		}
	}

	/// <summary>
	/// None allows an attack; WaitForAnimation means an attack has started and damage waits for
	/// EnableAttackWithAnimation; WaitForReload waits for the loader and is cleared by
	/// OnAttackLoaded.
	/// </summary>
	public enum WaitState{
		None,
		WaitForAnimation,
		WaitForReload,
	}
	public WaitState waitingState{
		get; protected set;
	}
	/// <summary>
	/// Set when a continuous, animation-tied attack starts; cleared by AnimationEnded, StopAttack
	/// and OnDisable. While set, ready is false.
	/// </summary>
	public bool waitingEndAnimation{
		get; protected set;
	}
	
	/// <summary>
	/// Passed as shouldCopy to TransferDamages in DealDamage.
	/// </summary>
	public bool forceCopyDamages{
		get;
		set;
	}

	// Use this for initialization
	protected virtual void Awake() {
		// A loader assigned in the inspector goes straight into the serialized field without the
		// property setter, so the back link is set here.
		if ( clipLoader != null ) clipLoader.weapon = this;

		// Without an explicit attacker, the topmost transform of the hierarchy is taken as the one
		// attacking.
		if ( attacker == null ) attacker = transform.root;

		// Get references and values from ammo
		waitingState = WaitState.None;
		waitingEndAnimation = false;
		attackEvent.Initialize( transform );
        if (attackEvent != null) {
            attackPowerParam = attackEvent.GetParameter("Power");
		}

		// Fixes the base for invBaseRawDamage from the inspector damages; later
		// ModifyDamagesAmount calls change only the total, so the attack sound power moves away
		// from 0.
		OnDamagesUpdated( true );
		enabled = true;

        // The detector gets the weapon's team here and again in Start, and the listener is removed
        // in OnDestroy.
        if (rangeDetector != null)
        {
            rangeDetector.teamID = teamID;
            rangeDetector.listeners += OnTargetsDetected;
        }
    }

    private void Start()
    {
        if (rangeDetector != null)
            rangeDetector.teamID = teamID;
    }

    protected virtual void OnDestroy() {
		if ( rangeDetector != null ) rangeDetector.listeners -= OnTargetsDetected;
	}

	protected virtual void OnDisable() {
		// Drops the charge, notifying the charge delegate, ends continuous or looping attacks,
		// then leaves waitingState at None or WaitForReload according to the loader.
		chargeTime = 0;
		StopAttack();
		waitingState = clipLoader.attackAvailable ? WaitState.None : WaitState.WaitForReload;
		waitingEndAnimation = false;
	}

	public void ForceAttack( bool overrideWaitForAnimation ) {
		// Clears waits and continuous fire and calls the loader's ForceRestoreSingleUse before
		// attacking.
		RestoreStatus();
		// tiedToAnimation is switched off only for this call, so PerformAttack deals the damage at
		// once, then it is switched back on.
		if ( overrideWaitForAnimation && tiedToAnimation ) {
			tiedToAnimation = false;
			SingleAttack();
			tiedToAnimation = true;
		} else {
			SingleAttack();
		}
	}

	public virtual void ResetWaitingState() {
		waitingState = WaitState.None;
		mAttackingContinuously = false;
	}

	protected virtual void RestoreStatus() {
		ResetWaitingState();
		clipLoader.ForceRestoreSingleUse();
	}

	/// <summary>
	/// A pending reload wait ends, the delegate hears the weapon is ready and continuous fire
	/// resumes on the current target; otherwise the component stays enabled only while an animation
	/// hit is pending.
	/// </summary>
	public virtual void OnAttackLoaded( WeaponClipLoader loader ) {
		if ( waitingState == WaitState.WaitForReload ) waitingState = WaitState.None;
		if ( weaponDelegate != null ) weaponDelegate.OnWeaponReady( this );
		if ( mAttackingContinuously && waitingState == WaitState.None ) KeepAttackingContinuous( currentTarget, true );
		else enabled = waitingState == WaitState.WaitForAnimation;
	}

	public void SingleAttack() {
		Attack( 0f, null );
	}

	/// <summary>
	/// When not ready, only weaponCannotAttackListeners fire; otherwise the charge time, which
	/// notifies the charge delegate, and the target are stored, and the clamped ratio goes to
	/// PerformAttack.
	/// </summary>
	public virtual void Attack( float chargeTime_ = 0f, Damageable damageable = null ) { 
		// We activate this component in case it was deactivated when reached the end of the activity.
		// We can assume now it will end when it reaches again the max.
		enabled = true;
		if ( !ready ) {
			if ( weaponCannotAttackListeners != null ) weaponCannotAttackListeners(this);
			return;
		}

		chargeTime = chargeTime_;
		currentTarget = damageable;

		PerformAttack( chargeRatio );
	}

	public void AttackContinuous() {
		AttackContinuous( (Damageable) null );
	}
	/// <summary>
	/// Updates the target on every call but attacks only on the first; later attacks come from
	/// OnAttackLoaded and AnimationEnded until StopAttack or PerformLastAttack.
	/// </summary>
	public virtual void AttackContinuous( Damageable damageable ) {
		currentTarget = damageable;
		if ( mAttackingContinuously ) return;
		mAttackingContinuously = true;
		KeepAttackingContinuous( damageable );
	}

	/// <summary>
	/// Reuses the current chargeTime, normally 0 because AttackInternal reset it after the previous
	/// hit.
	/// </summary>
	protected virtual void KeepAttackingContinuous( Damageable damageable, bool justReloaded = false ) {
		currentTarget = damageable;
		Attack( chargeTime, damageable );
	}

	/// <summary>
	/// Does nothing in this class; AimAtCurrentTarget routes the current target's position here.
	/// </summary>
	public virtual void AimAtTarget( Vector3 position ) {
	}

	public void AimAtCurrentTarget() {
		if ( currentTarget != null ) AimAtTarget( currentTarget.transform.position );
	}

	/// <summary>
	/// Applies a flat amount at the target's own position with this transform as source, without
	/// the team check, willDamageListeners or notifyWhenNoDamage; listeners get the requested
	/// amount.
	/// </summary>
	public void DealRawDamage( Damageable damageable, int amount ) {
		if ( damageable == null ) return;
		damageable.ReceiveRawDamage( amount, teamID, damageable.transform.position, transform );
		if ( damageListeners != null ) damageListeners( this, damageable, amount );
	}

	/// <summary>
	/// Hit point of an animation-tied attack, acting only while in WaitForAnimation. If the loader
	/// still allows an attack, damage is dealt with the stored charge and one use is spent;
	/// otherwise the weapon moves to WaitForReload with no damage.
	/// </summary>
	public void EnableAttackWithAnimation() {
		if ( waitingState != WaitState.WaitForAnimation ) return;
		waitingState = clipLoader.attackAvailable ? WaitState.None : WaitState.WaitForReload;
		if ( waitingState == WaitState.None ) {
			// Or tell us formally.
			if ( attackListeners != null ) attackListeners( this, chargeRatio );
			AttackInternal( chargeRatio );
			UnloadUses( 1 );
		}
	}

	/// <summary>
	/// Continuous fire restarts at once with charge 0 when the loader allows it; if the batch is no
	/// longer loaded, StopAttack resets the animators while the continuous flag survives for
	/// OnAttackLoaded.
	/// </summary>
	public void AnimationEnded() {
		waitingEndAnimation = false;
		waitingState = clipLoader.attackAvailable ? WaitState.None : WaitState.WaitForReload;
		if ( waitingState == WaitState.None && mAttackingContinuously ) Attack( 0f, currentTarget );
		if ( !clipLoader.batchLoaded ) {
			// StopAttack clears the continuous flag, so it is saved and restored around the call.
			bool attackingContinuously = mAttackingContinuously;
			StopAttack();
			mAttackingContinuously = attackingContinuously;
		}
		if ( weaponDelegate != null ) weaponDelegate.OnWeaponAnimationEnded( this );
	}

	/// <summary>
	/// A pending end-of-animation wait keeps the current waitingState; the flag is then cleared,
	/// looping animator bools are turned off and continuous fire ends.
	/// </summary>
	public virtual void StopAttack() {
		if ( !waitingEndAnimation ) {
			waitingState = clipLoader.attackAvailable ? WaitState.None : WaitState.WaitForReload;
		}
		waitingEndAnimation = false;
		if ( loopAttackAnimation ) {
			// There is no problem if we do it all the time, regarless it was firing
			if ( attackerAnimator != null && attackerAnimator.isActiveAndEnabled ) attackerAnimator.SetBool( hashedBoolAttack, false );
			if ( muzzleAnimator != null && muzzleAnimator.isActiveAndEnabled ) muzzleAnimator.SetBool( hashedBoolAttack, false );
		}
		mAttackingContinuously = false;
	}

	/// <summary>
	/// Lets the current attack finish but stops automatic follow-ups, without touching waits or
	/// animators.
	/// </summary>
	public void PerformLastAttack() {
		mAttackingContinuously = false;
	}

	/// <summary>
	/// An empty loader stops the attack. Otherwise the sound power is set, sound and animation
	/// start, and the hit is resolved now or the weapon enters WaitForAnimation.
	/// </summary>
	protected void PerformAttack( float chargedRatio = 0f ) {
		// Conditions when not available
		if ( clipLoader.isEmpty ) {
			StopAttack();
			return;
		}
		enabled = true;
		bool charged = chargedRatio >= 1f;
		// Sound
		if ( attackEvent != null ) {
			if ( attackPowerParam != null ) {
				// Power is the current-to-base damage ratio, times chargedPowerFactor when
				// charged, minus 1: base 10, current 12, factor 5 and charged gives 5 * 12 * 0.1 -
				// 1 = 5; uncharged at base damage it is 0.
				float power = (charged ? chargedPowerFactor : 1) * totalRawDamage * invBaseRawDamage - 1;
				attackPowerParam.SetValue( power );
			}
			attackEvent.Start();
		}


		PlayAnimationWeapon( charged );

		if ( !tiedToAnimation ) {
			waitingEndAnimation = false;
			// Non-animated attacks wait for the loader's next attack, which OnAttackLoaded clears.
			waitingState = WaitState.WaitForReload;
			// Or tell us formally.
			if ( attackListeners != null ) attackListeners( this, chargedRatio );
			AttackInternal( chargedRatio );
			UnloadUses( 1 );
			// When this use empties the batch, OnClipBatchUnloaded stops the animation but keeps
			// continuous fire.
			if ( !clipLoader.batchLoaded ) {
				OnClipBatchUnloaded();
			}
		} else {
			waitingState = WaitState.WaitForAnimation;
			// Continuous fire must also wait for AnimationEnded before ready allows the next
			// attack.
			waitingEndAnimation = mAttackingContinuously;
		}
	}

	/// <summary>
	/// Damage counts as charged only at a full ratio of 1; resetting chargeTime afterwards tells
	/// the charge delegate that charging ended.
	/// </summary>
	protected virtual void AttackInternal( float chargedRatio = 0f ) {
		DealDamage( currentTarget, chargedRatio >= 1f );
		if ( weaponDelegate != null ) weaponDelegate.OnWeaponAttacked( this );
		chargeTime = 0;
	}

	protected void UnloadUses( int numberOfUses ) {
		clipLoader.Use( numberOfUses );
		// Unload listeners fire only when the use leaves the loader empty or depleted.
		if ( weaponUnloadedListeners != null ) {
			if ( clipLoader.isEmpty || clipLoader.isDepleted ) weaponUnloadedListeners( this );
		}
	}

	protected virtual void OnClipBatchUnloaded() {
		bool attackingContinuously = mAttackingContinuously;
		StopAttack();
		mAttackingContinuously = attackingContinuously;
	}

	/// <summary>
	/// Null is ignored. WeaponWillDamage clears the list at the start of every hit, so only damages
	/// added by a will-damage listener during that hit reach the target.
	/// </summary>
	public void AddAdditionalDamage( Damage damage ) {
		if ( damage == null ) return;
		if ( additionalDamages == null ) additionalDamages = new List<Damage>( 2 );
		additionalDamages.Add( damage );
	}

	/// <summary>
	/// Adds the increment to every damage amount and refreshes only totalRawDamage; a zero
	/// increment does nothing.
	/// </summary>
	public void ModifyDamagesAmount( int increment ) {
		if ( increment == 0 ) return;
		for ( int i = 0, c = damages.Length; i < c; ++i ) {
			damages[i].amount += increment;
		}
		OnDamagesUpdated();
	}

	/// <summary>
	/// No-op without a target or for a friendly one. The target returns the amount actually taken,
	/// which goes to NotifyDamage.
	/// </summary>
	protected virtual void DealDamage( Damageable damageable, bool charged ) { 
		if ( damageable == null ) return;

		// No friends
		Damage[] result = null;
		TransferDamages( damageable, ref result, charged, forceCopyDamages );
		if ( result == null ) return;

		WeaponWillDamage( damageable, ref result );
		int realAmount = damageable.ReceiveDamage( result, additionalDamages, teamID, transform.position, attacker );
		NotifyDamage( realAmount, damageable );
		RestoreDamages( ref damages );
	}

	// We don't need to deal events.
	protected void TransferDamages( Damageable damageable, ref Damage[] result, bool charged, bool shouldCopy = true ) {
        // A friendly target without friendly fire yields null, which DealDamage treats as no hit;
        // charged hits scale by chargedPowerFactor, others by 1.
        if ( damageable != null && damageable.teamID == teamID && !allowFriendlyFire ) {
			result = null;
		} else {
			Damage.TransferDamages( damages, ref result, charged ? chargedPowerFactor : 1, shouldCopy );
        }
	}

	/// <summary>
	/// Same friendly check as TransferDamages, with an arbitrary float factor in place of the
	/// charge choice.
	/// </summary>
	protected void TransferDamagesWithFactor( Damageable damageable, ref Damage[] result, float factor, bool shouldCopy = true ) {
		if ( damageable != null && damageable.teamID == teamID && !allowFriendlyFire ) {
			result = null;
			return;
		}
		Damage.TransferDamagesWithFloatFactor( damages, ref result, factor, shouldCopy );
    }

    /// <summary>
    /// Sets each factor of the passed array back to 1; DealDamage passes the weapon's own damages.
    /// </summary>
    protected void RestoreDamages( ref Damage[] damages ) {
		for ( int i = 0, c = damages.Length; i < c; ++i ) {
			damages[i].factor = 1f;
		}
	}

	/// <summary>
	/// With updateBaseDamage the new total becomes the base, e.g. a total of 20 gives
	/// invBaseRawDamage 0.05; a total of 0 gives positive infinity in float division.
	/// </summary>
	public void OnDamagesUpdated( bool updateBaseDamage = false ) {
		int totalAmount = 0;
		for ( int i = 0, c = damages.Length; i < c; ++i ) {
			Damage d = damages[i];
			if ( d == null ) continue;
			totalAmount += d.GetRawDamage();
		}
		totalRawDamage = totalAmount;
		if ( updateBaseDamage ) invBaseRawDamage = 1.0f / totalRawDamage;
	}

	protected void WeaponWillDamage( Damageable damageable, ref Damage[] damagesToApply ) {
		if ( additionalDamages != null ) additionalDamages.Clear();
		if ( willDamageListeners != null ) willDamageListeners( this, damageable, ref damagesToApply );
	}

	protected void NotifyDamage( int amount, Damageable damageable ) {
		// A zero result is reported only when notifyWhenNoDamage is set.
		if ( amount == 0 && !notifyWhenNoDamage ) return;
		if ( damageListeners != null ) damageListeners( this, damageable, amount );
	}

	/// <summary>
	/// These pass straight to the loader and need one, unlike isReady, isClipLoaded and
	/// isReloadFull.
	/// </summary>
	public int ReloadWeaponLoads( int loadsReloaded ) {
		return clipLoader.ReloadClip( loadsReloaded );
	}
	public int ReloadWeaponUses( int usesReloaded ) {
		return clipLoader.ReloadUses( usesReloaded );
	}
	public bool IsEmpty() {
		return clipLoader.isEmpty;
	}
    public bool IsDepleted() {
		return clipLoader.isDepleted;
	}
	public bool IsLoaded() {
		return clipLoader.batchLoaded;
	}

	/// <summary>
	/// Does nothing unless updateAnimator. Looping sets B_Attack true on both animators until
	/// StopAttack clears it; otherwise the attacker gets TR_Attack and the muzzle TR_ChargedAttack
	/// or TR_Attack depending on the charge.
	/// </summary>
	public virtual void PlayAnimationWeapon( bool charged = false ) {
		if ( !updateAnimator ) return;
		// There is no problem if we do it all the time, regarless it was firing
		// Way, way more efficient.
		if ( attackerAnimator != null && attackerAnimator.isActiveAndEnabled ) {
			if ( loopAttackAnimation ) attackerAnimator.SetBool( hashedBoolAttack, true );
			else attackerAnimator.SetTrigger( hashedTriggerAttack );
		}
		if ( muzzleAnimator != null && muzzleAnimator.isActiveAndEnabled ) {
			if ( loopAttackAnimation ) muzzleAnimator.SetBool( hashedBoolAttack, true );
			else muzzleAnimator.SetTrigger(charged?hashedTriggerChargedAttack:hashedTriggerAttack);
		}
	}

	protected virtual void OnTargetsDetected( TargetsRangeDetector detector ) {
		// Forwards the detector's target array and detected count to the delegate.
		if ( weaponDelegate != null ) weaponDelegate.OnWeaponEnemiesAvailable( this, detector.targets, detector.targetsDetected );
	}

	/// <summary>
	/// update makes the detector refresh before counting; without a detector the result is false.
	/// </summary>
	public bool HasTargetsAvailable( bool update = false ) {
		if ( rangeDetector == null ) return false;
		if ( update ) rangeDetector.CheckTargets( true );
		return rangeDetector.targetsDetected > 0;
	}

	/// <summary>
	/// Here identical to HasTargetsAvailable; overridable.
	/// </summary>
	public virtual bool HasTargetsInRange( bool update = false ) {
		return HasTargetsAvailable( update );
	}

	/// <summary>
	/// Subscribed through currentTarget; clearing the target also removes this handler.
	/// </summary>
	protected void OnCurrentTargetDead( Damageable damageable ) {
		if ( weaponDelegate != null ) weaponDelegate.OnWeaponTargetDead( this );
		currentTarget = null;
	}

}
