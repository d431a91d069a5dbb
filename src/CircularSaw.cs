using UnityEngine;

/// <summary>
/// Logic for the trap that has a circular shape and hits everything while it does rotations
/// </summary>
public class CircularSaw : Troop 
{
    public override void Initialize()
    {
        base.Initialize();

        //For this troop, the weapon would be always attacking when it is in the prefab
        if (weapon != null)
        {
            // The saw attacks continuously from Initialize onward. Nothing in this class stops it,
            // and the detection callbacks below do nothing.
            weapon.AttackContinuous();
        }
    }

    public override void OnTargetDetected(TargetsRangeDetector detector)
    {
        //No need to do anything here as the weapon will attack as needed
    }

    public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
    {
        //No need to do anything here as the animator would destroy this prefab later
    }
}
