/*
 * Copies a source TextMeshPro label's text, and optionally its font size, to a target once after
 * each enable.
 */
using UnityEngine;

public class MimicText : MonoBehaviour {

	[SerializeField] protected TMPro.TextMeshProUGUI source;
	[SerializeField] protected TMPro.TextMeshProUGUI target;

	protected bool updated;
    [SerializeField] protected bool mimicFontSize   = true;

	/// <summary>
	/// In the editor, fills target with this object's own label.
	/// </summary>
	new void Reset () {
		if (target == null) {
			target = GetComponent<TMPro.TextMeshProUGUI> ();
		}
	}

	void OnEnable () {
		updated = false;
	}

	void LateUpdate () {
		if (updated) {
			return;
		}
		if (source == null || target == null) {
			return;
		}
		// The copy is made once. Later changes to the source are not mirrored until the component
		// is enabled again.
		updated = true;

		target.SetText (source.text);
        if (mimicFontSize) {
            target.fontSize = source.fontSize;
        }		
	}
}
