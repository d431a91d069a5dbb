/*
 * A TextMeshProUGUI that mirrors its text and font size onto every target label.
 */
using UnityEngine;
using TMPro;

public class TextMeshProUGUIReplicator : TextMeshProUGUI {

	[SerializeField]	
	protected TextMeshProUGUI[] targets = new TextMeshProUGUI[0];

	/// <summary>
	/// Because new hides the base member rather than overriding it, mirroring happens only through
	/// a TextMeshProUGUIReplicator reference.
	/// </summary>
	new public float fontSize {
		get { return base.fontSize; }
		set { 
			base.fontSize = value;
			foreach (TextMeshProUGUI target in targets) {
				target.fontSize = value;
			}
		}
	}

	new public string text {
		get { return base.text; }
		set { 
			base.text = value;
			foreach (TextMeshProUGUI target in targets) {
				target.text = value;
			}
		}
	}

	public new void SetText(string text) {
		base.SetText (text);
		foreach (TextMeshProUGUI target in targets) {
			target.text = text;
		}
	}
}
