/*
 * Shows the ammo icon of one weapon role for a player, either the last player seen by a
 * PlayerDetector or one assigned directly. Detection events set the player, and the player setter
 * subscribes to that player's weapon switches. Each change re-reads the role's weapon and redraws
 * the icon through SetSprite, which feeds both a Unity UI Image and an NGUI sprite. The static
 * showHelp flag is shared by every instance and, when false, keeps detector-based widgets
 * disabled; widgets without a detector always show.
 */
using UnityEngine;

public class HelpWeaponWidgetUI : MonoBehaviour
{
    /// <summary>
    /// ID of the pref that indicates to show or hide the buttons tips.
    /// </summary>
    public static int BUTTONTIPS_PREF_KEY = -1;
    
    /// <summary>
    /// Preference for showing the button tips.
    /// </summary>
    public const string BUTTONTIPS_PREF = "BUTTONTIPS_PREF";

    protected PlayerActionManager mPlayer;
    protected WeaponAppearanceCollection weaponAppearance;


    /// <summary>
    /// Role of the weapon to display.
    /// </summary>
    [SerializeField]
    protected WeaponItemOnSale.WeaponRole weaponRole;
    protected Weapon weapon;

    [SerializeField]
    protected UnityEngine.UI.Image sprite;

    [SerializeField]
    protected UI2DSprite spriteNGUI;

    [Tooltip("Specify a player detector to show glyphs for the last detected player")]
    [SerializeField]
    protected PlayerDetector detector;


    [Tooltip("The object that will will be disabled/reenabled when showing")]
    [SerializeField]
    protected GameObject objectToShow;

    /// <summary>
    /// Static, so one toggle affects all widgets; setting it does not disable instances that are
    /// already running.
    /// </summary>
    protected static bool mShowHelp = true;
    /// <summary>
    /// Is the help to be shown or hidden?
    /// </summary>
    public static bool showHelp {
        get {
            return mShowHelp;
        }
        set {
            mShowHelp = value;
        }
    }

    /// <summary>
    /// Player to show help texts about.
    /// </summary>
    public PlayerActionManager player {
        get {
            return mPlayer;
        }
        set {
            // Reassigning the same player is ignored so the switch listener is not added twice;
            // the old player is unsubscribed before the new one is stored.
            if (mPlayer == value) {
                return;
            }

            if (mPlayer != null) {
                mPlayer.weaponSwitchedListeners -= OnWeaponSwitched;
            }

            mPlayer = value;

            if (mPlayer != null) {
                mPlayer.weaponSwitchedListeners += OnWeaponSwitched;

                // When the new player has no appearance manager, the previous collection stays in
                // use; clearing the player does not reset it either.
                if (mPlayer.appearanceManager != null) {
                    weaponAppearance = mPlayer.appearanceManager.weaponAppearance;
                }
            }
        }
    }

    protected bool shouldShowHelp {
        get {
            return showHelp || detector == null;
        }
    }

    /// <summary>
    /// Use this for initialization.
    /// </summary>
    void OnEnable() {
        // A detector-based widget with help switched off disables itself before subscribing to
        // anything.
        if (!shouldShowHelp) {
            enabled = false;
            return;
        }


        if (detector != null) {
            detector.listeners += OnPlayerDetected;

            // Runs the handler at once so a player already in range is shown without waiting for
            // the next detection event.
            OnPlayerDetected(detector);
        }

        UpdateUI();
    }

    void OnDisable() {
        if (detector != null) {
            detector.listeners -= OnPlayerDetected;
        }

        // Clearing through the setter also drops the weapon-switch subscription.
        player = null;
    }

    /// <summary>
    /// Replace player dectector at runtime
    /// </summary>
    /// <param name="value"></param>
    public void UpdatePlayerDetector(PlayerDetector value) {
        if (detector != null) {
            detector.listeners -= OnPlayerDetected;
        }
        
        detector = value;

        // While disabled, no subscription is made here; OnEnable adds it later, which avoids a
        // second registration.
        if (detector != null && enabled) {
            detector.listeners += OnPlayerDetected;
        }
    }


    /// <summary>
    /// Refresh the UI
    /// </summary>
    public void UpdateUI() {
        if (weapon == null || weaponAppearance == null) {
            SetSprite(null);
        }
        else {
            // The icon is the ammo sprite from the icons for the weapon's type in the player's
            // appearance collection.
            SetSprite(weaponAppearance.IconsForWeaponType(weapon.type).ammoSprite);
        }
    }

    /// <summary>
    /// Set the sprite to display as an icon of the item.
    /// </summary>
    /// <param name="sprite_"></param>
    public virtual void SetSprite(Sprite sprite_) {
        if (sprite != null) {
            // A null sprite hides both targets instead of showing an empty image.
            if (sprite_ == null) {
                sprite.enabled = false;
            }
            else {
                sprite.enabled = true;
                sprite.sprite = sprite_;

                // Resizes to the sprite's own pixel size; the NGUI branch does the same with
                // MakePixelPerfect.
                sprite.SetNativeSize();
            }
        }

        if (spriteNGUI != null) {
            if (sprite_ == null) {
                spriteNGUI.enabled = false;
            }
            else {
                spriteNGUI.enabled = true;
                spriteNGUI.sprite2D = sprite_;

                spriteNGUI.MakePixelPerfect();
            }
        }
    }

    protected void OnPlayerDetected(PlayerDetector detector) {
        // no players detected.
        if (!detector.arePlayersDetected) {
            if (objectToShow != null) {
                objectToShow.SetActive(false);
            }

            // Hiding also releases the player, so weapon switches stop updating this widget.
            player = null;

            return;
        }

        // display help for the detected player
        player = detector.lastPlayerDetected;
        if (player != null) {
            if (objectToShow != null) {
                objectToShow.SetActive(true);
            }

            UpdateCurrentWeapon();
            UpdateUI();
        }
    }

    private void OnWeaponSwitched(PlayerActionManager player, WeaponItemOnSale.WeaponRole role, WeaponAttackTriggerer newWeaponTriggerer, WeaponItemOnSale.WeaponRole previousRole) {
        // The arguments are ignored: the weapon is re-read from the configured role, so a switch
        // on another role simply redraws the same icon.
        UpdateCurrentWeapon();
        UpdateUI();
    }

    protected virtual void UpdateCurrentWeapon() {
        if (player == null) {
            weapon = null;
            return;
        }

        WeaponAttackTriggerer weaponTriggerer = null;

        // Secondary maps to the special triggerer, and any role not listed clears the weapon.
        switch (weaponRole) {
            case WeaponItemOnSale.WeaponRole.Basic: weaponTriggerer = player.basicWeaponTriggerer; break;
            case WeaponItemOnSale.WeaponRole.Secondary: weaponTriggerer = player.specialWeaponTriggerer; break;
            case WeaponItemOnSale.WeaponRole.Support: weaponTriggerer = player.supportWeaponTriggerer; break;
            case WeaponItemOnSale.WeaponRole.CloseCombat: weaponTriggerer = player.closeCombatTriggerer; break;
            default: {
                    weapon = null;
                    return;
                }
        }

        // A role with no triggerer shows no weapon.
        if (weaponTriggerer != null) {
            weapon = weaponTriggerer.weapon;
        }
        else {
            weapon = null;
        }
    }

    protected void SetShowHelp(bool show) {
        // Only changes this instance, not the static showHelp; with no detector the widget stays
        // enabled whatever is passed.
        enabled = show || detector == null;
        UpdateUI();
    }
}
