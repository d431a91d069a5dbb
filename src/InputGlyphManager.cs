/*
 * Persistent singleton that chooses which InputGlyphCollection matches a player's controller. The
 * first read of instance instantiates the "InputGlyphManager" prefab from Resources. Both queries
 * use the player's last active controller and fall back to the player's default controller. Player
 * ID 0 is treated as having no controller.
 */
using UnityEngine;
using Rewired;

public class InputGlyphManager : MonoBehaviour
{
	#region Properties

	protected static InputGlyphManager mInstance;

	public static InputGlyphManager instance
	{
		get {
			// Create a new instance if it doesn't exists.
			if (mInstance == null) {
				
				// Awake on the new copy normally sets mInstance during Instantiate, so the
				// GetComponent assignment only runs if Awake did not set it.
				GameObject instanceO = Instantiate(Resources.Load("InputGlyphManager")) as GameObject;

				if (instanceO != null) {
					if (mInstance == null)
						mInstance = instanceO.GetComponent<InputGlyphManager>();
				}
			}
			
			return mInstance;
		}
		protected set {
			mInstance = value;
		}
	}

	#endregion // Properties


	/// <summary>
	/// defaultForItsType marks a collection as the fallback for its controller type when no entry
	/// accepts the controller itself.
	/// </summary>
	[System.Serializable]
	public struct GlyphToController
	{
		public InputGlyphCollection glyphCollection;
		public bool defaultForItsType;
	}

	[SerializeField]
	public GlyphToController[] glyphsCollections = new GlyphToController[0];

	#region Life cycle

	private void Awake()
	{
		// Destroy(this) removes only this duplicate component and leaves its GameObject in place.
		if (mInstance != null && mInstance != this) {
			
			Destroy(this);

			return;
		}
		
		DontDestroyOnLoad(gameObject);
		mInstance = this;
	}

	private void OnDestroy()
	{
		if (mInstance == this) {
			mInstance = null;
		} 
	}

	#endregion // Life cycle



	/// <summary>
	/// Returns true whenever the current collection cannot be confirmed, including when there is no
	/// player, no user input or no controller.
	/// </summary>
	public bool NeedsUpdate(int playerID, InputGlyphCollection currentCollection)
	{
		if (playerID == 0 || currentCollection == null) {
			return true;
		}

		UserInput userInput = UserInputManager.instance.UserInputForID(playerID);
		if (userInput == null) {
			return true;
		}

		Controller controller = userInput.LastActiveController();
		if (controller == null) {
			controller = UserInputManager.DefaultControllerForPlayerId(playerID);

			if (controller == null) {
				return true;
			}
		}

		return !currentCollection.IsValidForController(controller);
	}

	public InputGlyphCollection GetGlyphCollection(int playerID)
	{
		if (playerID == 0) {
			return null;
		}

		UserInput userInput = UserInputManager.instance.UserInputForID(playerID);
		if (userInput == null) {
			return null;
		}

		Controller controller = userInput.LastActiveController();
		if (controller == null) {
			controller = UserInputManager.DefaultControllerForPlayerId(playerID);

			if (controller == null) {
				return null;
			}
		}

		InputGlyphCollection defaultCollection = null;
		ControllerType controllerType = controller.type;
		// The first collection that accepts the controller wins and ends the loop. Until then, the
		// first default entry whose type matches is kept. Example: with [A default Keyboard, B
		// valid], A is held and then replaced by B. Since the base IsValidForController is a plain
		// type check, the default flag only matters for subclasses that reject some controllers.
		for (int i = 0; i < glyphsCollections.Length; i++) {
			
			GlyphToController glyphToController = glyphsCollections[i];
			InputGlyphCollection collection = glyphToController.glyphCollection;

			if (collection.IsValidForController(controller)) {
				defaultCollection = collection;
				break;
			} else if (defaultCollection == null && glyphToController.defaultForItsType && collection.MatchesType(controllerType)) {
				defaultCollection = collection;
			}
		}

		return defaultCollection;
	}

}
