/*
 * Scrolls a ZonePlotter's line texture: Start looks up the line once, then Update moves its
 * texture offset by speed per second.
 */
using UnityEngine;
using Vectrosity;

public class ZonePlotterLineOffsetAnimator : MonoBehaviour {

	#region Fields

	[SerializeField]
	protected ZonePlotter zonePlotter;

	protected VectorLine vectorLine;

	[SerializeField]
	protected float speed = 1f;

	#endregion

	#region Methods

	private void Start() {

		if (zonePlotter != null) {

			VectorObject2D vectorObject = zonePlotter.vectorObject;

			if (vectorObject != null) {
				vectorLine = vectorObject.vectorLine;
			}
		}
	}

	private void Update() {

		if (vectorLine != null) {
			// The modulo wraps only this frame's step, so the total offset keeps growing.
			vectorLine.textureOffset += (Time.deltaTime * speed) % 1f;
		}
	}

	#endregion
}
