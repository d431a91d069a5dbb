using UnityEngine;

/// <summary>
/// UI which shows a reward
/// </summary>
public class UIMissionReward : MonoBehaviour {
	/// <summary>
	/// Reward's title
	/// </summary>
	public UnityEngine.UI.Text title;
	/// <summary>
	/// Reward's image
	/// </summary>
	public UnityEngine.UI.Image image;
	/// <summary>
	/// The reward <see cref="MissionReward"/>
	/// </summary>
	protected MissionReward mReward;
	/// <summary>
	/// Gets or sets the reward
	/// </summary>
	/// <value>The reward.</value>
	public MissionReward reward {
		get {
			return mReward;
		}
		set {
			// Assigning the same reward skips the refresh.
			if (mReward == value)
				return;
			
			mReward = value;
			UpdateUI();
		}
	}

	private void UpdateUI() {
		// Clearing the reward leaves the old image and title on screen.
		if (mReward == null)
			return;
		
		// Update UI
		if (image != null) {
			image.sprite = reward.sprite;
		}
		if (title != null) {
			// The reward title is a localization key.
			title.text = Localization.Get(reward.title);
		}
	}
}
