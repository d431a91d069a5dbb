using UnityEngine;
using GARNOVO;

/// <summary>
/// Loads a player's menu. It is supposed to be in a player's container in <see cref="UIMenuContainer"/>, whose player
/// information is provided by <see cref="UIControllerNavigable"/>.
/// </summary>
public class UIMultiPlayerMenuLoader : MonoBehaviour {
    /// <summary>
    /// This is activated only when the menu can be closed
    /// </summary>
    [Tooltip("This is activated only when the menu can be closed")]
    [SerializeField]
    protected GameObject closeMessageObject;
	/// <summary>
	/// Shows help about how to close the menu
	/// </summary>
	[Tooltip("Shows help about how to close the menu")]
	[SerializeField]
	protected UILabel closeMessageLabel;
    /// <summary>
    /// The multiplayer controller object which manages interaction and such
    /// </summary>
    protected UIMultiPlayerMenuController mMultiplayerController;

    /// <summary>
    /// Gets or sets the container where this UI <c>MonoBehaviour</c> is loaded on
    /// </summary>
    /// <value>The container which holds this UI</value>
    public UIMenuContainer container {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets the controller which interacts with the UI and allows the navigation
    /// for this UI to perform its actions
    /// </summary>
    public UIControllerNavigable controller {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a multiplayer menu controller, which does the interaction between
    /// different player's UI, showing, hiding, ordering to close UIs, and so on
    /// </summary>
    public UIMultiPlayerMenuController multiplayerController {
        get {
            return mMultiplayerController;
        }
        set {
            if (mMultiplayerController == value)
                return;

            // Move the availability subscription to the new controller so only one notifies this
            // loader.
            if (mMultiplayerController != null) {
                mMultiplayerController.availabilityListeners -= OnControllerAvailable;
            }

            mMultiplayerController = value;

            if (mMultiplayerController != null) {
                mMultiplayerController.availabilityListeners += OnControllerAvailable;
            }
        }
    }

    private void OnEnable() {
        if (multiplayerController != null) {
            // Matches the close hint to the current state whenever this menu is shown again.
            CanBeClosed(multiplayerController.interactionEnabled);
        }
    }

    private void OnDestroy() {
        // Release the controller
        multiplayerController = null;
    }

    /// <summary>
    /// Use this flag to tell the user he can close this UI (if there are more than
    /// 1 player, in multiplayer mode)
    /// </summary>
    public void CanBeClosed(bool canBeClosed) {
        // The hint object shows only while closing is possible, but the label text is set either
        // way.
        if (closeMessageObject != null) {
            closeMessageObject.SetActive(canBeClosed);
        }
		if (closeMessageLabel != null) {
			if (canBeClosed) {
				closeMessageLabel.text = Localization.Get("EXIT");
			} else {
				closeMessageLabel.text = Localization.Get("WAIT_FOR_PLAYER_TO_CLOSE");
			}
		}
    }

    /// <summary>
    /// Opens a UI from a prefab
    /// </summary>
    /// <param name="prefab">The gameObject prefab to be loaded as a menu UI</param>
    public void OpenMenuFromPrefab(GameObject prefab) {
        if (prefab == null) {
            return;
        }
		
        GameObject newMenuObject = null;
        // Outside a container the menu is made as a child of this object instead.
        if (container != null) {
            newMenuObject = container.LoadMenuFromPrefab(prefab, this.controller);
        } else {
            newMenuObject = GameObjectUtils.Instantiate(prefab, worldPositionStays: true, parent: this.transform);
        }

        // Lets the controller tie the new menu to its pane owner and lock the shared menu.
        if (multiplayerController != null) {
            multiplayerController.OnMenuOpened(container, newMenuObject);
        }
    }

    protected void OnControllerAvailable(UIMultiPlayerMenuController controller, bool available) {
        CanBeClosed(available);
    }
}
