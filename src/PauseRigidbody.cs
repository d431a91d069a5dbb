/*
 * Freezes a 2D rigidbody while the game is paused. Each frame it compares the static pause flag
 * with the last value it saw. On a change it saves the velocity and stops simulation, or it
 * restores the velocity and resumes simulation.
 */
using UnityEngine;

public class PauseRigidbody : MonoBehaviour
{
	[SerializeField]
	protected Rigidbody2D rigidbody;
	
	protected Vector3 previousVelocity = Vector3.zero;
	private bool isPaused;

	//	MonoBehaviour implementation
	void Start()
	{
		// Starts in step with the current pause state, so a change is only acted on when the flag
		// differs from it later.
		previousVelocity = rigidbody.velocity;
		isPaused = PauseInGame.isPaused;
	}

    private void Reset()
    {
    	rigidbody = GetComponent<Rigidbody2D>();
    }
    
	void Update()
	{
		if (PauseInGame.isPaused == isPaused) {
			return;
		}
		isPaused = PauseInGame.isPaused;
		if (isPaused)
		{
			// Saves the velocity before simulation stops so that resuming continues with the same
			// motion.
			previousVelocity = rigidbody.velocity;
			rigidbody.simulated = false;
		}else{
			rigidbody.velocity = previousVelocity;
			rigidbody.simulated = true;
		}
	}
}
