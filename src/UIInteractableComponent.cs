/*
 * Base for navigable UI elements. It holds a state value, a world-space centre point and bounds
 * taken from a UIWidget on the same object. OnEnable recomputes the centre offset and bounds, then
 * the position. It then reapplies the state through the virtual SetState so subclasses can react.
 * Update refreshes the cached position when the transform has moved.
 */
using GARNOVO.Math;
using UnityEngine;

public abstract class UIInteractableComponent : MonoBehaviour {
	public enum State {
		Normal,
		Hover,
		Disabled,
		Selected,
		Pressed,
	}

	[SerializeField] protected Vector2 centerOffset = Constants.V2_ZERO;
	protected Vector3 mPosition;
	[SerializeField] protected Bounds mBounds;

	//will not be considered by the controller navigator
	[Tooltip("Should be ignored by the UIControllerNavigable that contains this?")]
	public bool ignoredByController;

	public Vector3 position
	{
		get
		{
			return mPosition;
		}
	}

	public Bounds bounds
	{
		get
		{
			return mBounds;
		}
	}

	public State state { get; protected set; }

	protected virtual void OnEnable() {
		ResetCenter();
		ResetBounds();
		UpdatePosition();
		SetState(state);
	}

	protected virtual void Update()
	{
		// The squared distance avoids a square root; 0.001 squared means a distance of about 0.032
		// units.
		if ((transform.position - mPosition).sqrMagnitude < 0.001f)
			return;
		UpdatePosition();
	}

	public virtual bool IsVisible()
	{
		return true;
	}

	public abstract void SetSelected(bool selected);

	public virtual void SetState(State newState) {
		state = newState;
	}

	public virtual void OnHoverDetected() {
		// Hover never replaces Selected, so a selected element keeps its selected state while
		// hovered.
		if (state != State.Selected) {
			SetState(State.Hover);
		}
	}

	public virtual void Submit()
	{

	}

	[ContextMenu("Reset center")]
	public void ResetCenter()
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
			centerOffset = transform.InverseTransformPoint(widget.worldCenter);
	}

	[ContextMenu("Reset bounds")]
	public virtual void ResetBounds()
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
			mBounds = widget.CalculateBounds();
	}

	internal void UpdatePosition()
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so this
		// skips the transform access then.
		if (this != null)
			mPosition = transform.TransformPoint(centerOffset);
	}
}
