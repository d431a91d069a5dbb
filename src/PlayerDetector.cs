using UnityEngine;
using System.Collections.Generic;

public class PlayerDetector : MonoBehaviour 
{
	[System.Serializable]
	public struct LocalBounds
	{
		public Vector3 topLeft;
		public Vector3 bottomRight;
	}

	public delegate void PlayersDetectedEvent(PlayerDetector detector);
	public PlayersDetectedEvent listeners;

	// Area are presented as positions in local space:
	public LocalBounds[] localBounds = new LocalBounds[0];
	// This is used to store which players are detected:
	public HashSet<PlayerActionManager> playersDetected = new HashSet<PlayerActionManager>();
	// This is used as an internal buffer only to check which players have entered / exited the detection area:
	protected HashSet<PlayerActionManager> detectedNow = new HashSet<PlayerActionManager>();
	
	// Are any players detected?
	public bool arePlayersDetected
	{
		get {
		    // With triggerWithAllPlayersOnly set, some players inside is not enough: all must be,
		    // e.g. 1 of 2 gives false.
		    return (!triggerWithAllPlayersOnly && playersDetected.Count > 0) 
		        || (triggerWithAllPlayersOnly && allPlayersDetected);
		}
	}

	// How many players are detected?
	public int numberOfPlayersDetected
	{
		get { return playersDetected.Count; }
	}

	// Are all players currently detected?
	public bool allPlayersDetected
	{
		// Dead players are never added when onlyPlayersAlive is set, so this is then false while
		// any player is dead.
		get { return playersDetected.Count == PlayerActionManager.GetPlayers().Length; }
	}

	// Obtain the last player detected - useful when the class using this expects a single player:
	public PlayerActionManager lastPlayerDetected { get; protected set; }

	// Is this class only concerned about players alive?
	public bool onlyPlayersAlive;
	// Should this object detect only when all players are inside? Useful for things like exiting a level:
	public bool triggerWithAllPlayersOnly;

	protected bool checkedThisFrame;
	
	/// <summary>
	/// checkedThisFrame is reset first so the enable check always runs, even after an earlier check
	/// in the same frame.
	/// </summary>
	private void OnEnable()
	{
		checkedThisFrame = false;
		CheckTargets();
	}

	private void Update()
	{
		CheckTargets();
	}
	
	public bool PlayersInside()
	{
		// Cleared so that the player found by this check becomes the last player detected.
		lastPlayerDetected = null;
		checkedThisFrame = false;
		CheckTargets();

		return arePlayersDetected;
	}

	protected void CheckTargets(bool forceUpdate = false)
	{
		// Update, OnEnable and PlayersInside can all call this in one frame; only the first call
		// does the work until LateUpdate clears the flag.
		if (checkedThisFrame && ! forceUpdate)
			return;

		checkedThisFrame = true;

		// This is optimized to avoid updating listeners if players have not changed anything.
		bool hasChanged = false;
		PlayerActionManager[] players = PlayerActionManager.GetPlayers();
		int currentCountOfPlayersDetected = playersDetected.Count;

		// Avoid clearing unnecessarily:
		if (detectedNow.Count > 0)
			detectedNow.Clear();

		// A still-detected last player is cleared so that DetectNow can assign a player again this
		// frame.
		if (playersDetected.Contains(lastPlayerDetected))
			lastPlayerDetected = null;

		for (int i = 0; i < players.Length; i++)
		{
			PlayerActionManager player = players[i];
			bool detectedPreviously = playersDetected.Contains (player);
			
			// Players killed can't be detected, so it either wasn't detected and is dead, or it was detected before and you should move onwards:
			if (onlyPlayersAlive && (player.damageable == null || player.damageable.isDead))
			{
				// A dead player is left out of detectedNow, so one detected before has to count as
				// a change.
				if (detectedPreviously) 
				    hasChanged = true;

				continue;
			}

			DetectNow(player, detectedPreviously);

			// Only set change if none has happened yet:
			if (!hasChanged) 
			    hasChanged = detectedPreviously != detectedNow.Contains(player);
		}

		// Sometimes the order of updates leads to everything is same, but number of people detected has changed - check the sizes:
		if (!hasChanged && currentCountOfPlayersDetected != detectedNow.Count && !playersDetected.SetEquals(detectedNow))
		    hasChanged = true;

		// Listeners are only called when the detected set changed, unless forceUpdate is set.
		if (!hasChanged && ! forceUpdate)
		    return;

		// playersDetected is compared against during the loop, so it is only replaced after the
		// loop has finished.
		playersDetected.Clear();
		playersDetected.UnionWith(detectedNow);

		// Notify listeners if any:
		if (listeners != null)
			listeners (this);
	}

	private void LateUpdate()
	{
		checkedThisFrame = false;
	}

	/// <summary>
	/// A player is detected when its world position lies inside any area. The first area that
	/// matches wins.
	/// </summary>
	protected virtual void DetectNow(PlayerActionManager player, bool detectedPreviously)
	{
		Vector3 targetPosition = player.transform.position;

		// Update the detection status here:
		for (int i = 0; i < localBounds.Length; i++)
		{
			if (ConvertToBounds(localBounds[i]).Contains(targetPosition))
			{
				// Prevent setting it at the wrong time, and the player has moved to another area:
				if (!detectedPreviously || lastPlayerDetected == null)
				    lastPlayerDetected = player;

				detectedNow.Add(player);
				break;
			}
		}
	}

	public Bounds ConvertToBounds(LocalBounds localBounds)
	{ // Turn this into a real bounds, in world space:
		Vector3 bottomRight = localBounds.bottomRight;
		Vector3 topLeft = localBounds.topLeft;

		// The centre is the local midpoint, rotated into world space. Scale is not applied, and
		// corner order only affects the sign of the size, which is then made positive. Example:
		// corners (-1,1) and (1,-1) give centre (0,0) and size (2,2).
		Bounds bounds = new Bounds(transform.position + transform.TransformDirection(0.5f * (bottomRight + topLeft)), topLeft - bottomRight);

		bounds.size = new Vector3(Mathf.Abs(bounds.size.x), Mathf.Abs(bounds.size.y), Mathf.Abs(bounds.size.z));
		return bounds;
	}
	
	public Bounds GetBoundsForFirstArea()
	{
		if (localBounds.Length > 0)
		    return ConvertToBounds(localBounds[0]);

		// With no areas, this returns a zero-size bounds at the origin.
		return new Bounds();
	}

	/// <summary>
	/// Only x and y of the result are set; z is 0.
	/// </summary>
	public LocalBounds ConvertToLocalBounds(Bounds bounds)
	{ // Turn a bona fide bounds into a localBounds - especially useful with other aspects of our api that use bounds, and therefore are representable in world space:
		LocalBounds local;
		Vector3 preBottomRight = transform.InverseTransformPoint(bounds.min);
		Vector3 preTopLeft = transform.InverseTransformPoint(bounds.max);
		local.bottomRight = new Vector3(preTopLeft.x, preBottomRight.y);
		local.topLeft = new Vector3(preBottomRight.x, preTopLeft.y);
		return local;
	}
}
