using UnityEngine;

public class UICounter : MonoBehaviour {
	[SerializeField] protected UIWidget widget;
	[SerializeField] protected int maxRows = 1;
	[SerializeField] protected int maxColumns = 20;
	[SerializeField] protected bool vertical;
	[SerializeField] protected GameObject tipObject;

	protected UIPartiallyTiledSprite partialSprite;
	/// <summary>
	/// widgetSize starts at -5 per axis as a "not yet measured" marker; UpdateCount re-reads the
	/// base size while x is below -1.
	/// </summary>
	protected Vector3 widgetSize = Vector3.one * -5;

	void Awake() {
		UpdateWidgetBaseSize();
		UpdateCount(0);
	}

	protected void UpdateWidgetBaseSize() {
		if (widget != null) {
			partialSprite = widget.GetComponent<UIPartiallyTiledSprite>();
			widgetSize = new Vector3(widget.width, widget.height, 0);
		}
	}

	public void UpdateCount(int count) {
		if (widget == null) {
			return;
		}

		if (widgetSize.x < -1) {
			UpdateWidgetBaseSize();
		}

		// Negative counts are clamped to zero so the computed width and height never go negative.
		count = Mathf.Max(0, count); // Hack that fixes broken PSU prefab, but this class shouldn't showcase the problem...
		int rows = maxRows;
		int columns = maxColumns;

		if (partialSprite == null) {
			// Without a partially tiled sprite the size is derived from the count, e.g. count 7,
			// maxRows 1, maxColumns 20 gives 1 row and 7 columns.
			float test = count / (float)maxColumns;
			rows = Mathf.CeilToInt( test );
			columns = count;
			if (vertical) {
				int rowCopy = rows;
				rows = columns;
				columns = rowCopy;
			}
			rows = Mathf.Min( rows, maxRows );
			columns = Mathf.Min(columns, maxColumns);
		} else if (partialSprite != null) {
			// With a partially tiled sprite the widget keeps its full tiled size and the sprite's
			// value does the visible cropping.
			if (vertical) {
				rows = maxColumns;
				columns = maxRows;
			}
			partialSprite.value = count;
			if (tipObject != null) {
				tipObject.transform.position = partialSprite.tipPosition;
			}
		}

		// Final size is the base size measured at first use times the tile count, so the prefab's
		// size must be one tile.
		widget.width = (int)widgetSize.x * columns;
		widget.height = (int)widgetSize.y * rows;
	}
}
