using UnityEngine;

/// <summary>
/// Counts remaining enemies, stepping the displayed number toward the real count at updateSpeed per
/// second.
/// </summary>
public class EnemiesLeftUI : MonoBehaviour
{
	[SerializeField]
	protected Animator animator;

	[SerializeField]
	protected UILabel enemiesLabel;

	[SerializeField]
	protected UICounter enemiesCounter;

	protected int currentValue;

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
		// A negative speed jumps straight to the target value and stops updating.
		if (updateSpeed < 0f)
		{
			remainingCount = 0f;
			UpdateUIToValue(currentTroops, currentValue);
			currentValue = currentTroops;
			base.enabled = false;
		}
		// remainingCount keeps the fractional progress between frames; whole steps are applied
		// below, e.g. speed 2 at 0.3 s moves 0.6, shown after the next frame.
		remainingCount = Mathf.MoveTowards(currentValue + remainingCount, currentTroops, Time.unscaledDeltaTime * updateSpeed) - (float)currentValue;
		float num = Mathf.Abs(remainingCount);
		if (num >= 1f)
		{
			int num2 = (int)((float)Mathf.FloorToInt(num) * Mathf.Sign(remainingCount));
			remainingCount -= num2;
			UpdateUIToValue(currentValue + num2, currentValue);
			currentValue += num2;
			if (currentValue == currentTroops)
			{
				base.enabled = false;
			}
		}
	}

	private void UpdateUI(int dying = 0)
	{
		int num = 0;
		if (TroopManager.instanceAvailable)
		{
			// A troop being defeated is still counted alive, so it is taken off; the result never
			// goes below zero.
			num = TroopManager.instance.troopsAlive - dying;
			if (num < 0)
			{
				num = 0;
			}
		}
		if (num != currentTroops)
		{
			// Re-enabling resumes the count animation in Update.
			base.enabled = true;
			currentTroops = num;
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
