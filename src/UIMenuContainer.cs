using UnityEngine;
using GARNOVO;

/// <summary>
/// Hosts one menu at a time inside a pane, e.g. one player's part of a split screen: a loaded menu
/// replaces the one shown, and back from the menu closes it here instead of popping the
/// <see cref="UIStack"/>, unless <see cref="customBackAction"/> handles it.
/// </summary>
public class UIMenuContainer : MonoBehaviour, UINavigationInteractionInterface
{
    /// <summary>
    /// Called on back from the current menu; true lets the container close the menu that was
    /// shown when back was pressed, false keeps whatever the action left shown.
    /// </summary>
    public delegate bool BackAction(UIMenuContainer container);

    /// <summary>
    /// Replaces the default back, which closes the current menu.
    /// </summary>
    public BackAction customBackAction;

    /// <summary>
    /// Widget the loaded menus are anchored to, so they fill the pane. Optional
    /// </summary>
    public UIWidget widgetContainer;

    protected GameObject currentMenu;
    /// <summary>
    /// True when the current menu was made from a prefab here, so closing it destroys it; a menu
    /// handed in is only hidden, as its owner may show it again.
    /// </summary>
    protected bool currentMenuOwned;
    protected UIControllerNavigable currentNavigable;

    /// <summary>
    /// Makes a menu from the prefab and loads it; returns the new menu, or null without a prefab.
    /// </summary>
    public GameObject LoadMenuFromPrefab(GameObject prefab, UIControllerNavigable controller = null)
    {
        GameObject menu = GameObjectUtils.Instantiate(prefab, true, transform);
        if (menu == null)
        {
            return null;
        }

        LoadMenu(menu, controller);
        currentMenuOwned = true;
        return menu;
    }

    /// <summary>
    /// Shows the menu in this pane in place of the current one. Back from the menu comes here
    /// through its own controller, or through the given one when it has none, which then fetches the
    /// menu's interactables so it can navigate them.
    /// </summary>
    public void LoadMenu(GameObject menu, UIControllerNavigable controller)
    {
        if (menu == null)
        {
            return;
        }

        if (menu != currentMenu)
        {
            CloseCurrentMenu();
        }

        currentMenu = menu;

        if (menu.transform.parent != transform)
        {
            menu.transform.parent = transform;
        }
        menu.transform.localScale = Vector3.one;

        if (widgetContainer != null)
        {
            UIWidget widget = menu.GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.SetAnchor(widgetContainer.gameObject, 0, 0, 0, 0);
            }
        }

        menu.SetActive(true);

        currentNavigable = menu.GetComponent<UIControllerNavigable>();
        if (currentNavigable == null)
        {
            currentNavigable = controller;
        }
        if (currentNavigable != null)
        {
            currentNavigable.interactionDelegate = this;
        }
        // The pane's own navigable hears the same player, so its back comes here too rather than
        // popping the UIStack under a menu that has its own navigable.
        UIControllerNavigable own = GetComponent<UIControllerNavigable>();
        if (own != null)
        {
            own.interactionDelegate = this;
        }

        // Only a menu without a navigable of its own is navigated by the given controller: two
        // navigables would each answer the same player's input.
        if (controller != null && currentNavigable == controller)
        {
            controller.FetchComponents();
        }
    }

    /// <summary>
    /// Closes the menu shown, if any: destroyed when made here, hidden otherwise.
    /// </summary>
    public void CloseCurrentMenu()
    {
        if (currentNavigable != null && currentNavigable.interactionDelegate == (UINavigationInteractionInterface)this)
        {
            currentNavigable.interactionDelegate = null;
        }
        currentNavigable = null;

        GameObject menu = currentMenu;
        currentMenu = null;
        if (menu == null)
        {
            return;
        }

        if (currentMenuOwned)
        {
            Destroy(menu);
        }
        else
        {
            menu.SetActive(false);
        }
        currentMenuOwned = false;
    }

    /// <summary>
    /// Submit goes on to the menu's selection.
    /// </summary>
    public bool ShouldSubmitSelection(UIControllerNavigable controller, UIInteractableComponent current)
    {
        return true;
    }

    /// <summary>
    /// Back from the current menu: the custom action, else closing the menu; back from another
    /// navigable is dropped. Returns false so the controller does not pop the <see cref="UIStack"/>
    /// too.
    /// </summary>
    public bool ShouldCancelSelection(UIControllerNavigable controller, UIInteractableComponent current)
    {
        if (controller != currentNavigable)
        {
            return false;
        }
        GameObject menu = currentMenu;
        if ((customBackAction == null || customBackAction(this)) && menu != null && menu == currentMenu)
        {
            CloseCurrentMenu();
        }
        return false;
    }
}
