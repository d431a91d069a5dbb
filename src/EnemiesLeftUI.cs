/*
 * Shows the number of live troops, counting the displayed value toward the real count at
 * updateSpeed per second instead of jumping. Troop creation and defeat events recompute the real
 * count and re-enable the component. Update then moves currentValue in whole steps, carrying
 * fractions in remainingCount. Each step goes to the label, counter and animator, and the
 * component disables itself once the displayed value matches.
 */
using UnityEngine;

public class EnemiesLeftUI : MonoBehaviour
{
	[SerializeField]
	protected Animator animator;

	[SerializeField]
	protected UILabel enemiesLabel;

	[SerializeField]
	protected UICounter enemiesCounter;

	protected int currentValue;

	/// <summary>
	/// Fractional progress toward currentTroops not yet shown. It is signed: positive while
	/// counting up, negative while counting down.
	/// </summary>
	protected float remainingCount;

	protected int currentTroops;

	[SerializeField]
	protected int lowEnemiesThreshold = 5;

	[Tooltip("How many can be updated per second. Negative to auto update")]
	[SerializeField]
	protected float updateSpeed = 2f;

	public static int hashed_B_Increase = Animator.StringToHash("B_Increase");

	private void Start()
	{
		Troop.creationListeners += OnTroopCreated;
		Troop.defeatedListeners += OnTroopDead;
		if (TroopManager.instanceAvailable)
		{
			currentTroops = TroopManager.instance.troopsAlive;
		}
		UpdateUI();
	}

	private void OnDestroy()
	{
		Troop.creationListeners -= OnTroopCreated;
		Troop.defeatedListeners -= OnTroopDead;
	}

	private void Update()
	{
		// A negative updateSpeed jumps the display straight to the real count.
		if (updateSpeed < 0f)
		{
			remainingCount = 0f;
			UpdateUIToValue(currentTroops, currentValue);
			currentValue = currentTroops;
			base.enabled = false;
		}
		// For example, with currentValue 10, a target of 14, a speed of 2 and a frame time of 0.25
		// s, remainingCount becomes 0.5. On the next such frame it reaches 1.0, so one whole step
		// shows 11.
		remainingCount = Mathf.MoveTowards(currentValue + remainingCount, currentTroops, Time.unscaledDeltaTime * updateSpeed) - currentValue;
		float absRemaining = Mathf.Abs(remainingCount);
		if (absRemaining >= 1f)
		{
			// Flooring the absolute value and then restoring the sign moves whole units toward the
			// target in either direction.
			int step = (int)(Mathf.FloorToInt(absRemaining) * Mathf.Sign(remainingCount));
			remainingCount -= step;
			UpdateUIToValue(currentValue + step, currentValue);
			currentValue += step;
			if (currentValue == currentTroops)
			{
				base.enabled = false;
			}
		}
	}

	private void UpdateUI(int dying = 0)
	{
		int troopsLeft = 0;
		if (TroopManager.instanceAvailable)
		{
			// A troop being defeated is still counted alive, so it is taken off; the result never
			// goes below zero.
			troopsLeft = TroopManager.instance.troopsAlive - dying;
			if (troopsLeft < 0)
			{
				troopsLeft = 0;
			}
		}
		if (troopsLeft != currentTroops)
		{
			base.enabled = true;
			currentTroops = troopsLeft;
		}
	}

	private void UpdateUIToValue(int value, int previous)
	{
		if (enemiesLabel != null)
		{
			enemiesLabel.text = StringUtils.IntToString(value);
		}
		if (enemiesCounter != null)
		{
			enemiesCounter.UpdateCount(value);
		}
		if (animator != null && animator.isActiveAndEnabled)
		{
			animator.SetBool(HashedParameters.B_LOW, value <= lowEnemiesThreshold);
			// B_Increase tells the animator whether the count went up or down on this step.
			animator.SetBool(hashed_B_Increase, value > previous);
			animator.SetTrigger(HashedParameters.TR_GENERIC);
		}
	}

	private void OnTroopCreated(Troop troop)
	{
		UpdateUI();
	}

	private void OnTroopDead(Troop troop)
	{
		UpdateUI(1);
	}
}
