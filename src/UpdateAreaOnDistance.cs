/*
 * Keeps the game session's current city area in step with this object's position. It recomputes
 * the area only after the object has moved a set distance since the last recompute. With
 * waitForPlayers set, the session manager is picked up when a player joins on this same transform;
 * otherwise it is picked up on enable.
 */
using UnityEngine;

public class UpdateAreaOnDistance : MonoBehaviour 
{
	protected Vector3 lastPosition;
	protected GameSessionManager sessionManager;

	[SerializeField] protected float distanceBetweenUpdates = 0.5f;
	/// <summary>
	/// Squared threshold, derived in Awake so Update can compare squared distances without a square
	/// root; 0.5 gives 0.25.
	/// </summary>
	protected float sqrDistanceBetweenUpdates = 0.25f;

	[Tooltip("Should wait for players to join?")]
	[SerializeField] protected bool waitForPlayers = true;

	void Awake () 
	{
		sqrDistanceBetweenUpdates = distanceBetweenUpdates * distanceBetweenUpdates;
		if (waitForPlayers)
        	PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
	}

	void OnDestroy()
	{
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
	}

	void OnEnable() 
	{
		if (waitForPlayers)
			return;
		
		sessionManager = GameSessionManager.instance;

		UpdateCurrentArea(transform.position);
	}

	// Update is called once per frame
	void Update () 
	{
		Vector3 newPosition = transform.position;

		if (Vector3.SqrMagnitude(newPosition - lastPosition) < sqrDistanceBetweenUpdates)
			return;

		UpdateCurrentArea(newPosition);
	}

	protected void OnPlayerJoined(PlayerActionManager player)
	{
		if (player == null || player.transform != transform)
			return;

		sessionManager = GameSessionManager.instance;

		UpdateCurrentArea(transform.position);
	}

	protected void UpdateCurrentArea(Vector3 newPosition)
	{
		// Without a session manager lastPosition is left unchanged, so Update keeps calling this
		// every frame once the object is past the threshold.
		if (sessionManager == null)
			return;
		
		sessionManager.currentCityArea = sessionManager.AreaIDForPosition(newPosition);

		lastPosition = newPosition;
	}
}
