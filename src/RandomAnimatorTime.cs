/*
 * At start, advances the animator by a random time between 0 and maxValue seconds, so it begins at
 * a random point.
 */
using UnityEngine;

public class RandomAnimatorTime : MonoBehaviour
{
    public Animator animator;
    public float maxValue = 10f;

	void Start ()
    {
        if(animator != null)
        {
            animator.Update(Random.Range(0f, maxValue));
        }
	}
}
