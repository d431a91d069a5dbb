/*
 * Lets a player interaction charge the player's basic weapon with this station's damage type,
 * damage increase and use count, then locks the station for reloadTime seconds. The charge is
 * applied by configuring a WeaponDamagesModifier on the weapon and re-initializing it. The
 * reloading property sets the animator's loading flag and plays the start or complete clip and
 * message whenever its value changes, so the Recover coroutine gives one start cue and one
 * complete cue per use. Initialize tints the plasma renderers with the damage type's color and
 * cancels any running recovery.
 */
using UnityEngine;
using System.Collections;
using GARNOVO.FMODExtensions;

public class ChargeStation : MonoBehaviour, IPlayerInteractable {
	
	public int usesPerReload = 100;
	public float reloadTime = 5f;
	[SerializeField]
	public DamageType damageType;
	public int damageIncrease;
	protected bool mReloading;
	public Animator animator;
	public Renderer[] plasmaRenderers = new Renderer[0];

	public ChargeStationEventInfo loadCompleteEvent;
	public ChargeStationEventInfo startReloadEvent;
	public ChargeStationEventInfo weaponChargedEvent;

    public static int hashed_B_loading = Animator.StringToHash("B_Loading");

    public bool reloading {
        get {
            return mReloading;
        }
        protected set {
            // Setting the current value again returns here, so no clip or message repeats;
            // Initialize setting false on an idle station has no effect.
            if (mReloading == value)
                return;

            mReloading = value;
            if (animator != null) {
                animator.SetBool(hashed_B_loading, mReloading);
            }
            ChargeStationEventInfo eventToConsider = mReloading ? startReloadEvent : loadCompleteEvent;
            if (GetComponent<AudioSource>() != null) {
                GetComponent<AudioSource>().PlayOneShot(eventToConsider.clip);
            }
            ContextualMessageSystem.ShowMessage(eventToConsider.message, this.transform.position, 1f, MessageMood.Normal, 0f);
        }
    }
    void Start() {
		Initialize ();
	}

	public void Initialize() {
		reloading = false;
        Color damageColor = Damage.ColorForDamageType (damageType);
		for (int index = 0; index < plasmaRenderers.Length; ++index) {
			// Reading .material gives each renderer its own material instance, so the tint does
			// not spread to other objects that share the material.
			Material material = plasmaRenderers [index].material;
			material.SetColor ("_PlasmaColor", damageColor);
			material.SetFloat ("Border", 1f);
		}
		// Cancels a running Recover; reloading was already set false above, so a station stopped
		// mid-reload can be used again at once.
		StopAllCoroutines ();
	}

	public bool UseByPlayer(PlayerActionManager player) {
		return ReloadAmmo(player);
	}

	public bool ReloadAmmo(PlayerActionManager player) {
		if (reloading || player == null || player.basicWeaponTriggerer == null)
			return false;

		var weapon = player.basicWeaponTriggerer.weapon;
		if (weapon == null)
			return false;

        // All settings are written before Initialize, which detaches and reattaches the modifier
        // so the new use count, type and increase take effect.
        WeaponDamagesModifier weaponModifier =  weapon.gameObject.AddMissingComponent<WeaponDamagesModifier>();
		weaponModifier.numberOfUses = this.usesPerReload;
		weaponModifier.damageType = this.damageType;
		weaponModifier.damageAmountIncrease = this.damageIncrease;
		weaponModifier.weapon = weapon;
		weaponModifier.Initialize ();
        if (GetComponent<AudioSource>() != null) {
            GetComponent<AudioSource>().PlayOneShot(weaponChargedEvent.clip);
        }
        // The "{0}" placeholder in the message is replaced with the damage type's name.
        ContextualMessageSystem.ShowMessage(weaponChargedEvent.message.Replace("{0}", damageType.ToString()), player.transform, 2f, MessageMood.Normal, 0f);
        // Recover sets reloading to true before its first yield, so another use in the same frame
        // is rejected by the check at the top.
        StartCoroutine(Recover());
		return true;
	}

	protected IEnumerator Recover() {
		reloading = true;
		yield return Yielders.Seconds(reloadTime);
		reloading = false;
	}

    [System.Serializable]
    public struct ChargeStationEventInfo
    {
        public AudioClip clip;
        public string message;
        public MessageMood messageMood;
    }
}
