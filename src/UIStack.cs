using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Single scene stack of full screens and prompts; the bottom entry is the default UI and is never
/// popped.
/// </summary>
public class UIStack : MonoBehaviour {

	public delegate void StackEvent(GameObject uiObject, bool pushing);
	protected static UIStack mInstance;
	protected Transform parent;
	protected RectTransform parentRect;

	public StackEvent listeners;

	protected GameObject mCurrentUI;

	protected Stack<GameObject> uiStack = new Stack<GameObject>();
	/// <summary>
	/// Kept in step with uiStack so the top prefab can be compared and repeat pushes return the
	/// existing screen.
	/// </summary>
	protected Stack<GameObject> prefabsInstantiated = new Stack<GameObject>();
	/// <summary>
	/// This is mainly a debug member where you can insert the initial UI's to be instantiated.
	/// </summary>
	public GameObject[] initialUIPrefabs = new GameObject[0];
	protected GameObject pendingUIPrefab;

	protected Queue<GameObject> pendingFloatingUIs = new Queue<GameObject>();

	public static UIStack instance {
		get { return mInstance; }
		protected set {
			mInstance = value;
		}
	}

	public GameObject currentUI {
		get {
			return mCurrentUI;
		}
		protected set {
			if (mCurrentUI == value)
				return;
			mCurrentUI = value;
			if (mCurrentUI != null) {
				// The controller is not cleared for a null value, so it can keep the previous
				// screen's controller.
				currentUIController = mCurrentUI.GetComponent<UIControllerNavigable>();
			}
		}
	}
	public UIControllerNavigable currentUIController { get; protected set; }
	public bool waitingForUIToDismiss { get; protected set; }

	private void Awake() {
		instance = this;
		parent = transform;
		parentRect = parent.GetComponent<RectTransform>();
	}

	private void Start() {
		waitingForUIToDismiss = false;
		pendingUIPrefab = null;
		for (int i = 0; i < initialUIPrefabs.Length; i++) {
			PushUI(initialUIPrefabs[i]);
		}
	}

	private void OnDestroy() {
		PopWholeStack();
		if (instance == this) {
			instance = null;
		}
	}

	public GameObject PushUI(GameObject uiPrefab) {
		if (uiPrefab == null)
			return null;

		// Pushing the prefab already on top returns the live instance; if it was destroyed its
		// prefab entry is dropped.
		if (prefabsInstantiated.Count > 0 && uiStack.Count > 0 && prefabsInstantiated.Peek() == uiPrefab) {
			GameObject uiCurrent = uiStack.Peek();
			if (uiCurrent != null) {
				return uiCurrent;
			}
			prefabsInstantiated.Pop();
		}

		if (waitingForUIToDismiss) {
			// While a screen animates out, only the latest push request is kept and runs when
			// PopEnded is called.
			pendingUIPrefab = uiPrefab;
			return null;
		}

		GameObject newUI = GARNOVO.GameObjectUtils.Instantiate(uiPrefab, true, parent);
		if (newUI == null) {
			return null;
		}

		if (currentUIController != null) {
			// A navigable controller handles being covered itself; otherwise the covered screen is
			// hidden.
			currentUIController.UIPushedOver();
		} else if (currentUI != null) {
			currentUI.SetActive(false);
		}

		uiStack.Push(newUI);
		prefabsInstantiated.Push(uiPrefab);
		// Set up before it becomes current, so anchors are in place before focus or activation.
		SetupUI(newUI);

		currentUI = newUI;
		if (currentUIController != null) {
			currentUIController.SetFocus();
		}else {
			currentUI.SetActive(true);
		}

		EnablePendingFloatingUIs();
		if (listeners != null) {
			listeners.Invoke(currentUI, true);
		}
		return newUI;
	}

	public GameObject PromptUI(PromptUI promptUI) {
		if (promptUI == null)
			return null;

		if (prefabsInstantiated.Count > 0 && uiStack.Count > 0 && prefabsInstantiated.Peek() == promptUI.gameObject) {
			return uiStack.Peek();
		}

		GameObject prompt = GARNOVO.GameObjectUtils.Instantiate(promptUI.gameObject, true, parent);
		if (prompt == null) {
			return null;
		}

		// Unlike PushUI, a prompt is pushed regardless of waitingForUIToDismiss, and setup comes
		// after notifying the screen below.
		uiStack.Push(prompt);
		prefabsInstantiated.Push(promptUI.gameObject);
		if (currentUIController != null) {
			currentUIController.PromptPushedOver(prompt);
		} else if (currentUI != null) {
			currentUI.SetActive(false);
		}

		currentUI = prompt;
		SetupUI(prompt);
		prompt.SetActive(true);

		if (listeners != null) {
			listeners.Invoke(prompt, true);
		}
		return prompt;
	}

	/// <summary>
	/// Push a floating UI to the stack. Floating UIs are meant to be pushed on top of the current UI.
	/// If you want this UI to be displayed on top of the default UI (the first UI) use setting uponDefaultUI to true.
	/// In that case it stays inactive until the default UI is the only UI of the stack (i.e. when you pop all the other UIs).
	/// Returns null if it was not possible to push / enact it.
	/// </summary>
	/// <param name="uiPrefab">Ui prefab.</param>
	/// <param name="uponDefaultUI">If set to <c>true</c> upon default UI.</param>
	public GameObject PushFloatingUI(GameObject uiPrefab, bool uponDefaultUI) {
		if (uiPrefab == null) {
			return null;
		}

		GameObject newUI = null;
		if (uponDefaultUI) {
			newUI = InternalPushFloatingUI(uiPrefab);
			// Unless the default UI is alone, the overlay is detached and hidden until
			// EnablePendingFloatingUIs reparents it.
			if (uiStack.Count != 1) {
				if (newUI != null) {
					// Deactivate item, unless the default UI is the only one in the stack.
					// Once the default UI reaches the top of the stack, the pending floating UI will be activated.
					newUI.SetActive(false);
					newUI.transform.parent = null;
				}
				// Queued even when null; null entries are skipped when the queue is drained.
				pendingFloatingUIs.Enqueue(newUI);
			}
			return newUI;
		} else if (uiStack.Count == 0) {
			// The default UI should be already pushed and because we are trying to push over it, we return.
			return null;
		}

		if (newUI == null) {
			newUI = InternalPushFloatingUI(uiPrefab);
		}
		return newUI;
	}

	protected GameObject InternalPushFloatingUI(GameObject uiPrefab) {
		if (uiStack.Count == 0)
			return null;

		GameObject uiCurrent = uiStack.Peek();
		// Floating UIs are children of the top screen, so they disappear with it.
		GameObject newUI = GARNOVO.GameObjectUtils.Instantiate(uiPrefab, true, uiCurrent.transform);
		if (newUI == null) {
			return null;
		}

		SetupUI(newUI);
		newUI.SetActive(true);
		return newUI;
	}

	protected void SetupUI(GameObject uiObject) {
		if (uiObject == null)
			return;

		uiObject.transform.localScale = Vector3.one;
		RectTransform rectTransform = uiObject.GetComponent<RectTransform>();
		if (rectTransform != null) {
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.sizeDelta = Vector2.zero;
		} else {
			UIWidget widget = uiObject.GetComponent<UIWidget>();
			if (widget != null) {
				// Stretched over the stack's parent with zero margins.
				widget.SetAnchor(parent.gameObject, 0, 0, 0, 0);
			}
		}
	}

	public void Pop() {
		// The default UI at the bottom is never popped.
		if (uiStack.Count <= 1)
			return;

		prefabsInstantiated.Pop();
		uiStack.Pop();
		UIControllerNavigable currentController = currentUIController;
		if (listeners != null) {
			listeners.Invoke(currentUI, false);
		}
		if (currentController != null) {
			// A controller returning false animates out and must call PopEnded when finished; the
			// stack waits until then.
			if (!currentController.Dismiss()) {
				if (waitingForUIToDismiss) {
					currentUI = uiStack.Peek();
				}
				waitingForUIToDismiss = true;
				return;
			}
		} else if (currentUI != null) {
			Destroy(currentUI);
		}

		if (!waitingForUIToDismiss) {
			currentUI = uiStack.Peek();
		}
		PopEnded(uiStack.Peek());
	}

	protected void PopWholeStack() {
		// Stops at one entry, or if Pop can no longer shrink the stack.
		while (uiStack.Count > 1) {
			Pop();
		}
	}

	public void PopEnded(GameObject uiObject) {
		// Ignores late callbacks from screens that are no longer current.
		if (uiObject != currentUI && uiStack.Count > 0)
			return;

		waitingForUIToDismiss = false;
		if (pendingUIPrefab != null) {
			// The deferred push runs before the screen below regains focus.
			PushUI(pendingUIPrefab);
			pendingUIPrefab = null;
		}

		if (uiStack.Count == 0) {
			currentUI = null;
			return;
		}

		// Read before currentUI moves so the screen below can tell whether it is returning from a
		// prompt.
		PromptUI promptUI = currentUI.GetComponent<PromptUI>();
		currentUI = uiStack.Peek();

		if (currentUIController != null) {
			currentUIController.RestoreFocus();
			if (promptUI == null) {
				currentUIController.PromptPushedOver(null);
			} else {
				currentUIController.PromptPushedOver(promptUI.gameObject);
			}
		} else if (currentUI != null) {
			// A screen without a controller stays hidden while a prompt is what was dismissed.
			currentUI.SetActive(promptUI == null);
		}

		EnablePendingFloatingUIs();
	}

	/// <summary>
	/// Only acts when the current UI is the default UI, where floating UIs are instantiated as children.
	/// </summary>
	protected void EnablePendingFloatingUIs() {
		if (uiStack.Count == 1) {
			Transform parent = uiStack.Peek().transform;
			if (parent == null)
				return;

			while (pendingFloatingUIs.Count > 0) {
				GameObject pendingFloatingUI = pendingFloatingUIs.Dequeue();
				if (pendingFloatingUI != null) {
					pendingFloatingUI.transform.parent = parent;
					pendingFloatingUI.SetActive(true);
				}
			}
		}
	}
}
