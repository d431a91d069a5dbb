/*
 * Shows a target's zip code and its live distance from the first player. It also sets animator
 * flags for selection and for the player entering the target's zip code. The target setter stores
 * targetZipCode, which OnPlayerMoved compares against zip-code events. The player comes from the
 * active players at Start, or from the first player to join afterwards.
 */
using UnityEngine;

public class TargetDistanceUI : MonoBehaviour
{
	public static int hashed_B_PlayerDetected = Animator.StringToHash ("B_PlayerDetected");
	public static int hashed_B_Warning = Animator.StringToHash ("B_Warning");
	public static int hashed_B_Selected = Animator.StringToHash ("B_Selected");

	public string distanceSuffix = "m";

	protected Transform mTarget;
	protected int targetZipCode;

	public UILabel zipCodeLabel;
	public UILabel copyZipCodeLabel;
	public UILabel distanceLabel;

	public Animator animator;

	protected PlayerActionManager player;

	/// <summary>
	/// The int.MinValue sentinel ensures that the first computed distance always differs, so the
	/// label is written on the first valid frame.
	/// </summary>
	protected int previousDistance = int.MinValue;

	#region Properties

	public Transform target {
		get {
			return mTarget;
		}
		set {
			mTarget = value;

			// Map
			ZipCodeController zipCodeController = ZipCodeController.instance;
			// targetZipCode is recomputed only when a ZipCodeController exists and the target is
			// not null.
			if (zipCodeController != null && mTarget != null) {
				targetZipCode = zipCodeController.ZipCodeForPosition(mTarget.position);
			}

			if (zipCodeLabel != null) {
				if (mTarget == null) {
					zipCodeLabel.text = string.Empty;
				} else if (zipCodeController != null) {
					zipCodeLabel.text = zipCodeController.ZipToString(targetZipCode);
				}

				// The copy label is shown and mirrors the main label whenever zipCodeLabel exists,
				// and it is hidden when zipCodeLabel is missing.
				if (copyZipCodeLabel != null) {
					copyZipCodeLabel.gameObject.SetActive(true);
					copyZipCodeLabel.text = zipCodeLabel.text;
				}
			} else {

				if (copyZipCodeLabel != null) {
					copyZipCodeLabel.gameObject.SetActive(false);
				}
			}
		}
	}

	#endregion // Properties

	protected virtual void Start()
	{

		if (ZipCodeController.instance != null)
		{
			ZipCodeController.instance.zipCodeListeners += OnPlayerMoved;
		}

		// Only the first player is tracked. If none exists yet, the component subscribes and drops
		// the subscription on the first join.
		PlayerActionManager[] activePlayers = PlayerActionManager.GetPlayers();
		if (activePlayers.Length > 0)
		{
			player = activePlayers[0];
		} else {
			PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
		}
	}

	void OnDestroy()
	{
		if (ZipCodeController.instanceAvailable) {
			ZipCodeController.instance.zipCodeListeners -= OnPlayerMoved;
		}

		// Removing a handler that was never added leaves a C# delegate unchanged, so this is
		// harmless when a player already existed at Start.
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
	}

	private void OnPlayerJoined(PlayerActionManager player_)
	{
		player = player_;
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
	}

	protected virtual void Update()
	{
		UpdateUI();
	}

	public virtual void UpdateUI()
	{
		if (player == null || target == null || distanceLabel == null) {
			return;
		}

		// The world distance is scaled by distanceFactor and truncated to an integer. For example,
		// a factor of 0.5 and 25.8 units give 12. The label is rewritten only when that integer
		// changes.
		int newDistance = (int)(ZipCodeController.distanceFactor * Vector3.Distance(
			player.transform.position, 
			target.position));

		if (newDistance != previousDistance) {
			previousDistance = newDistance;
			distanceLabel.text = StringUtils.DistanceIntToString(newDistance, distanceSuffix);
		}

	}

	protected void OnPlayerMoved(PlayerActionManager player, int zipCode)
	{
		if (animator == null || !animator.isActiveAndEnabled) {
			return;
		}

		// True only while the zip code reported for the player equals the target's zip code.
		animator.SetBool(hashed_B_PlayerDetected, targetZipCode == zipCode);
	}

	public void SetSelected(bool selected = true)
	{
		if (animator != null && animator.isActiveAndEnabled) {
			animator.SetBool(hashed_B_Selected, selected);
		}
	}
}
