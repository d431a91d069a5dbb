/*
 * Shows wave progress as "current/total" and switches to an enemy count and other titles near the
 * end. Start subscribes OnWaveStarted to the waves manager, and OnEnable and each wave start call
 * UpdateLabel. On the last wave, or with no waves, UpdateLabel hooks the static troop creation and
 * defeat events, which then keep the label at the number of troops alive. OnDestroy removes every
 * subscription.
 */
using GARNOVO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

public class UIShowWaves : MonoBehaviour {
	[SerializeField]
	protected UILabel label;
	[SerializeField]
	protected UILabel titleLabel;
	protected StringBuilder stringBuilder;

	[SerializeField]
	protected Animator animator;

	[Tooltip("Format to show the numbers. 0 = current, 1 = total"), SerializeField]
	protected string wavesFormat = "{0}/{1}";
	[Tooltip("Once the waves have been sent, should show the number of enemies left to be killed?"), SerializeField]
	protected bool showEnemiesLeft = true;

	public UnityEvent changeEvent;

	private void Awake() {
		// Capacity is only an initial size; the builder grows when formatted numbers are longer
		// than the format string.
		stringBuilder = new StringBuilder(wavesFormat.Length);
	}

	private void Start() {
		WavesManager manager = WavesManager.instance;
		if (manager == null) {
			// With no manager, total 0 sends UpdateLabel to the enemy-count path.
			UpdateLabel(1, 0);
		} else {
			manager.wavesListeners += OnWaveStarted;
		}
	}

	private void OnEnable() {
		WavesManager manager = WavesManager.instance;
		if (manager == null) {
			UpdateLabel(1, 0);
		} else {
			titleLabel.text = Localization.Get("WAVES_TITLE", true);
			if (animator != null) {
				animator.SetTrigger(HashedParameters.TR_GENERIC);
			}
			if (manager.hasEnded) {
				// Applies the same +1 offset as OnWaveStarted after the run has ended, so
				// currentWave can exceed totalWaves and reach the "GO_TO_EXIT" branch.
				UpdateLabel(manager.currentWave + 1, manager.totalWaves);
			} else {
				UpdateLabel(manager.currentWave, manager.totalWaves);
			}
		}
	}

	private void OnDestroy() {
		WavesManager manager = WavesManager.instance;
		if (manager != null) {
			manager.wavesListeners -= OnWaveStarted;
		}
		// Troop listeners are added in UpdateLabel, so they are removed here regardless.
		Troop.defeatedListeners -= OnTroopDead;
		Troop.creationListeners -= OnTroopCreated;
	}

	protected void OnWaveStarted(WavesManager manager) {
		if (animator != null) {
			animator.SetTrigger(HashedParameters.TR_GENERIC);
		}
		// E.g. manager.currentWave 2 of 3 shows "3/3", which also enters the last-wave branch
		// below.
		UpdateLabel(manager.currentWave + 1, manager.totalWaves);
	}

	protected void UpdateLabel(int currentWave, int totalWaves) {
		if (label != null) {
			if (totalWaves > 0) {
				// The builder is cleared and reused rather than replaced each update.
				stringBuilder.Remove(0, stringBuilder.Length);
				stringBuilder.AppendFormat(wavesFormat, currentWave, totalWaves);
				label.text = stringBuilder.ToString();
			} else if (showEnemiesLeft) {
				// Starts the count at 0 until a troop event arrives.
				UpdateTroopsCount(0);
			}
		}
		// Equal values mean the last wave is running, e.g. 3/3.
		if (currentWave == totalWaves || totalWaves == 0) {
			if (animator != null) {
				animator.SetBool(HashedParameters.B_ACTIVE, false);
			}
			if (titleLabel != null) {
				titleLabel.text = Localization.Get("KILL_ALL_BEERS", true);
			}

			if (showEnemiesLeft) {
				TroopManager manager = TroopManager.instance;
				if (manager != null) {
					// This branch runs again on each enable, so the handlers are removed before
					// they are added.
					Troop.defeatedListeners -= OnTroopDead;
					Troop.defeatedListeners += OnTroopDead;
					Troop.creationListeners -= OnTroopCreated;
					Troop.creationListeners += OnTroopCreated;
				}
			}
		} else if (currentWave > totalWaves) {
			if (animator != null && animator.isActiveAndEnabled) {
				animator.SetBool(HashedParameters.B_ACTIVE, false);
			}
			if (label != null) {
				label.text = StringUtils.IntToTwoDigitString(0);
			}
			if (titleLabel != null) {
				titleLabel.text = Localization.Get("GO_TO_EXIT", true);
			}
		}
	}

	protected void OnTroopDead(Troop troop) {
		if (label == null)
			return;

		if (TroopManager.instanceAvailable) {
			// Defeat shows one less than troopsAlive, e.g. 4 alive shows 3.
			UpdateTroopsCount(TroopManager.instance.troopsAlive - 1);
		}
	}

	protected void OnTroopCreated(Troop troop) {
		if (label == null)
			return;

		if (TroopManager.instanceAvailable) {
			UpdateTroopsCount(TroopManager.instance.troopsAlive);
		}
	}

	/// <summary>
	/// label is not checked here; each caller checks it for null first.
	/// </summary>
	protected void UpdateTroopsCount(int count) {
		label.text = StringUtils.IntToString(count);
	}

}
