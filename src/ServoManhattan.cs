/*
 * Moves a small robot in a circle around a point offset from the player, and lends its weapon to
 * the player as an auxiliary weapon. Start makes this object the weapon's delegate, so detected
 * enemies come back through OnWeaponEnemiesAvailable and each of them is attacked. Update moves
 * the seek target every frame. Each level change passed on by Servo.ApplyToPlayer raises weapon
 * damage and agent speed by the level difference.
 */
using UnityEngine;

/**
 * A mini-robot who shoots to enemies. The player needs to catch him by uprading
 * him, for which he needs a level up.
 */
public class ServoManhattan : Servo, WeaponDelegate {

    [SerializeField]
    protected WeaponAttackTriggerer weaponTriggerer;
    protected Weapon weapon;

    [SerializeField]
    protected float oscillationAmplitude = 0.8f;
    [SerializeField]
    protected float oscillationRate = 3f;

    [Header("Upgrading")]
    [SerializeField]
    protected float damageIncrementPerLevel = 2f;
    [SerializeField]
    protected float speedIncrementPerLevel = 5f;


    void Start() {
        if (weaponTriggerer != null) {
            Weapon weapon = weaponTriggerer.weapon;
            weapon.weaponDelegate = this;
        }

        if (agent != null) {
            agent.Play();
        }
    }

    /// <summary>
    /// Takes the auxiliary weapon back from the player; if the servo was never applied, player is
    /// null and nothing happens.
    /// </summary>
    void OnDestroy() {
        if (player != null) {
            player.RemoveAuxiliarTriggerer(weaponTriggerer);
        }
    }

    void Update() {
        if (seek != null) {
            // The target traces a circle of radius oscillationAmplitude around the default point,
            // one full turn every 2π/oscillationRate seconds of in-game time, which is about 2.1 s
            // at the default rate of 3.
            float angle = InGameTime.time * oscillationRate;
            seek.targetPos = DefaultPositionAroundPlayer(player, offsetFromPlayer) +
                       Vector3.right * oscillationAmplitude * Mathf.Sin(angle) +
                       Vector3.up * oscillationAmplitude * Mathf.Cos(angle);
        }

        agent.timeScale = InGameTime.timeScale;
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player) {
        AddAuxiliarWeaponToPlayer(weaponTriggerer, player);
    }

    /// <summary>
    /// levelDifference comes from Servo.ApplyToPlayer: going from 0 to 3 applies the servo, sets
    /// level to 1, then passes 3 - 1 = 2, while dropping from 3 to 0 passes -2 and lowers damage
    /// and speed.
    /// </summary>
    protected override void InternalUpgradeForPlayer(PlayerActionManager player, int newLevel, int levelDifference) {
        UpdateWeaponForLevel(weaponTriggerer.weapon, levelDifference);
		
        if (agent != null) {
            agent.maxSpeed += speedIncrementPerLevel * levelDifference;
        }
    }

    protected void UpdateWeaponForLevel(Weapon weapon, int levelDifference) {

        if (weapon == null || levelDifference == 0) { return; }

        // Rounded after scaling, so 2 per level over 2 levels adds 4 to every damage entry.
        int damageIncrement = Mathf.RoundToInt(damageIncrementPerLevel * levelDifference);
        
        for (int i = 0; i < weapon.damages.Length; i++) {
            Damage damage = weapon.damages[i];
            damage.amount += damageIncrement;
        }
    }

    #region WeaponDelegate

    void WeaponDelegate.OnWeaponReady(Weapon weapon) { }
    void WeaponDelegate.OnWeaponAttacked(Weapon weapon) { }
    void WeaponDelegate.OnWeaponTargetDead(Weapon weapon) { }
    void WeaponDelegate.OnWeaponAnimationEnded(Weapon weapon) { }

    /// <summary>
    /// Fires at the first numberOfTargets entries of the targets array, the ones detected.
    /// </summary>
    void WeaponDelegate.OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets) {
        for (int i = 0; i < numberOfTargets; i++) {
            weapon.Attack(0, targets[i]);
        }
    }

    #endregion
}
