/*
 * Displays a weapon's ammo through a label, an NGUI slider and animator flags. The weapon setter
 * rewires listeners and sets the clip loader, whose own setter moves the reload subscriptions. On
 * a weapon change, the slider widgets are widened to their base width times the number of uses.
 * Redraws are lazy: events set enabled, and LateUpdate redraws once and then disables the
 * component.
 */
using UnityEngine;

public class WeaponUsesUI : MonoBehaviour
{
	[Tooltip("The weapon number of uses is divided by this when calculating the width of the ammo slider")]
	public int sliderFactor = 1;

	public bool subscribeToWeaponUsed = true;

	public bool deactivateWhenNotSelected = true;

	protected Weapon mWeapon;
	protected WeaponClipLoader mClipLoader;
	protected RangedWeapon rangedWeapon;
	protected ProjectilesWeapon projectilesWeapon;

	/// <summary>
	/// These hold the base widget sizes captured from the layout. RestoreWidgetBaseSize writes them
	/// back before any rescaling.
	/// </summary>
	protected Vector3 sliderBackSize;
	protected Vector3 sliderFrontSize;

	#region Properties

	public Weapon weapon {
		get {
			return mWeapon;
		}
		set {
			
			if (mWeapon == value) {
				return;
			}

			if (mWeapon != null) {
				mWeapon.attackListeners -= OnWeaponFired;
				mWeapon.weaponUnloadedListeners -= OnWeaponUnloaded;
				mWeapon.weaponChangedListeners -= OnWeaponChanged;
			}

			mWeapon = value;

			rangedWeapon = mWeapon as RangedWeapon;
			if (rangedWeapon != null) {
				// projectilesWeapon is only reassigned when the new weapon is ranged.
				projectilesWeapon = rangedWeapon as ProjectilesWeapon;
			}

			if (mWeapon != null) {
				
				// Assigning through the clipLoader property also moves the reload and batch
				// subscriptions.
				clipLoader = mWeapon.clipLoader;

				// Attack and unload events only request redraws when subscribeToWeaponUsed is set,
				// but the weapon-changed event is always subscribed.
				if (subscribeToWeaponUsed) {
					mWeapon.attackListeners += OnWeaponFired;
					mWeapon.weaponUnloadedListeners += OnWeaponUnloaded;
				}

				// In the case of the projectile, this is equivalent to subscribe to the player fired weapons.
				mWeapon.weaponChangedListeners += OnWeaponChanged;
			} else {
				clipLoader = null;
			}

			// This also runs for a null weapon, so the widths are restored and the label shows
			// "-".
			OnWeaponChanged(mWeapon);
		}
	}

	/// <summary>
	/// I remain in case it is needed another widget.
	/// <para>It overwrites the Weapon attribute</para>
	/// </summary>
	public WeaponClipLoader clipLoader {
		get {
			return mClipLoader;
		}
		set {

			if (mClipLoader == value) {
				return;
			}


			if (mClipLoader != null) {
				mClipLoader.reloadListeners -= OnWeaponReloaded;
				mClipLoader.batchChangedListeners -= OnWeaponReloaded;

				// The widgets are restored to their base widths when the old loader is dropped, so
				// the next weapon does not inherit its scaled widths.
				RestoreWidgetBaseSize();
			}

			mClipLoader = value;

			if (mClipLoader != null) {
				mClipLoader.reloadListeners += OnWeaponReloaded;
				// Both the reload and the batch-change events route to OnWeaponReloaded.
				mClipLoader.batchChangedListeners += OnWeaponReloaded;
			}
		}
	}

	#endregion // Properties

	#region UI

	public UILabel usesLabel;
	public UISlider usesSlider;

	public Animator animator;

	public Transform weaponIconTransform;

	#endregion // UI

	#region Unity lifecycle

	private void Awake()
	{
		// Captures the base widget sizes from the scene layout before any weapon scales them.
		UpdateWidgetBaseSize();
	}

	private void Start() 
	{
		if (!deactivateWhenNotSelected && animator != null) {
			animator.SetBool(HashedParameters.B_ACTIVE, true);
		}

		// Only runs when the parent is mirrored by a negative x scale. The label and icon are set
		// to (-1, 1, 1), which undoes the mirroring visually and replaces any other scale they
		// had.
		if (transform.parent == null || transform.parent.localScale.x >= 0) {
			return;
		}

		if (usesLabel != null) {
			usesLabel.transform.localScale = new Vector3(-1f, 1f, 1f);
		}

		if (weaponIconTransform) {
			weaponIconTransform.localScale = new Vector3(-1f, 1f, 1f);
		}

		UpdateUI();
	}

	private void OnEnable()
	{
		UpdateUI();
	}

	private void OnDestroy()
	{
		weapon = null;
	}

	/// <summary>
	/// Draws once and switches itself off. The event handlers set enabled again to request the next
	/// redraw, and OnEnable also redraws immediately.
	/// </summary>
	private void LateUpdate()
	{
		UpdateUI();
		enabled = false;
	}

	#endregion // Unity lifecycle

	#region Helpers

	protected void UpdateWidgetBaseSize()
	{
		if (usesSlider != null) {
			
			UIWidget slideBackWidget = usesSlider.backgroundWidget;
			if (slideBackWidget != null) {
				sliderBackSize = new Vector3(slideBackWidget.width, slideBackWidget.height, 0f);
			}

			slideBackWidget = usesSlider.foregroundWidget;
			if (slideBackWidget != null) {
				sliderFrontSize = new Vector3(slideBackWidget.width, slideBackWidget.height, 0f);
			}
		}
	}

	protected void RestoreWidgetBaseSize()
	{
		if (usesSlider != null) {

			UIWidget slideBackWidget = usesSlider.backgroundWidget;
			if (slideBackWidget != null) {
				slideBackWidget.width = (int)sliderBackSize.x;
			}

			slideBackWidget = usesSlider.foregroundWidget;
			if (slideBackWidget != null) {
				slideBackWidget.width = (int)sliderFrontSize.x;
			}
		}
	}

	public void OnWeaponSelected(bool selected)
	{
		// When deactivateWhenNotSelected is false, deselection is ignored, so B_ACTIVE stays true
		// as set in Start.
		if (!selected && !deactivateWhenNotSelected) {
			return;
		}

		if (animator != null && animator.isActiveAndEnabled) {
			animator.SetBool(HashedParameters.B_ACTIVE, selected);
		}
	}

	#endregion // Helpers

	public void UpdateUI()
	{
		if (clipLoader == null) {

			if (usesLabel != null) {
				usesLabel.text = "-";
			}

			return;
		}

		if (animator != null && animator.isActiveAndEnabled) {
			// B_LOW is set when the clip is empty or its batch is not loaded. B_OPERATIVE stays
			// true until the loader is depleted.
			animator.SetBool(HashedParameters.B_LOW, clipLoader.isEmpty || !clipLoader.batchLoaded);
			animator.SetBool(HashedParameters.B_OPERATIVE, !clipLoader.isDepleted);
		}

		if (usesLabel != null) {

			int numberOfUses = CurrentNumberOfUses();

			// A negative numberOfUses shows "*", any other count of zero or below shows "0", and
			// positive counts are shown as they are.
			if (numberOfUses <= 0 || clipLoader.numberOfUses < 0) {

				if (clipLoader.numberOfUses < 0) {
					usesLabel.text = "*";
				} else {
					usesLabel.text = "0";
				}
			} else {
				usesLabel.text = Mathf.Max(0, numberOfUses).ToString();
			}
		}

		if (usesSlider != null) {

			usesSlider.value = CurrentValue();
		}
	}

	#region Notifications

	protected void OnWeaponFired(Weapon weapon, float chargedRatio)
	{
		enabled = true;
	}

	protected void OnWeaponUnloaded(Weapon weapon)
	{
		enabled = true;
	}

	protected void OnWeaponReloaded(WeaponClipLoader weaponClipLoader, bool fullReload, int ammoReloaded)
	{
		// A reload event only keeps the redraw pending when the batch is loaded. Otherwise it
		// disables the component.
		enabled = weaponClipLoader.batchLoaded;
	}

	protected void OnWeaponChanged(Weapon weapon)
	{
		// Return to the single-use sizes first so the scaled widths are not taken as the base.
		if (sliderBackSize != Vector3.zero || sliderFrontSize != Vector3.zero) {
			RestoreWidgetBaseSize();
		}
		// The base sizes are captured again after the restore, so the base reflects single-use
		// widths.
		UpdateWidgetBaseSize();

		if (usesSlider != null && clipLoader != null) {
			// One slider step is used per use plus an empty step. For example, 6 uses give 7
			// steps.
			usesSlider.numberOfSteps = clipLoader.numberOfUses + 1;

			UIWidget slideBackWidget = usesSlider.backgroundWidget;
			int uses = NumberOfUses();

			if (slideBackWidget != null) {
				// For example, a base width of 10 and 6 uses give a width of 60.
				slideBackWidget.width = (int)sliderBackSize.x * uses;
			}

			slideBackWidget = usesSlider.foregroundWidget;
			if (slideBackWidget != null) {
				slideBackWidget.width = (int)sliderFrontSize.x * uses;
			}
		}

		UpdateUI();
	}

	#endregion // Notifications

	#region Calculations

	protected int NumberOfUses()
	{
		if (weapon == null) {
			return 0;
		}

		// No ammo?
		if (clipLoader.numberOfUses == 0 && clipLoader.usesPerBatch == 0) {
			return 1;
		}

		if (sliderFactor <= 0) {
			sliderFactor = 1;
		}

		int maxUseses = clipLoader.numberOfUses;
		int usesPerBatch = clipLoader.usesPerBatch;

		// This returns 1 when neither the total nor the batch size is positive.
		if (maxUseses <= 0 && usesPerBatch <= 0) {
			return 1;
		}

		// Takes the smaller of the total and the batch size, or the larger one if the smaller is
		// not positive, then divides by sliderFactor. For example, 30 and 6 with a factor of 2
		// give 3, and -1 and 6 give 6.
		int min = Mathf.Min(maxUseses, usesPerBatch);
		if (min <= 0) {
			min = Mathf.Max(maxUseses, usesPerBatch);
		}

		return min / sliderFactor;
	}

	/// <summary>
	/// Returns the number of uses left as a integer.
	/// </summary>
	protected int CurrentNumberOfUses()
	{
		if (clipLoader == null) {
			return 0;
		}

		int uses = clipLoader.currentNumberOfUses;
		// Returns 1 when there are no uses left and the total is not positive. Otherwise it
		// returns the larger of the current batch uses and the total uses left, so 4 and 22 give
		// 22.
		if (uses <= 0 && clipLoader.numberOfUses <= 0) {
			return 1;
		}

		int totalUseses = clipLoader.totalUsesLeft;
		int maxUses = Mathf.Max(uses, totalUseses);

		return maxUses;
	}

	/// <summary>
	/// Based on the rangedWeapon's uses status, whether it is a projectile one or not, determines the value of the ammo slider.
	/// </summary> 
	/// <returns>The value.</returns>
	protected float CurrentValue()
	{
		if (clipLoader == null) {
			return 0f;
		}

		int currentBatchUses = clipLoader.currentNumberOfUses;
		// An empty current batch always shows an empty slider, whatever the other settings are.
		if (currentBatchUses == 0) {
			return 0f;
		}

		int totalUses = clipLoader.numberOfUses;
		if (rangedWeapon == null) {

			if (clipLoader.usesPerBatch > 0) {

				if (totalUses > 0) {
					// The batch fill is measured against the smaller of the batch size and the
					// total. For example, 3 current uses with a batch of 6 and a total of 30 give
					// 0.5.
					return (float)currentBatchUses / Mathf.Min(clipLoader.usesPerBatch, totalUses);
				}

				return (float)currentBatchUses / (float)clipLoader.usesPerBatch;
			}

			// For a non-ranged weapon with no batches, a zero total shows the slider full, and
			// otherwise the fill is current over total.
			if (totalUses == 0) {
				return 1f;
			}

			return (float)currentBatchUses / (float)totalUses;
		}

		if (clipLoader.usesPerBatch > 0) {

			if (totalUses > 0) {
				return (float)currentBatchUses / Mathf.Min(clipLoader.usesPerBatch, totalUses);
			}

			return (float)currentBatchUses / (float)clipLoader.usesPerBatch;
		}


		// A ranged weapon with no batch size always shows the slider full.
		return 1f;
	}

	#endregion
}
