using UnityEngine;
using UnityEngine.Events;
using System;

public class BulletTimeInterval : MonoBehaviour {
	
	public bool isRunning { get; protected set;}
	
	/// <summary>
	/// Change this only when the event is not running
	/// </summary>
	public float seconds = 2;
	/// <summary>
	/// This is our animation curve. From t = 0 (starts bullet time) to t = length (finishes bullet time) you can change the value to whatever you desire
	/// </summary>
	public AnimationCurve bulletTimeFactorCurve = new AnimationCurve();
	
	/// <summary>
	/// Factor of timeScale. Say 0.5f for half match speed
	/// </summary>
	public float bulletTimeFactor = 0.5f;

	/// <summary>
	/// Initial Scale stored. We need to save it because on mobile this value gets reset.
	/// </summary>
	protected float initialTimeScale = 1;
    
	/// <summary>
	/// Check this to restore the time scale when the event has finished
	/// </summary>
	[Tooltip("Restore the time scale when the animation ends?")]
	public bool restoreOnEnd = true;
	
	/// <summary>
	/// How much time has elapsed since we have started. Timer.
	/// </summary>	
	protected float currentTimeElapsed = 0;

	/// <summary>
	/// Alternatively use endEvents linked in Inspector
	/// </summary>
	public Action callOnEnd;
	
	
	/// <summary>
	/// Are we operationg with InGame Time or just in-Unity time?
	/// 
	/// If you are unsure, check this
	/// </summary>
	[SerializeField]
	protected bool applyToInGameTime = false;

	/// <summary>
	/// Event called when the Time Lapses times the factor determined by the animation curve. END In Unity.
	/// </summary>
	public UnityEvent endEvents;

	/// <summary>
	/// Starts disabled so Update runs only after StartBulletTime.
	/// </summary>
	private void Awake(){
		isRunning = false;
		enabled = false;
	}

	/// <summary>
	/// Starts the Bullet Time event
	/// </summary>
	public void StartBulletTime(){

		// Remembers the scale in use so it can be put back later.
		if(!(isRunning && enabled)){
			if(applyToInGameTime){
				initialTimeScale = InGameTime.timeScale;
	        }else{
				initialTimeScale = Time.timeScale;

	        }
		}

		currentTimeElapsed = 0;
		
		isRunning = true;
		
		enabled = true;
		
	}

	/// <summary>
	/// Restoring lives here, so finishing, disabling or destroying all restore the scale. With
	/// restoreOnEnd off, isRunning is never cleared.
	/// </summary>
	private void OnDisable(){
		if(isRunning && restoreOnEnd){
			isRunning = false;
		
			if(applyToInGameTime){
				InGameTime.timeScale = initialTimeScale;
			}else{
				Time.timeScale = initialTimeScale;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
		
		if(applyToInGameTime){
			// The curve is sampled at elapsed/seconds, from 0 to 1. One second into a 2 s run
			// samples 0.5, and that value times bulletTimeFactor becomes the scale. seconds must
			// be above zero.
			InGameTime.timeScale = bulletTimeFactor * bulletTimeFactorCurve.Evaluate(currentTimeElapsed / seconds);
			
        }else{
			Time.timeScale = bulletTimeFactor * bulletTimeFactorCurve.Evaluate(currentTimeElapsed / seconds);

        }

		// Unscaled time makes the interval last real seconds despite the slowdown. Incrementing
		// after sampling means the first frame samples 0.
		currentTimeElapsed += Time.unscaledDeltaTime;
		
		if(currentTimeElapsed >= seconds){
			
			// Callbacks run while the last curve scale is still applied, before OnDisable restores
			// it.
			if(callOnEnd != null){
				callOnEnd();
			}
			
			endEvents.Invoke();

            enabled = false;
		}
	}
}
