/*
 * Player recoil: fills in the PlayerActionManager from the parents and the Rigidbody2D from that
 * player when unset, and while the move controller reports the player off the ground, multiplies
 * the push by onAirFactor, either always or only for shots aimed down, and can reduce its
 * direction to straight up or down.
 */
using UnityEngine;


public class WeaponRecoilPlayer : WeaponRecoil
{
    [SerializeField]
    protected PlayerActionManager player;
    protected PlayerMoveController moveController;

    [Tooltip("Applied only when shooting charged factor on air")]
    [SerializeField]
    protected float onAirFactor = 5f;
    [Tooltip("Air factor should be applied only when aiming down?")]
    [SerializeField]
    protected bool onAirOnlyDown = true;
    [Tooltip("When on air, the recoil factor on charged shots may be applied only up")]
    [SerializeField]
    protected bool clampToDownOnlyOnAir = true;

    protected override void Start()
    {
        base.Start();

        if(rigidbody == null || player == null)
        {
            if(player == null)
            {
                player = GetComponentInParent<PlayerActionManager>();
            }

            if(player != null && rigidbody == null)
            {
                rigidbody = player.transform.GetComponent<Rigidbody2D>();
            }
        }

        if(player != null)
        {
            moveController = player.moveController;
        }
    }
    protected override void Reset()
    {
        base.Reset();

        if(rigidbody == null)
        {
            if(player == null)
            {
                player = GetComponentInParent<PlayerActionManager>();
            }

            if(player != null && rigidbody == null)
            {
                rigidbody = player.transform.GetComponent<Rigidbody2D>();
            }
        }
    }
    protected override void ApplyRecoil(float chargedRatio, float factor, Transform weaponTransform)
    {
        Vector3 direction = -weaponTransform.right;

        // Without a move controller the player counts as grounded and gets the plain base recoil.
        if(moveController != null && !moveController.isLanded)
        {
            if(onAirOnlyDown)
            {
                // -direction is the aim itself, so this multiplies only shots whose strict
                // direction is Down.
                if(DirectionUtilities.AreEqual(Directions.Down, DirectionUtilities.VectorToDirectionStrict(-direction, 0f)))
                    factor *= onAirFactor;
            }
            else
            {
                factor *= onAirFactor;
            }

            if(clampToDownOnlyOnAir)
            {
                direction.x = 0f;
                // Mathf.Sign returns 1 for 0, so this check keeps a level push at 0 rather than
                // turning it upward; e.g. (-0.6, 0.8) becomes (0, 1), while (-1, 0) becomes (0, 0)
                // and gives no push.
                if(!Mathf.Approximately(direction.y, 0f))
                {
                    direction.y = Mathf.Sign(direction.y);
                }
            }
        }

        float recoilForce = recoil * GARNOVO.Math.Math.Lerp(1f, chargeFactor, chargedRatio) * factor;

        rigidbody.AddForce((Vector2)direction * recoilForce, ForceMode2D.Impulse);
    }
}
