/*
 * Pauses and resumes the whole game through static state shared by every instance. Pause saves
 * InGameTime.timeScale and sets it to zero, and Resume puts the saved value back. Both notify the
 * input manager, and Pause can push a pause screen taken from the pauseUIPrefab of the latest
 * instance that started with one set.
 */
using UnityEngine;
using GARNOVO;

public class PauseInGame : MonoBehaviour
{
	public GameObject pauseUIPrefab;
	public bool resumeOnDisable;
	public static bool isPaused { get; protected set; }
	
	/// <summary>
	/// Holds the time scale in effect before the pause; the isPaused guard keeps a second Pause
	/// from overwriting it with zero.
	/// </summary>
	protected static float previousTimeScale = 1;
	
	protected static GameObject staticPauseUIPrefab;
	
	//	MonoBehaviour implementation
	void Start()
	{
		if (pauseUIPrefab != null) {
			// Stored statically so the static Pause can push the screen without an instance.
			staticPauseUIPrefab = pauseUIPrefab;
		}
		var inputManager = UserInputManager.instance;
		if (inputManager != null){
			inputManager.OnGamePaused(isPaused);
		}
	}
	
	void OnDisable()
	{
		if (resumeOnDisable) {
			// Lets a pause that this object owns end when the object is disabled.
			Resume();
		}
	}
	
	//	Instance implementation
	public void InstanceResume() {
		Resume();
	}
	
	public static void Pause(bool showUI = true)
	{
		if (!isPaused)
		{
			previousTimeScale = InGameTime.timeScale;
			InGameTime.timeScale = 0;
			isPaused = true;
			if (showUI && UIStack.instance != null) {
				UIStack.instance.PushUI(staticPauseUIPrefab);
			}
			var inputManager = UserInputManager.instance;
			if (inputManager != null){
				inputManager.OnGamePaused(isPaused);
			}
		}
	}
	
	public static void Resume()
	{
		if (isPaused)
		{
			InGameTime.timeScale = previousTimeScale;
			isPaused = false;
			var inputManager = UserInputManager.instance;
			if (inputManager != null){
				inputManager.OnGamePaused(isPaused);
			}
		}
	}
	
	public static void Toggle()
	{
		if (!isPaused) {
			Pause(true);
		}else{
			Resume();
		}
	}
	
	//Button onClick()
	void OnClick()
	{
		if (isPaused) {
			Resume();
		}else{
			Pause(true);
		}
	}
}
