/*
 * Freezes in-game time while a narrative or UI sequence runs, and keeps a static stack of
 * intermissions so that they can nest. Start pushes the instance, saves InGameTime.timeScale and
 * sets it to zero. Stop marks the instance ended, then either restores the saved scale or passes
 * it on, and pops ended entries off the top. StartIntermission hides the previous top's gameObject
 * before starting a new intermission, and StopCurrentIntermission shows the new top again after
 * stopping.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

public class Intermission {
    
    #region Variables

    public enum State {
        Uinitialized = 0,
        Started = 1,
        Ended = 2
    }

    /// <summary>
    /// The most recently started intermission sits on top. Entries that end while below the top
    /// stay here until everything above them has been popped.
    /// </summary>
    protected static Stack<Intermission> pendingIntermissions = new Stack<Intermission>(0);

    [SerializeField]
	protected UnityEvent startEvents = null;

	[SerializeField]
	protected UnityEvent pauseEvents = null;

	[SerializeField]
	protected UnityEvent stopEvents = null;

	protected bool loadUIControls = false;

	public delegate void IntermissionEvent(Intermission intermission);

	public IntermissionEvent startListeners = null;
	public IntermissionEvent endListeners = null;

	protected float savedInGameTimeScale = 0.0f;
	protected State state = State.Uinitialized;

	public static Intermission currentIntermission {
		get {

			if(pendingIntermissions.Count == 0) {
				return null;
			}

			return pendingIntermissions.Peek();

		}
	}

	public GameObject gameObject {
		get;
		protected set;
	}

	#endregion
	#region Callbacks

	/// <summary>
	/// If an instance is collected while still started, its saved time scale is put back.
	/// </summary>
	~Intermission() {

		if(state != State.Started) {
			return;
		}
		state = State.Ended;

		InGameTime.timeScale = savedInGameTimeScale;

	}

	#endregion

	public void Start(bool loadUIControls_ = false) {

		if(state == State.Started) {
			return;
		}

		// Pause all
		state = State.Started;
		pendingIntermissions.Push(this);

		savedInGameTimeScale = InGameTime.timeScale;
		InGameTime.timeScale = 0.0f;

		// Load UI Controls
		this.loadUIControls = loadUIControls_;
		if(loadUIControls) {
			UserInputManager inputManager = UserInputManager.instance;
			if(inputManager != null) {
				inputManager.LoadUIControls(true);
			}
		}

		if(startEvents != null) {
			startEvents.Invoke();
		}

	}

	public void Stop() {

		if(state != State.Started) {
			return;
		}

		state = State.Ended;

		if(Intermission.currentIntermission == this) {
			InGameTime.timeScale = savedInGameTimeScale;
		} else {
			// Hand the saved value to the nearest started intermission above this one.
			Intermission above = null;
			// The stack enumerates top first, so above ends up as the started entry nearest to
			// this one. Example: A saves 1, then B saves 0. Stopping A hands the 1 to B, so
			// stopping B later restores 1.
			foreach(Intermission intermission in pendingIntermissions) {
				if(intermission == this) {
					break;
				}
				if(intermission.state == State.Started) {
					above = intermission;
				}
			}
			if(above != null) {
				above.savedInGameTimeScale = savedInGameTimeScale;
			}
		}

		Intermission top = Intermission.currentIntermission;
		// This pops only ended entries from the top. After the loop, currentIntermission names a
		// started intermission or is null.
		while(top != null && top.state != State.Started) {
			pendingIntermissions.Pop();
			top = Intermission.currentIntermission;
		}

		// UnLoad UI Controls
		if(loadUIControls) {
			UserInputManager inputManager = UserInputManager.instance;
			if(inputManager != null) {
				inputManager.LoadUIControls(false);
			}
		}

		if(stopEvents != null) {
			stopEvents.Invoke();
		}

	}

	public void Pause() {

		if(gameObject != null) {
			gameObject.SetActive(false);
		}

	}

	public void Resume() {

		if(gameObject != null) {
			gameObject.SetActive(true);
		}

	}

	public static Intermission StartIntermission(GameObject gameObject = null, bool loadUIControls = false) {

		Intermission top = Intermission.currentIntermission;
		if(top != null) {
			top.Pause();
		}

		Intermission newIntermission = new Intermission();
		newIntermission.gameObject = gameObject;
		newIntermission.Start(loadUIControls);

		return newIntermission;

	}

	public static void StopCurrentIntermission() {

		Intermission top = Intermission.currentIntermission;
		if(top == null) {
			return;
		}

		if(top != null) {
			top.Stop();
		}

		top = Intermission.currentIntermission;
		if(top != null) {
			top.Resume();
		}

	}

}
