/*
 * Attacks while the player is flipping. Each frame, the weapon and canAttack follow the move
 * controller's flipping state, and an uncharged attack is issued for as long as it holds.
 */
using UnityEngine;

public class WeaponAttackTriggererSpin : WeaponAttackTriggerer
{
    public PlayerMoveController moveController
    {
        get;
        set;
    }

    protected override void Start()
    {
        if (moveController == null)
        {
            // Resolved before base.Start runs, from any child of the root object.
            moveController = transform.root.GetComponentInChildren<PlayerMoveController>();
        }

        base.Start();
    }

    private void Update()
    {
        if (moveController == null)
        {
            // Without a controller, the triggerer stays unable to attack.
            canAttack = false;
            return;
        }
        bool isSpinning = moveController.isFlipping;
        weapon.enabled = isSpinning;
        canAttack = isSpinning;

        if (isSpinning)
        {
            Attack(0);
        }
    }
}
