/*
 * Holds health for one entity, kept between 0 and initialHealth, and turns incoming damage into
 * health loss. Damage arrives as raw amounts, damage arrays or projectiles. Each path records the
 * attacker and hit position and rejects same-team and player-on-player hits unless friendlyFire is
 * set. The registered damage reactors may then reduce each entry, and the result is reported
 * through listenersDamage. When health reaches zero, death is resolved by notifying listeners and,
 * if destroyOnDeath is set, destroying the object at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Damageable : MonoBehaviour {

    public delegate void DamageableEvent(Damageable damaged);
    public delegate void EntityDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection);

    protected int mHealth;
    public bool friendlyFire = false;
    public GameObject entityToReplaceOnDeath;

    protected Vector3 mLastDirectionHit = Vector3.zero;
    [HideInInspector] public Vector3 lastImpactPosition = Vector3.zero;

    protected Transform mLastAttacker;

    public DamageableEvent listeners;
    public EntityDamaged listenersDamage;

    public int initialHealth = 3;
    public bool destroyOnDeath = true;

    public TeamID teamID = TeamID.BadBoys;

    protected List<IDamageReactor> damageReactors = new List<IDamageReactor>();

    protected Bounds rendererBounds;

    public int health {
        get {
            return mHealth;
        }
        protected set {
            // Every write is clamped, so overkill damage leaves 0 and healing cannot go past
            // initialHealth.
            mHealth = Mathf.Clamp(value, 0, initialHealth);
        }
    }

    public bool isDead {
        get {
            return health <= 0;
        }
    }

    public Vector3 lastDirectionHit {
        get {
            return mLastDirectionHit;
        }
        protected set {
            mLastDirectionHit = value;
        }
    }

    public Transform lastAttacker {
        get {
            return mLastAttacker;
        }
        protected set {
            mLastAttacker = value;
        }
    }

    void OnEnable() {
        Initialize();
    }

    /// <summary>
    /// Health is refilled only when it is at 0, which includes the first enable. A forced call on a
    /// living entity keeps its health and only reattaches the reactors.
    /// </summary>
    public virtual void Initialize(bool forcedUpdate = false) {
        if (health > 0 && !forcedUpdate) {
            return;
        }

        if (health <= 0) {
            health = initialHealth;
        }

        for (int i = 0; i < damageReactors.Count; i++) {
            damageReactors[i].AttachReactorToDamageable(this);
        }
    }

    /// <summary>
    /// Does nothing when already dead or disabled; the stored attacker is replaced only when one is
    /// given.
    /// </summary>
    public void ForceDeath(Transform attacker = null, bool notify = true) {
        if (isDead || !enabled) {
            return;
        }

        if (attacker != null) {
            lastAttacker = attacker;
        }

        ResolveDeath(notify);
    }

    public void ForceDeathNoParam() {
        ForceDeath();
    }

    /// <summary>
    /// The damage event reports the health that was left as its amount, with Vector3.up as the
    /// direction. Destruction is skipped on inactive objects because Unity cannot start coroutines
    /// on them.
    /// </summary>
    protected virtual void ResolveDeath(bool notify = true) {
        if (!enabled) {
            return;
        }

        int defHealth = health;
        health = 0;

        if (notify) {
            if (listenersDamage != null) {
                listenersDamage(this, defHealth, transform.position, Vector3.up);
            }
            if (listeners != null) {
                listeners(this);
            }
        }

        if (destroyOnDeath && gameObject.activeInHierarchy) {
            StartCoroutine(DestroyDelayed());
        }
    }

    IEnumerator DestroyDelayed() {
        yield return Yielders.EndOfFrame; // Let other end frame events go first
        // The replacement takes the position, rotation and local scale of this object before it is
        // destroyed.
        if (entityToReplaceOnDeath != null) {
            var newEntity = GARNOVO.GameObjectUtils.Instantiate(entityToReplaceOnDeath);
            newEntity.transform.position = transform.position;
            newEntity.transform.rotation = transform.rotation;
            newEntity.transform.localScale = transform.localScale;
        }
        Destroy(gameObject);
    }

    public void RemoveReactor(IDamageReactor reactor) {
        if (reactor == null) {
            return;
        }

        if (damageReactors.Contains(reactor)) {
            damageReactors.Remove(reactor);
        }
    }

    public void AddReactor(IDamageReactor reactor) {
        if (reactor == null) {
            return;
        }

        damageReactors.Add(reactor);
    }

    /// <summary>
    /// Skips reactors and damage types and subtracts the amount directly. The attacker and hit
    /// point are recorded even when the team check then rejects the hit. The return value is capped
    /// at initialHealth, not at the health that remained, so 5 damage against 2 of 10 health
    /// returns 5.
    /// </summary>
    public int ReceiveRawDamage(int amount, TeamID attackingTeam, Vector3 fromPosition, Transform attacker) {
        if (isDead || !enabled) {
            return 0;
        }

        lastAttacker = attacker;

        lastImpactPosition = fromPosition;
        Vector3 vectorToDamage = fromPosition - transform.position;
        lastDirectionHit = vectorToDamage;

        // Without friendlyFire, same-team hits do nothing and Player1 and Player2 cannot hurt each
        // other; any other pairing takes damage.
        if (!friendlyFire) {
            if (attackingTeam == teamID) {
                return 0;
            } else if (attackingTeam == TeamID.Player1 || attackingTeam == TeamID.Player2) {
                if (teamID == TeamID.Player1 || teamID == TeamID.Player2) {
                    return 0;
                }
            }
        }

        health -= Mathf.FloorToInt(amount);

        PostDamageReceived(amount, fromPosition, vectorToDamage, teamID);

        return Mathf.Min(amount, initialHealth);
    }

    public int ReceiveDamage(Damage[] damages, List<Damage> additionalDamages, TeamID attackingTeam, Transform attacker, float damageFactor = 1) {
        // The hit point is the transform position offset by rendererBounds.center.
        return ReceiveDamage(damages, additionalDamages, attackingTeam, transform.position + rendererBounds.center, attacker, damageFactor);
    }

    public virtual int ReceiveDamage(Damage[] damages, List<Damage> additionalDamages, TeamID attackingTeam, Vector3 fromPosition, Transform attacker, float damageFactor = 1) {
        // The damage direction is taken as the vector from the entity to the hit point.
        return ReceiveDamage(damages, additionalDamages, attackingTeam, fromPosition, fromPosition - transform.position, attacker, damageFactor);
    }

    public virtual int ReceiveDamage(Damage[] damages, List<Damage> additionalDamages, TeamID attackingTeam, Vector3 fromPosition, Vector3 damageDirection, Transform attacker, float damageFactor = 1) {
        if (damages == null || isDead || !enabled) {
            return 0;
        }

        lastAttacker = attacker;

        lastImpactPosition = fromPosition;
        Vector3 vectorToDamage = fromPosition - transform.position;
        lastDirectionHit = vectorToDamage;

        int damageApplied = CalculateDamage(damages, additionalDamages, attackingTeam, fromPosition, damageDirection, null, damageFactor);

        PostDamageReceived(damageApplied, fromPosition, vectorToDamage, teamID);

        return damageApplied;
    }

    /// <summary>
    /// Damages, extra damages, team and shooter all come from the projectile, which is passed on so
    /// that reactors receive ReactToDamageFromProjectile.
    /// </summary>
    public virtual int ReceiveDamageFromShot(Vector3 fromPosition, Vector3 damageDirection, Projectile projectile, float damageFactor = 1) {
        if (projectile == null || isDead || !enabled) {
            return 0;
        }

        Damage[] damages = projectile.damages;

        lastAttacker = projectile.shooter;

        lastImpactPosition = fromPosition;
        Vector3 vectorToDamage = fromPosition - transform.position;
        lastDirectionHit = vectorToDamage;

        int damageApplied = CalculateDamage(damages, projectile.additionalDamages, projectile.attackingTeam, fromPosition, damageDirection, projectile, damageFactor);

        PostDamageReceived(damageApplied, fromPosition, vectorToDamage, teamID);

        return damageApplied;
    }

    /// <summary>
    /// Entries are applied in order, and the loop stops once health hits 0; additional damages come
    /// after the main array. The total is capped at the health before the hit, so two hits of 4
    /// against 5 health return 5.
    /// </summary>
    protected int CalculateDamage(Damage[] damages, List<Damage> additionalDamages, TeamID attackingTeam, Vector3 damagePosition, Vector3 damageDirection, Projectile projectile, float damageFactor = 1) {
        if (isDead) {
            return 0;
        }

        if (!friendlyFire) {
            if (attackingTeam == teamID) {
                return 0;
            } else if (attackingTeam == TeamID.Player1 || attackingTeam == TeamID.Player2) {
                if (teamID == TeamID.Player1 || teamID == TeamID.Player2) {
                    return 0;
                }
            }
        }

        int damageApplied = 0;
        int defHealth = health;
        for (int i = 0; i < damages.Length; i++) {
            damageApplied += ApplyDamage(damages[i], damagePosition, damageDirection, projectile, damageFactor);
            if (isDead) { // Damageable is dead
                break;
            }
        }

        if (additionalDamages != null) {
            for (int i = 0; i < additionalDamages.Count; i++) {
                damageApplied += ApplyDamage(additionalDamages[i], damagePosition, damageDirection, projectile, damageFactor);
                if (isDead) { // Damageable is dead
                    break;
                }
            }
        }
        return Mathf.Min(damageApplied, defHealth);
    }

    protected int ApplyDamage(Damage damage, Vector3 damagePosition, Vector3 damageDirection, Projectile projectile, float damageFactor = 1) {
        // The amount is scaled and floored before the reactors run. Each reactor's return value is
        // subtracted, so a reactor returning 3 on a 10 hit leaves 7. A negative result heals, up
        // to initialHealth.
        int damageAmount = Mathf.FloorToInt(damage.DamageAmountForDamageable(this) * damageFactor);

        for (int j = 0; j < damageReactors.Count; j++) {
            if (projectile == null) {
                damageAmount -= damageReactors[j].ReactToDamage(damage, this, damageAmount, damagePosition, damageDirection, damageFactor);
            } else {
                damageAmount -= damageReactors[j].ReactToDamageFromProjectile(damage, this, damageAmount, damagePosition, damageDirection, damageFactor, projectile);
            }
        }
        health -= damageAmount;
        return damageAmount;
    }

    /// <summary>
    /// This overload checks teams itself, lets reactors see the unscaled amount, and floors the
    /// factor-scaled amount only afterward.
    /// </summary>
    protected int ApplyDamage(Damage damage, TeamID attackingTeam, Vector3 damagePosition, Vector3 damageDirection, float damageFactor = 1) {
        if (!friendlyFire) {
            if (attackingTeam == teamID) {
                return 0;
            } else if (attackingTeam == TeamID.Player1 || attackingTeam == TeamID.Player2) {
                if (teamID == TeamID.Player1 || teamID == TeamID.Player2) {
                    return 0;
                }
            }
        }

        int damageAmount = damage.DamageAmountForDamageable(this);

        for (int j = 0; j < damageReactors.Count; j++) {
            damageAmount -= damageReactors[j].ReactToDamage(damage, this, damageAmount, damagePosition, damageDirection, damageFactor);
        }
        if (damageFactor != 1) {
            damageAmount = Mathf.FloorToInt(damageAmount * damageFactor);
        }
        health -= damageAmount;
        return damageAmount;
    }

    /// <summary>
    /// The message and the damage event fire before death is resolved, so damage listeners run
    /// ahead of death listeners.
    /// </summary>
    protected void PostDamageReceived(int damageAmount, Vector3 fromPosition, Vector3 vectorToDamage, TeamID teamID, bool showMessage = true) {
        ContextualMessageSystem.ShowDamageMessage(this, damageAmount, fromPosition, teamID);

        if (listenersDamage != null) { 
            listenersDamage(this, damageAmount, fromPosition, vectorToDamage);
        }

        if (isDead) {
            ResolveDeath();
        }
    }

    #region entity logic

    /// <summary>
    /// A positive amount is capped at the missing health, so 5 on 8/10 adds 2. The event receives
    /// the negated actual change, so healing is reported as negative damage. Death is resolved only
    /// when the entity goes from alive to dead.
    /// </summary>
    public void ModifyHealth(int amount, Transform attacker) {
        if (!enabled) {
            return;
        }

        bool alive = health > 0;

        lastAttacker = attacker;

        amount = Mathf.Min(amount, initialHealth - health);

        int defHealth = health;
        health += amount;
        amount = health - defHealth;

        if (listenersDamage != null) {
            listenersDamage(this, -amount, transform.position, Vector3.up);
        }

        if (alive && health <= 0) {
            ResolveDeath();
        }
    }

    /// <summary>
    /// Clamped by the setter; no events are raised and death is not resolved.
    /// </summary>
    public virtual void SetCurrentHealth(int health_) {
        health = health_;
    }

    /// <summary>
    /// No events are raised and death is not resolved, even when this brings health to 0.
    /// </summary>
    public virtual void ModifyCurrentHealth(int amount) {
        health = Mathf.Clamp(health + amount, 0, initialHealth);
    }

    public virtual void ModifyInitialHealth(int amount) {
        // Never drops below 1; the current health is left as it is.
        initialHealth = Mathf.Max(1, initialHealth + amount);
    }

    #endregion

}
