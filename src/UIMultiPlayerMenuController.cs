using UnityEngine;

/// <summary>
/// Deals with single ideal and multiplayer UI setup, such as resizing a UI depending on how many players there
/// are.
/// The way it works is just like it has been requested in a menu, but the resulting menu does not stack onto another
/// menu and grow the stack. That said, there is no such thing as a stack of UIs for multiple players, but a single
/// UI splitted on the screen.
/// </summary>
public class UIMultiPlayerMenuController : MonoBehaviour {
    /// <summary>
    /// A UI container is where a UI will be put into memory
    /// This struct caches the UI and player information in order to allow an easy setup
    /// for an UI without childishly pushing the UI onto a stack
    /// </summary>
    public struct UIContainerInfo {
        /// <summary>
        /// One entry per player pane; closed is true while the pane shows its default menu.
        /// </summary>
        public UIMenuContainer container;
        public UIControllerNavigable controller;
        public bool closed;
        public PlayerActionManager player;

        public UIContainerInfo(PlayerActionManager player_, UIControllerNavigable controller_, UIMenuContainer container_, bool closed_) {
            player = player_;
            container = container_;
            controller = controller_;
            closed = closed_;
        }
    }

	/// <summary>
	/// Creates an <see cref="UIContainerInfo"/> for each existing player
	/// </summary>
    protected UIContainerInfo[] containersInfo = new UIContainerInfo[0];
    /// <summary>
    /// The UIwidget for each UI loaded
    /// </summary>
    protected UIWidget[] widgets = new UIWidget[0];

    [SerializeField]
    protected GameObject defaultUIPrefab;
    [SerializeField]
    protected UIWidget widgetContainer;
    public UIControllerNavigable controllerNavigable;
    /// <summary>
    /// Should do a vertical or horizontal layout?
    /// </summary>
    [Tooltip("Should do a vertical or horizontal layout?")]
    [SerializeField]
    protected bool layoutVertical;

	protected Vector2 currentWidgetSize;

    public delegate void InteractionAvailabilityEvent(UIMultiPlayerMenuController controller, bool interactionEnabled);
    public InteractionAvailabilityEvent availabilityListeners;

    public bool interactionEnabled {
        get {
            if (controllerNavigable != null) {
                return !controllerNavigable.stopInteraction;
            }
            return false;
        }
        protected set {
            if (controllerNavigable != null) {
                controllerNavigable.stopInteraction = !value;
            }
        }
    }

    private void Start() {
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        if (players.Length == 0) {
            return;
        }

        containersInfo = new UIContainerInfo[players.Length];

		// Save interaction state so building the panes, which fires menu callbacks, can't leave it
		// changed.
		bool interaction = this.interactionEnabled;
        // Create UI for each player
        Vector2 index = Vector2.zero;
        // Only the layout axis keeps its size. Vertical zeroes x so panes stack and fill the
        // width; horizontal zeroes y.
        Vector2 size = widgetContainer.localSize;
		// reset all offsets
		if (layoutVertical) {
			size.x = 0;
		} else {
			size.y = 0;
		}
		currentWidgetSize = size;
		// split offsets between all players
        Vector2 dimensions = new Vector2(size.x / Mathf.Max(1, players.Length), size.y / Mathf.Max(1, players.Length));
        widgets = new UIWidget[players.Length];
        for (int i = 0; i < players.Length; i++) {
            UIWidget widget = CreateEmptyContainer(players[i], i);
            widgets[i] = widget;
            if (widget != null) {
                // NGUI anchor offsets: the left and bottom are from the container's left and
                // bottom edges, the right and top are negative offsets from its right and top.
                // Pane 1 of 3 in 900: left 300, right -300.
                widget.SetAnchor(widgetContainer.gameObject, (int)index.x, (int)(size.y - (index.y + dimensions.y)), (int)(index.x + dimensions.x - size.x), -(int)index.y);
                // Child widgets must recompute their anchors after the parent's anchor changes.
                widget.gameObject.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            }

            // Position next UI
            index += dimensions;
        }

		// Restore interaction
        interactionEnabled = interaction;
    }

	/// <summary>
	/// Redo the layout only when the container's size on the layout axis changes.
	/// </summary>
	private void Update() {
		if (widgetContainer == null) {
			return;
		}

		// Test if the size has changed
		Vector2 size = widgetContainer.localSize;
		// reset all offsets
		if (layoutVertical) {
			size.x = 0;
		} else {
			size.y = 0;
		}

		// Check if different than what is being constrained now
		if (Mathf.Approximately(currentWidgetSize.x, size.x) && Mathf.Approximately(currentWidgetSize.y, size.y)) {
			return;
		}

		currentWidgetSize = size;

		// Update widgets
        Vector2 index = Vector2.zero;
        // Split by widget count, matching Start; null panes still take their slot.
        Vector2 dimensions = new Vector2(size.x / Mathf.Max(1, widgets.Length), size.y / Mathf.Max(1, widgets.Length));
        for (int i = 0; i < widgets.Length; i++) {
            	UIWidget widget = widgets[i];
            	 if (widget != null) {
            	     widget.SetAnchor(widgetContainer.gameObject, (int)index.x, (int)(size.y - (index.y + dimensions.y)), (int)(index.x + dimensions.x - size.x), -(int)index.y);
            	     widget.gameObject.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
            	 }

            	 // Position next UI
            	 index += dimensions;
        }
	}

    /// <summary>
    /// Builds a pane at runtime: a menu container, a navigable fixed to this player, and an
    /// anchorable widget.
    /// </summary>
    protected UIWidget CreateEmptyContainer(PlayerActionManager player, int playerIndex) {
        if (player == null || widgetContainer == null) {
            return null;
        }

        GameObject containerObject = new GameObject();
        containerObject.transform.parent = widgetContainer.transform;
        containerObject.transform.localScale = Vector3.one;

        // Create a UI menu container to load UIs on it
        UIMenuContainer container = containerObject.AddComponent<UIMenuContainer>();
        // Closing the pane's menu goes through OnDefaultMenuClosed, which loads the default menu
        // again instead of leaving the pane empty.
        container.customBackAction = OnDefaultMenuClosed;

        UIControllerNavigable navigable = containerObject.AddComponent<UIControllerNavigable>();
        navigable.SetPlayerID(player.playerID);
        navigable.allowInteraction = true;

		// Register UI details
        containersInfo[playerIndex] = new UIContainerInfo(player, navigable, container, true);

        // Container Widget
        UIWidget containerWidget = containerObject.AddComponent<UIWidget>();

        // The widget must be assigned before any menu loads so the menu is sized into this pane.
        container.widgetContainer = containerWidget;

        LoadDefaultMenuOnContainer(player, navigable, container);

        return containerWidget;
    }

    /// <summary>
    /// Loads the default menu of a player onto its container
    /// </summary>
    protected void LoadDefaultMenuOnContainer(PlayerActionManager player, UIControllerNavigable controller, UIMenuContainer container) {
        if (player == null) {
            return;
        }

        // This expects defaultUIPrefab to load; the result is used without a null check.
        GameObject defaultPrefabObject = container.LoadMenuFromPrefab(defaultUIPrefab);

        // Setup it for this player
        UIControllerNavigable controllerNavigable = defaultPrefabObject.GetComponent<UIControllerNavigable>();
        if (controllerNavigable != null) {
            controllerNavigable.SetPlayerID(player.playerID);
        }
        UIMultiPlayerMenuLoader menuLoader = defaultPrefabObject.GetComponentInChildren<UIMultiPlayerMenuLoader>();

        // Only a loader with no controller yet is attached, so a reused loader keeps its first
        // owner.
        if (menuLoader != null && menuLoader.multiplayerController == null) {
            menuLoader.multiplayerController = this;
            menuLoader.container = container;
            menuLoader.controller = controller;
            menuLoader.CanBeClosed(true);
        }

        ConfigureMenuObject(player.playerID, defaultPrefabObject);
    }

    /// <summary>
    /// This is a message, which means it is sent from an UIMenuContainer to this delegate in case
    /// a menu was loaded on the container. The first UIMenuContainer which loads this method
    /// being the secondary parameter (first, being the UIMenuContainer object itself).
    /// The play menu UI is loaded, the gameObject should hold a reference to the player's UIMenuContainer
    /// and the UIControllerNavigable of the player
    /// <param name="uiObject">The UI being loaded</param>
    /// </summary>
    public void OnMenuOpened(UIMenuContainer container, GameObject uiObject) {
        if (container == null || uiObject == null) {
            return;
        }

		// Stays null when the container is not one of this controller's panes.
		PlayerActionManager ownerPlayer = null;

        // Try to find an available menu container
        for (int i = 0; i < containersInfo.Length; i++) {
            // A struct copy, so the change must be written back to the array.
            UIContainerInfo info = containersInfo[i];
            if (info.container == container) {
                // Update closed status
                info.closed = false;

				// Update owner player
				ownerPlayer = info.player;

                containersInfo[i] = info;
                break;
            }
        }

        // Reconfigure the widget's player, since this menu is going to dispatch events to all players
        UIControllerNavigable widget = uiObject.GetComponent<UIControllerNavigable>();
        // Tie the opened menu to the pane's owner so only that player can drive it.
        if (widget != null && ownerPlayer != null) {
            widget.SetPlayerID(ownerPlayer.playerID);
        }

        if (widget != null) {
            ConfigureMenuObject(widget.playerId, uiObject);
        }

        // While any pane has a menu open, the shared menu can't be used and loaders show the wait
        // message.
        interactionEnabled = false;

        // Re-assign container delegate
        if (container != null) {
            // Restores the close hook that the new menu may have replaced.
            container.customBackAction = OnDefaultMenuClosed;
        }

        if (availabilityListeners != null) {
            availabilityListeners(this, false);
        }
    }

    /// <summary>
    /// Configures the player's menu object
    /// <param name="playerId">The ID of the player whose container is being configured</param>
    /// </summary>
    protected virtual void ConfigureMenuObject(int playerId, GameObject menuObject) {

    }

    /// <summary>
    /// Use custom action when the default menu is closed
    /// </summary>
    protected bool OnDefaultMenuClosed(UIMenuContainer containerUI) {
        // When the shared menu is usable, back works as a cancel on it and the pane menu closes.
        if (controllerNavigable != null && interactionEnabled) {
            // Just like the player could have pressed back
            controllerNavigable.CancelCurrent();

            return true;
        }

        bool enableInteraction = true;
        UIContainerInfo containerInfo = new UIContainerInfo();
        containerInfo.player = null;
        containerInfo.controller = null;
        bool alreadyClosed = false;

        // Interaction comes back only when every other pane is also closed.
        for (int i = 0; i < containersInfo.Length; i++) {
            UIContainerInfo info = containersInfo[i];
            if (info.container == containerUI) {
                // A pane already closed does not reload its default menu, which would otherwise
                // stack on each back press.
                alreadyClosed = info.closed;
                if (!alreadyClosed) {
                    info.closed = true;
                    // Save back info
                    containersInfo[i] = info;
                }
                containerInfo = info;
            } else if (!info.closed) {
                enableInteraction = false;
            }
        }

        if (!alreadyClosed) {
            // load default UI
            LoadDefaultMenuOnContainer(containerInfo.player, containerInfo.controller, containerUI);
        }

        interactionEnabled = enableInteraction;

        // Wait until closing delegate is called
        containerUI.customBackAction = OnDefaultMenuClosed;

        if (availabilityListeners != null) {
            availabilityListeners(this, enableInteraction);
        }

        // Do not close this pane
        return false;
    }
}
