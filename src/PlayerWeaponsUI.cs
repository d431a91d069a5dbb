/*
 * Keeps three weapon widgets (basic, secondary/special, support) in step with one
 * PlayerActionManager. Assigning player subscribes to its weapon-acquired and weapon-switched
 * events and builds each slot through LoadWeaponUI. LoadWeaponUI keeps an existing widget when the
 * weapon type is unchanged; otherwise it destroys the widget and instantiates the prefab that the
 * player's WeaponAppearanceCollection maps to the weapon type. The show flags only toggle the
 * parent widgets, and UpdateUI forwards a refresh to every slot that exists.
 */
using UnityEngine;
using GARNOVO;

public class PlayerWeaponsUI : MonoBehaviour
{
    public UIWidget basicWeaponParent;
    public UIWidget secondaryWeaponParent;
    public UIWidget supportWeaponParent;

    protected WeaponUsesUI basicWeaponUI;
    protected WeaponUsesUI secondaryWeaponUI;
    protected WeaponUsesUI supportWeaponUI;

    protected PlayerActionManager mPlayer;
    /// <summary>
    /// Taken from the player's appearanceManager when a player is assigned. While it is null,
    /// LoadUIForWeapon creates nothing.
    /// </summary>
    protected WeaponAppearanceCollection weaponAppearance;

    /// <summary>
    /// The flags start true, and the setters act only on a change. Setting true when the flag is
    /// already true leaves a parent that was inactive in the scene still inactive.
    /// </summary>
    protected bool mShowBasicWeapon = true;
    protected bool mShowSpecialWeapon = true;
    protected bool mShowSupportWeapon = true;

    // Properties ---------------------------------------------

    [HideInInspector]
    public bool showBasicWeapon
    {
        get{ return mShowBasicWeapon; }
        set
        {
            if(mShowBasicWeapon == value) return;

            mShowBasicWeapon = value;
            if(basicWeaponParent != null) basicWeaponParent.gameObject.SetActive(value);
        }
    }

    [HideInInspector]
    public bool showSpecialWeapon
    {
        get{ return mShowSpecialWeapon; }
        set
        {
            if(mShowSpecialWeapon == value) return;

            mShowSpecialWeapon = value;
            if(secondaryWeaponParent != null) secondaryWeaponParent.gameObject.SetActive(value);
        }
    }

    [HideInInspector]
    public bool showSupportWeapon
    {
        get{ return mShowSupportWeapon; }
        set
        {
            if(mShowSupportWeapon == value) return;
            
            mShowSupportWeapon = value;
            if(supportWeaponParent != null) supportWeaponParent.gameObject.SetActive(value);
        }
    }

    public virtual PlayerActionManager player 
    {
        get{ return mPlayer; }
        set
        {
            // Reassigning the same player returns early, so its handlers are never subscribed
            // twice.
            if(mPlayer == value) return;

            // Unsubscribes from the old player before replacing it, so its events stop reaching
            // this UI.
            if(mPlayer != null)
            {
                mPlayer.weaponAcquiredListeners -= OnPlayerGotNewSecondaryWeapon;
                mPlayer.weaponSwitchedListeners -= OnPlayerSwitchedWeapons;
            }

            mPlayer = value;

            if(mPlayer != null)
            {
                // Without an appearanceManager, the collection from the previous player is kept.
                if(mPlayer.appearanceManager != null) weaponAppearance = mPlayer.appearanceManager.weaponAppearance;

                mPlayer.weaponAcquiredListeners += OnPlayerGotNewSecondaryWeapon;
                mPlayer.weaponSwitchedListeners += OnPlayerSwitchedWeapons;
                
                // Each slot is rebuilt, kept, or destroyed by LoadWeaponUI according to the
                // player's triggerer for that role.
                basicWeaponUI = LoadWeaponUI(player.basicWeaponTriggerer, basicWeaponUI, basicWeaponParent);
                secondaryWeaponUI = LoadWeaponUI(player.specialWeaponTriggerer, secondaryWeaponUI, secondaryWeaponParent);
                supportWeaponUI = LoadWeaponUI(player.supportWeaponTriggerer, supportWeaponUI, supportWeaponParent);

                // Overrides the selection set during loading. If the current triggerer is the
                // basic one, basic is marked selected and secondary is not; any other current
                // triggerer marks secondary. Support is left as loaded.
                if(mPlayer.currentWeaponTriggerer != null)
                {
                    // Basic weapon or special weapon
                    bool isBasicWeaponEquipped = mPlayer.currentWeaponTriggerer == mPlayer.basicWeaponTriggerer;

                    if(basicWeaponUI != null) basicWeaponUI.OnWeaponSelected(isBasicWeaponEquipped);
                    if(secondaryWeaponUI != null) secondaryWeaponUI.OnWeaponSelected(!isBasicWeaponEquipped);

                } 
            }   
            // Disable everything

            else 
            {
                // With no player, all three widgets are destroyed at once. The fields then compare
                // equal to null through Unity's overloaded equality.
                if(basicWeaponUI != null) DestroyImmediate(basicWeaponUI.gameObject);
                if(secondaryWeaponUI != null) DestroyImmediate(secondaryWeaponUI.gameObject);
                if(supportWeaponUI != null) DestroyImmediate(supportWeaponUI.gameObject);
            }
        }
    }

    // Methods -----------------------------------------------------

    public void UpdateUI()
    {
        if(basicWeaponUI != null) basicWeaponUI.UpdateUI();
        if(secondaryWeaponUI != null) secondaryWeaponUI.UpdateUI();
        if(supportWeaponUI != null) supportWeaponUI.UpdateUI();
    }

    /// <summary>
    /// Handles the weapon-acquired event. The role picks which slot to reload, and any role outside
    /// Basic, Secondary and Support is ignored. Because a triggerer with no weapon returns at once,
    /// LoadWeaponUI never takes its destroy path from here.
    /// </summary>
    protected void OnPlayerGotNewSecondaryWeapon(PlayerActionManager player_, WeaponAttackTriggerer newWeaponTriggerer, WeaponItemOnSale.WeaponRole role)
    {
        if(newWeaponTriggerer.weapon == null) return;

        WeaponUsesUI ui = null;

        switch(role)
        {
            case WeaponItemOnSale.WeaponRole.Basic:
            
            basicWeaponUI = LoadWeaponUI(newWeaponTriggerer, basicWeaponUI, basicWeaponParent);
            ui = basicWeaponUI;
            
            break;

            case WeaponItemOnSale.WeaponRole.Secondary:

            secondaryWeaponUI = LoadWeaponUI(newWeaponTriggerer, secondaryWeaponUI, secondaryWeaponParent);
            ui = secondaryWeaponUI;

            break;

            case WeaponItemOnSale.WeaponRole.Support:

            supportWeaponUI = LoadWeaponUI(newWeaponTriggerer, supportWeaponUI, supportWeaponParent);
            ui = supportWeaponUI;
            
            break;

            default: return;
        }

        if(ui != null) ui.weapon = newWeaponTriggerer.weapon;
    }

    /// <summary>
    /// Handles the weapon-switched event. Only a Secondary role reloads the secondary slot. Then
    /// exactly one of basic and secondary is marked selected; for example, switching to Support
    /// marks basic selected.
    /// </summary>
    protected void OnPlayerSwitchedWeapons(PlayerActionManager player_, WeaponItemOnSale.WeaponRole role, WeaponAttackTriggerer newWeaponTriggerer, WeaponItemOnSale.WeaponRole previousRole)
    {
        bool isSecondaryWeaponSelected = role == WeaponItemOnSale.WeaponRole.Secondary;

        if(isSecondaryWeaponSelected)
        {
            secondaryWeaponUI = LoadWeaponUI(newWeaponTriggerer, secondaryWeaponUI, secondaryWeaponParent);
            if(secondaryWeaponUI != null) secondaryWeaponUI.weapon = newWeaponTriggerer.weapon;
        }

        if(secondaryWeaponUI != null) secondaryWeaponUI.OnWeaponSelected(isSecondaryWeaponSelected);
        if(basicWeaponUI != null) basicWeaponUI.OnWeaponSelected(!isSecondaryWeaponSelected);
    }

    // Returns the ui of the weapon
    protected WeaponUsesUI LoadWeaponUI(WeaponAttackTriggerer triggerer, WeaponUsesUI currentUI, UIWidget parent)
    {
        // With no weapon to show, any existing widget is destroyed and the slot becomes null.
        if(triggerer == null || triggerer.weapon == null)
        {
            if(currentUI != null) DestroyImmediate(currentUI.gameObject);
            return null;
        }

        Weapon weapon = triggerer.weapon;

        if(currentUI != null)
        {
            Weapon currentWeapon = currentUI.weapon;
            // Same weapon type: the widget is kept, given the new weapon and refreshed, and its
            // selection state is not touched.
            if(currentWeapon != null && currentWeapon.type == weapon.type)
            {
                currentUI.weapon = weapon;
                currentUI.UpdateUI();
                return currentUI;
            }

            // A different type needs another prefab, so the old widget is destroyed before the new
            // one is created.
            DestroyImmediate(currentUI.gameObject);
        }
            
        currentUI = LoadUIForWeapon(weapon, parent);

        if(currentUI != null) 
        {
            currentUI.weapon = weapon;
            // A new widget starts selected only when the triggerer component is enabled and its
            // object is active in the hierarchy.
            currentUI.OnWeaponSelected( triggerer.enabled && triggerer.gameObject.activeInHierarchy );
        } 


        return currentUI;
    }

    // Returns the ui of the weapon
    protected WeaponUsesUI LoadUIForWeapon(Weapon weapon, UIWidget parentWidget) 
    {
        // Any missing input yields null, which the caller stores as an empty slot.
        if(weaponAppearance == null || weapon == null || parentWidget == null) return null;

        GameObject go = GameObjectUtils.Instantiate(weaponAppearance.UIForWeaponType(weapon.type), true, parentWidget.transform);

        if(go == null) return null;

        // Scale is reset to one after parenting, so the widget is not scaled by the parent
        // transform.
        go.transform.localScale = Vector3.one;

        WeaponUsesUI weaponUI = go.GetComponent<WeaponUsesUI>();
        UIWidget widget = go.GetComponent<UIWidget>();

        if(widget != null && parentWidget != null)
        {
            // Anchors the widget to the parent with all four offsets zero, so its edges follow the
            // parent widget's edges.
            widget.SetAnchor(parentWidget.gameObject, 0, 0, 0, 0);
        }

        // Null when the instance has no WeaponUsesUI component.
        return weaponUI;
    }
}
