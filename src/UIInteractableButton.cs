/*
 * Adapts a UIButton, or this component's own object when there is none, to the interactable
 * navigation interface. Selection becomes a button Hover or Normal state plus an OnSelect
 * broadcast, and submission becomes an OnClick message. Both also call the C# listener delegates.
 * Awake fills missing references from the same object, and SetSelected and Submit rebuild the
 * message target if it is still null.
 */
using UnityEngine;

public class UIInteractableButton : UIInteractableComponent
{
	public delegate void ButtonEvent(UIInteractableButton button);

	[SerializeField]
	protected UIButton button;
	[HideInInspector]
	[SerializeField]
	protected GameObject buttonObject;
	[SerializeField]
	protected UIWidget buttonWidget;

	public ButtonEvent clickListeners;
	public ButtonEvent selectListeners;

	void Awake()
	{
		if (button == null)
		{
			button = GetComponent<UIButton>();
		}

		if (buttonWidget == null)
		{
			if (button != null)
			{
				buttonWidget = button.GetComponent<UIWidget>();
			}
			else
			{
				buttonWidget = GetComponent<UIWidget>();
			}
		}

		UpdateButtonObject();
	}

	void Reset()
	{
		Awake();
		ResetCenter();
		ResetBounds();
	}

	public override bool IsVisible()
	{
		// A missing widget counts as visible, so a button without a UIWidget is never skipped for
		// being hidden.
		return buttonWidget == null || buttonWidget.isVisible;
	}

	public override void SetSelected(bool selected)
	{
		SetState(selected ? State.Selected : State.Normal);

		if (button != null) {
			button.SetState(selected ? UIButtonColor.State.Hover : UIButtonColor.State.Normal, false);

			if (buttonObject == null) {
				UpdateButtonObject();
			}
			buttonObject.BroadcastMessage("OnSelect", selected, SendMessageOptions.DontRequireReceiver);
		}

		// Select listeners run only on selection, never on deselection.
		if (selected && selectListeners != null) {
			selectListeners(this);
		}
	}

	public override void Submit()
	{
		if (buttonObject == null) {
			UpdateButtonObject();
		}

		buttonObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);

		if (clickListeners != null) {
			clickListeners(this);
		}
	}

	protected void UpdateButtonObject()
	{
		if (button == null)
		{
			buttonObject = gameObject;
		}
		else
		{
			buttonObject = button.gameObject;
		}
	}
}
