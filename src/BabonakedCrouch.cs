using UnityEngine;

/// <summary>
/// Allows for the NPC to crouch/stand up by changing enabled state of the colliders.
/// </summary>
public class BabonakedCrouch : MonoBehaviour
{
	public Collider2D colliderIdle;
	public Collider2D colliderCrouch;
	public Animator animator;

	/// <summary>
	/// At a blend of 0.5 or more the NPC still counts as crouched, so the idle colliders are not
	/// restored.
	/// </summary>
	public void Idle()
	{
		if(animator != null && animator.GetFloat(HashedParameters.BLEND_IDLE) >= 0.5f)
		{
			return;
		}

		Restore();
	}

	public void Crouch()
	{
		// The crouch collider is switched on only once the idle blend has reached 0.5.
		if(animator != null && animator.GetFloat(HashedParameters.BLEND_IDLE) < 0.5f)
		{
			return;
		}

		if(colliderIdle != null)
		{
			colliderIdle.enabled = false;
		}
		if(colliderCrouch != null)
		{
			colliderCrouch.enabled = true;
		}
	}

	/// <summary>
	/// Exactly one of the two colliders is left enabled.
	/// </summary>
	public void Restore()
	{
		if(colliderIdle != null)
		{
			colliderIdle.enabled = true;
		}
		if(colliderCrouch != null)
		{
			colliderCrouch.enabled = false;
		}
	}
}
