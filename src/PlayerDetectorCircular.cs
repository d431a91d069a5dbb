using UnityEngine;

public class PlayerDetectorCircular : PlayerDetector 
{
	[Tooltip("Used to cap some of the coordinates (those set to 0), and avoid depth problems, if needed. To check full 3D, use Vector3.one")]
	[SerializeField] protected Vector3 vectorMultiplier = new Vector3(1f,1f,0f);
	
	/// <summary>
	/// Each axis becomes 0 or 1, so a component of 0.5 counts as 1.
	/// </summary>
	void Awake()
	{ // Cap all those values - you can't have 0.5 enabled or disabled, so players should not have those values either:
		vectorMultiplier.x = (vectorMultiplier.x > 0 ? 1f : 0f);
		vectorMultiplier.y = (vectorMultiplier.y > 0 ? 1f : 0f);
		vectorMultiplier.z = (vectorMultiplier.z > 0 ? 1f : 0f);
	}
	
	/// <summary>
	/// Each area is used as a circle: radius is half its width, centred on the area centre.
	/// </summary>
	protected override void DetectNow(PlayerActionManager player, bool detectedPreviously)
	{
		Vector3 targetPosition = player.transform.position;
		
		// Update the detection status here:
		for (int i = 0; i < localBounds.Length; i++)
		{
			Bounds currentBound = ConvertToBounds(localBounds[i]);
			
			// Axes set to 0 are ignored. Example: with (1,1,0), an offset of (3,4,9) gives
			// distance 5.
			Vector3 offset = Vector3.Scale(vectorMultiplier, (targetPosition - currentBound.center).Abs());
			float distance = offset.magnitude;

			// Detected within circular radius:
			if (distance <= currentBound.size.x * 0.5f)
			{
				// Prevent setting it at the wrong time, and the player has moved to another area:
				if (! detectedPreviously || lastPlayerDetected == null)
				    lastPlayerDetected = player;
				
				detectedNow.Add(player);
				break;
			}
		}
	}
}
