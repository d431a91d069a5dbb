/*
 * Pays the player a victim follows for the distance the victim walks. Start subscribes to the
 * victim's player changes. Each change resets the step count, distance and money remainder, and
 * turns counting on only if a player is now followed. Update adds the frame's movement to both
 * distance totals and stops counting once no player is followed. Otherwise CheckMoney turns
 * crossed steps into curve-weighted money, and GrantMoney pays whole units and carries the
 * fraction forward.
 */
using GARNOVO.Math;
using UnityEngine;

public class NPCVictimGrantMoneyWalking : MonoBehaviour
{
    [SerializeField]
    protected NPCVictim victim;
    [Tooltip("Distance needed to get a reward. By walking, this value can get modified")]
    [SerializeField]
    protected float distancePerStep = 30f;
    [Tooltip("Money given at each step walked")]
    [SerializeField]
    protected float moneyPerStep = 1f;
    [Tooltip("Modifies the amount given depending on the number of times the victim walked at least spacePerReward units. y axis factors money")]
    [SerializeField]
    protected AnimationCurve moneyOverSteps;
    [SerializeField]
    protected bool horizontalMovementOnly = true;

    protected int currentStep;
    protected float moneyRemainder = 0f;
    protected Vector3 lastPosition;
    protected bool countDistance = true;

    public float currentDistance {
        get;
        protected set;
    }

    public float totalDistance {
        get;
        protected set;
    }

    protected void Start()
    {
        victim.playerChangedListeners += OnPlayerChanged;
        lastPosition = transform.position;
    }

    protected void OnDestroy()
    {
        if (victim != null) {
            victim.playerChangedListeners -= OnPlayerChanged;
        }
    }

    protected void Update()
    {
        if (!countDistance) return;

        var position = transform.position;
        if (horizontalMovementOnly) {
            // Copying y and z from the current position leaves only the x difference in the
            // measured distance.
            lastPosition.y = position.y;
            lastPosition.z = position.z;
        }
        float stepDistance = (position - lastPosition).magnitude;

        lastPosition = transform.position;

        currentDistance += stepDistance;
        totalDistance += stepDistance;

        // Distance still counts on the frame this check ends counting.
        if (victim.playerToFollow == null) {
            countDistance = false;
            return;
        }

        moneyRemainder = GrantMoney(CheckMoney(currentDistance, moneyRemainder), victim.playerToFollow);
    }

    /// <summary>
    /// The threshold is distancePerStep times currentStep, so with 30 the first movement pays step
    /// 0, and later steps pay as currentDistance passes 30, 60 and so on. Each paid step adds
    /// moneyPerStep scaled by the curve evaluated at that step index.
    /// </summary>
    protected float CheckMoney(float distance, float currentAmount)
    {
        var result = currentAmount;
        float distanceConditionNeeded = distancePerStep * currentStep;
        while (distance > distanceConditionNeeded) {
            float coef = moneyOverSteps.Evaluate(currentStep);
            result += moneyPerStep * coef;
            currentStep++;
            distance -= distancePerStep;
        }
        return result;
    }

    protected float GrantMoney(float amount, PlayerActionManager player)
    {
        // Amounts below one are returned whole and keep accruing.
        if (amount < 1f) return amount;

        int quantity = Math.FloorToIntNoCheck(amount);
        // quantity whole units go to the player, and amount minus quantity is returned as the next
        // remainder.
        player.money += quantity;
        return amount - quantity;
    }

    private void OnPlayerChanged(NPCVictim victim)
    {
        // totalDistance is not reset, so it keeps counting across players.
        currentStep = 0;
        currentDistance = 0f;
        moneyRemainder = 0f;
        countDistance = victim.playerToFollow != null;
    }
}
