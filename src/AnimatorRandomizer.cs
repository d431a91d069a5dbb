/*
 * Writes a fresh random value into the animator's random float parameter on enable, and again
 * every frequency seconds after that.
 */
using UnityEngine;

public class AnimatorRandomizer : MonoBehaviour
{
    [SerializeField]
    protected Animator animator;
    public float frequency = 1;
    protected float targetTime;

    void OnEnable () 
	{
        if(animator == null)
        {
            animator = GetComponent<Animator>();
        }
        animator.SetFloat(HashedParameters.F_RANDOM, Random.value);
        // Unscaled time keeps the schedule running even when Time.timeScale is zero.
        targetTime = Time.unscaledTime + frequency;
    }
	
	void Update () 
	{
        if(Time.unscaledTime > targetTime)
        {
            RandomizeNow();
        }
	}

    /// <summary>
    /// Calling this from outside also restarts the countdown.
    /// </summary>
    public void RandomizeNow()
    {
        animator.SetFloat(HashedParameters.F_RANDOM, Random.value);
        targetTime = Time.unscaledTime + frequency;
    }
}
