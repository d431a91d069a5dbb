using UnityEngine;
using System.Collections.Generic;

using GARNOVO;

// A railings follower that moves around randomly, bouncing in the limits and obstacles
public class SlaughterSawTrap : Troop
{
    /// <summary>
    /// Each trap creates its own follower and railings object; both are released in OnDestroy.
    /// </summary>
    [Tooltip("Instantiated on the fly")]
    [SerializeField]
    protected RailingsFollower railingsFollowerPrefab;
    [Tooltip("Renders the path that the railings follower will follow")]
    [SerializeField]
    protected LineRenderer pathRenderer;
    [Tooltip("B_Show boolean flag will be set depending on the current status")]
    [SerializeField]
    protected Animator pathAnimator;
    [Tooltip("Layers where it bounces")]
    [SerializeField]
    protected LayerMask obstaclesLayerMask;

    /// <summary>
    /// Built at runtime from the plotted path and destroyed together with the trap.
    /// </summary>
    protected Railings railings;

    [Header("Timing and distances")]
    [Tooltip("Time before starting to plot the path")]
    public float secondsStopped = 5.0f;
    [Tooltip("Time showing the path to follow before showing it")]
    [SerializeField]
    protected float secondsShowingPath = 3.0f;
    [Tooltip("Maximun distance covered in a single strike")]
    public float maxDistance = 15.0f;
    [Tooltip("Maximun bounces covered in a single strike")]
    [SerializeField]
    protected int maxBounces = 8;

    // State
    protected List<Vector3> currentPath = new List<Vector3>();

    // Properties
    public RailingsFollower railingsFollower { get; protected set; }

    // Methods
    // Troop
    public override void Initialize()
    {
        // Create path the first time
        currentPath = RebuildPath(transform.position, Random.insideUnitCircle.normalized, maxDistance, maxBounces, obstaclesLayerMask);

        // Create the default railings if needed
        if (railings == null)
        {
            GameObject aux = new GameObject("SlaughterTrapRailings");
            railings = aux.AddComponent<Railings>();

            railings.UpdateWorldPoints(currentPath); // Use default points in the path instantiation
            railings.UpdateWorldPointsToLocalPoints();
        }

        if (railingsFollower == null && railingsFollowerPrefab != null)
        {
            // Instantiate the follower
            railingsFollower = GameObjectUtils.Instantiate<RailingsFollower>(railingsFollowerPrefab.gameObject);
            railingsFollower.transform.position = transform.position;

            // Set railings
            railingsFollower.railings = railings;

            // Subscribe to the events - REMEMBER to remove subscription in OnDestroy
            railingsFollower.endReachedListeners += OnEndReached;
        }

        // Runs last so the follower and railings exist before the base class starts the state
        // machine.
        base.Initialize();
    }

    protected override void OnDestroy()
    {
        if (railings != null)
        {
            Destroy(railings.gameObject);
        }

        if (railingsFollower != null)
        {
            railingsFollower.endReachedListeners -= OnEndReached;
            Destroy(railingsFollower.gameObject);
        }

        base.OnDestroy();
    }

    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);

        switch (troopState)
        {
            case TroopState.Idle:
                WaitAtStart();
                break;
            case TroopState.ShowingPath:
                ShowingPath();
                break;
            case TroopState.Attacking:
            case TroopState.Moving:
                Moving();
                break;
        }
    }

    // Specific states
    protected void WaitAtStart()
    {
        // The follower is frozen while the trap rests.
        if (changedState)
        {
            if (railingsFollower != null)
            {
                railingsFollower.enabled = false;
            }
        }
        if (timeInState > secondsStopped)
        {
            troopState = TroopState.ShowingPath;
        }
    }

    protected void ShowingPath()
    {
        // Only do this, in Atacking state
        if (shouldCleanUp)
        {
            if (pathAnimator != null)
            {
                pathAnimator.SetBool(HashedParameters.B_SHOW, false);
            }
            return;
        }

        // First time
        if (changedState)
        {
            lastStateCall = ShowingPath; // Used to restart the state if some event happens
                                         // but you want to repeat the state

            // Calculate new path in the proper direction
            currentPath = RebuildPath(railingsFollower.transform.position, Random.insideUnitCircle.normalized, maxDistance, maxBounces, obstaclesLayerMask);
            if (railings != null)
            {
                railings.UpdateWorldPoints(currentPath);
            }

            // Reset other things
            railingsFollower.MoveToStart();
            railingsFollower.enabled = false;

            // Show
            if (pathAnimator != null)
            {
                pathAnimator.SetBool(HashedParameters.B_SHOW, true);
            }
            UpdateLinePositions(pathRenderer, currentPath);
        }

        // Finish attacking
        if (timeInState > secondsShowingPath)
        {
            troopState = TroopState.Attacking;
        }
    }

    protected void Moving()
    {
        if (railingsFollower == null)
        {
            // Without a follower nothing can move, so the trap goes back to resting.
            troopState = TroopState.Idle;
            return;
        }

        // First time
        if(changedState)
        {
            // Restarts from the first point of the path that was shown.
            railingsFollower.MoveToStart();
            railingsFollower.enabled = true;
        }

        UpdatePathWithRailingsFollower(pathRenderer, railingsFollower);
    }

    // Utils
    protected void OnEndReached(RailingsFollower follower)
    {
        // The end of the path closes the strike and starts the rest time again.
        troopState = TroopState.Idle;
    }

    // State
    protected List<Vector3> RebuildPath(Vector3 startPosition, Vector3 initialDirection, float maxLength, int maxBounces, LayerMask obstaclesMask)
    {
        List<Vector3> path = new List<Vector3>(2);

        Vector3 currentPosition = startPosition;
        Vector2 currentDirection = initialDirection;

        float remainingLength = maxLength;
        int remainingBounces = maxBounces;

        // Stops when the length is used up or the bounce count reaches zero; a maxBounces of 0 or
        // less yields only the start point.
        while (remainingLength > 0.0f && remainingBounces > 0)
        {
            // Add new point
            path.Add(currentPosition);

            // Move as far as possible
            bool previousQueriesStartInColliders = Physics2D.queriesStartInColliders;
            // Without this, a ray starting just off a wall could hit that wall again at distance
            // zero.
            Physics2D.queriesStartInColliders = false;

            RaycastHit2D hit = Physics2D.Raycast(currentPosition, currentDirection, remainingLength, obstaclesMask.value);
            if (hit.collider != null)
            {
                // Bounce off
                currentDirection = Vector2.Reflect(currentDirection, hit.normal).normalized;
                // Moves the bounce point slightly off the surface so the next ray starts outside
                // the collider.
                hit.point += hit.normal * Physics2D.defaultContactOffset; // Same trick as in bounce shots
                --remainingBounces;
            }
            else // No more things to touch: keep going
            {
                // With nothing hit, the segment runs the full remaining length and ends the loop.
                hit.point = (Vector2)currentPosition + currentDirection * remainingLength;
                hit.distance = remainingLength;
            }

            Physics2D.queriesStartInColliders = previousQueriesStartInColliders;

            remainingLength -= hit.distance;
            currentPosition = hit.point;
        }

        // Add last position - whatever happened
        path.Add(currentPosition);

        return path;
    }

    protected void UpdateLinePositions(LineRenderer lineRenderer, List<Vector3> path)
    {
        if (lineRenderer == null) return;

        // First time: set number of points
        lineRenderer.positionCount = path.Count;

        // Every time
        path.Reverse(); // This way, will match the follower from the beginning to the end
        lineRenderer.SetPositions(path.ToArray());

        // The line is visible only while the trap is showing its path.
        lineRenderer.enabled = (troopState == TroopState.ShowingPath);
    }

    protected void UpdatePathWithRailingsFollower(LineRenderer lineRenderer, RailingsFollower railingsFollower)
    {
        if (lineRenderer == null) return;

        // Copy path from follower
        Vector3[] path = railingsFollower.path;
        // One slot for each point not yet reached plus one for the follower itself; for example 6
        // points at index 2 give 5 slots.
        int newCount = path.Length - railingsFollower.currentIndex + 1;
        lineRenderer.positionCount = newCount;

        // Written back to front so the follower's own position ends the line and the far path end
        // starts it.
        for (int i = railingsFollower.currentIndex, j = newCount - 2; i < path.Length; i++, j--)
        {
            lineRenderer.SetPosition(j, path[i]);
        }

        // Always at the last position the position of the sprite
        lineRenderer.SetPosition(newCount - 1, railingsFollower.transform.position);
    }
}
