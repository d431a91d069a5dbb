/*
 * Cycles platform prefabs in shuffled order, one per difficulty stage. CreateNext spawns the next
 * platform at the insertion point, and Update slides it to the target while the previous platform
 * slides back. Update disables the component once both have arrived. That fires OnDisable, which
 * destroys the old platform and re-enables the new platform's RailingsFollowers; they stay
 * disabled while it moves.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO;

public class PlatformsSwitcher : MonoBehaviour {

	[TooltipAttribute("Prefabs will be created here")]
	[SerializeField]
	protected Transform insertionTransform = null;

	[TooltipAttribute("And then moved here")]
	[SerializeField]
	protected Transform targetTransform = null;

	/// <summary>
	/// Bag of prefabs not yet used this round. It is refilled and reshuffled when empty, so each
	/// prefab appears once per round.
	/// </summary>
	protected List<GameObject> shuffledPrefabs;

	[SerializeField]
	protected GameObject[] prefabs = new GameObject[0];

	[SerializeField]
	protected float transformsSpeed = 4.0f;

	protected Transform previousTransform;
	protected Transform currentTransform;
	protected RailingsFollower[] currentFollowers;

	private void Start()
	{
		shuffledPrefabs = new List<GameObject>(prefabs);
		shuffledPrefabs.Shuffle();

		CreateNext();

		LevelDifficultyController.stageListeners += OnStageStarted;
	}

	private void OnDestroy()
	{
		LevelDifficultyController.stageListeners -= OnStageStarted;
	}

	private void OnDisable()
	{
		// If we happend to be in transition, skip to the end and destroy the previous prefab to avoid race conditions
		if (previousTransform != null)
		{
			Destroy(previousTransform.gameObject);
			previousTransform = null;
		}

		if (currentFollowers != null)
		{
			for (int i = 0; i < currentFollowers.Length; ++i)
			{
				var follower = currentFollowers[i];
				if (follower == null) continue;

				follower.UpdatePath(true);
				follower.enabled = true;
			}
		}
	}

	private void Update()
	{
		bool finished = true;

		if (currentTransform != null)
		{
			// Because && short-circuits, the previous platform only starts moving back once the
			// current one has arrived.
			finished = finished && MoveTo(currentTransform, targetTransform == null ? transform.position : targetTransform.position);
		}

		if (previousTransform != null)
		{
			finished = finished && MoveTo(previousTransform, insertionTransform == null ? transform.position : insertionTransform.position);
		}

		enabled = !finished;
	}

	protected bool MoveTo(Transform objectTransform, Vector3 targetPosition)
	{
		var currentPosition = objectTransform.position;
		currentPosition = Vector3.MoveTowards(currentPosition, targetPosition, transformsSpeed * InGameTime.deltaTime);
		objectTransform.position = currentPosition;
		// Arrival is tested on the squared distance, so a platform counts as arrived within about
		// 0.03 units. At speed 4 and a 0.02 s frame, a platform moves 0.08 units per step.
		return Vector3.SqrMagnitude(currentPosition - targetPosition) < 0.001f;
	}

	private void OnStageStarted(LevelDifficultyController difficultyController, int newStage)
	{
		CreateNext();
	}

	protected void CreateNext()
	{
		// Re-enabling the component lets Update run the new transition.
		enabled = true;

		if (shuffledPrefabs.Count == 0)
		{
			if (prefabs.Length == 0) return;

			shuffledPrefabs.AddRange(prefabs);
			shuffledPrefabs.Shuffle();
		}

		var prefab = shuffledPrefabs[0];
		shuffledPrefabs.RemoveAt(0);

		var nextTransform = GameObjectUtils.Instantiate(prefab, true, null);

		// The outgoing platform becomes the previous one, and its followers are disabled for the
		// slide out.
		previousTransform = currentTransform;
		if (currentFollowers != null)
		{
			for (int i = 0; i < currentFollowers.Length; ++i)
			{
				var follower = currentFollowers[i];
				if (follower == null) continue;

				follower.enabled = false;
			}
		}

		currentTransform = nextTransform.transform;
		currentFollowers = currentTransform.gameObject.GetComponentsInChildren<RailingsFollower>();
		for (int i = 0; i < currentFollowers.Length; ++i)
		{
			var follower = currentFollowers[i];
			if (follower == null) continue;

			follower.UpdatePath(true);
			// Followers are reset to their start and kept disabled until the slide-in finishes and
			// OnDisable enables them.
			follower.MoveToStart(false);
			follower.enabled = false;
		}
		currentTransform.position = insertionTransform == null ? transform.position : insertionTransform.position;
	}
}
