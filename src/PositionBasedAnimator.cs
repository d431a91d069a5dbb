using UnityEngine;

public class PositionBasedAnimator : MonoBehaviour 
{
    [SerializeField]
    protected Animator animator;

	[Tooltip("Cannot be lower than 1")]
	[SerializeField]
	protected int numberOfOptions = 1;
	
	void Start()
    {
		if (animator != null)
		{
			if (numberOfOptions < 1)
			{
				numberOfOptions = 1;
			}

			Vector3 position = transform.position;
			// Get a semi-random combination of the position
			int randomChoice = Mathf.RoundToInt((position.x * 3.0f) + (position.y * 2f) + position.z);
			// Calculate the animator parameter
			float animatorParameter = (1 + (randomChoice % numberOfOptions)) / (float)numberOfOptions;
			// Update the animator
			animator.SetFloat(HashedParameters.F_RANDOM, animatorParameter);
		}

		// Destroy this script, as it's only needed once
		Destroy(this);
	}
}
