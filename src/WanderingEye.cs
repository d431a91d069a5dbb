/// <summary>
/// Troop that drifts between random positions and watches a 2D vision cone. When a player is in
/// view it faces them, charges its weapon while narrowing the cone, and fires once charged.
/// Initialize starts two coroutines sharing state: InternalBehaviour picks or drops the target and
/// sets shouldCharge through SetupAttack and StopAttack, while ChargeBeam reads shouldCharge to
/// charge, fire and widen the cone again.
/// </summary>
public class WanderingEye : Troop {
    public VisibilityCaster2D fovCaster;
    public UnityEngine.LayerMask visibilityMask;

    protected LookAtPosition lookAtPosition;

    public float maxSecondsToMove = 10f;
    public float secondsBetweenMovements = 1.5f;

    protected UnityEngine.Transform currentTarget;

    protected bool shouldCharge;

    [UnityEngine.HideInInspector]
    [UnityEngine.SerializeField]
    protected float mFieldOfView = 90f;
    protected float initialFieldOfView = 90f;
    public float minFieldOfView = 15f;

    [UnityEngine.HideInInspector]
    [UnityEngine.SerializeField]
    protected float mViewDistance = 15f;

    public UnityEngine.Vector3 visibilityOrigin = UnityEngine.Vector2.zero;

    public float attackLockTime = 0.5f;

    /// <summary>
    /// Writing through this property keeps fovCaster's cone in step with the angle CanSee tests;
    /// viewDistance below does the same for range.
    /// </summary>
    public float fieldOfView {
        get => mFieldOfView;
        set {
            mFieldOfView = value;
            if(fovCaster != null) fovCaster.fieldOfView = value;
        }
    }

    public float viewDistance {
        get => mViewDistance;
        set {
            mViewDistance = value;
            if(fovCaster != null) fovCaster.distance = value;
        }
    }

    protected override void Start() {
        base.Start();

        // Taken after base.Start so Initialize can restore the full angle after a charge has
        // narrowed it.
        initialFieldOfView = fieldOfView;

        lookAtPosition = GetComponent<LookAtPosition>();
        lookAtPosition.rotateOnXYOnly = true;
    }

    public override  void Initialize() {
        base.Initialize();
        fieldOfView = initialFieldOfView;

        StartCoroutine(InternalBehaviour());
        StartCoroutine(ChargeBeam());
    }

    protected System.Collections.IEnumerator InternalBehaviour() {
        GoToRandomTargetPosition();

        if(seek != null) {
            // Started by name so OnTargetPositionReached can stop and restart instances of itself
            // by name.
            seek.callOnArrive = () => StartCoroutine("OnTargetPositionReached");
        }

        while(true) {
            // Each frame a lost target drops the attack, and SetupAttack searches again for the
            // closest visible player, ignoring its arguments. While a target is held, the loop
            // waits 3 seconds between checks.
            if(!CanSee(currentTarget)) {
                StopAttack();
                
                SetupAttack(null, 0);
            }

            if(currentTarget == null) {
                ContinueMoving(true);

                if(lookAtPosition != null) lookAtPosition.target = transform.position + agent.velocity;
            }
            else yield return Yielders.Seconds(3.0f);

            yield return null;
        }
    }

    protected override void StopAttack() {
        base.StopAttack();

        if(seek != null) seek.target = null;

        shouldCharge = false;

        if(lookAtPosition != null) lookAtPosition.targetTransform = null;
    }

    protected override void SetupAttack(Damageable[] targets, int targetsDetected) {
        currentTarget = ClosestPlayerVisible();
        if(currentTarget == null) return;

        if(seek != null) seek.target = transform;

        shouldCharge = true;
        
        if(lookAtPosition != null) lookAtPosition.targetTransform = currentTarget;
    }

    protected System.Collections.IEnumerator OnTargetPositionReached() {
        // Waits secondsBetweenMovements give or take 10% (1.5 gives 1.35 to 1.65 s), then moves
        // on. After maxSecondsToMove it restarts itself, so a new destination is picked even if
        // arrival never fires.
        yield return Yielders.Seconds(UnityEngine.Random.Range(secondsBetweenMovements*0.9f, secondsBetweenMovements*1.1f));

        GoToRandomTargetPosition();

        yield return Yielders.Seconds(maxSecondsToMove);

        StopCoroutine("OnTargetPositionReached");
        StartCoroutine("OnTargetPositionReached");
    }

    protected System.Collections.IEnumerator ChargeBeam() {
        // keepCharging latches shouldCharge: once charging starts it goes on until a shot fires,
        // and only then stops if the target is gone.
        bool keepCharging = shouldCharge;

        while(true) {
            if(keepCharging) {
                if(weapon.ready) {
                    weapon.chargeTime += InGameTime.deltaTime * army.timeScale;
                    
                    // The cone narrows with the charge: initial 90, minimum 15 and chargeRatio 0.5
                    // give 52.5 degrees.
                    fieldOfView = UnityEngine.Mathf.Lerp(initialFieldOfView, minFieldOfView, weapon.chargeRatio);

                    if(weapon.isCharged) {
                        // Charge and cone stay frozen for attackLockTime before the shot.
                        yield return Yielders.Seconds(attackLockTime);

                        weapon.Attack(weapon.timeToCharge);

                        weapon.chargeTime = 0;
                        
                        if(!shouldCharge)
                            keepCharging = false;
                    }
                }
            }
            else {
                keepCharging = shouldCharge;
                
                weapon.chargeTime = 0f;

                // When idle, the charge is reset and the cone eases back toward its initial angle
                // each frame.
                fieldOfView = UnityEngine.Mathf.Lerp(fieldOfView, initialFieldOfView, InGameTime.deltaTime * army.timeScale);
            }

            yield return null;
        }
    }

    protected UnityEngine.Transform ClosestPlayerVisible() {
        // Checks all the players
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();

        UnityEngine.Transform result = null;
        float closestDistanceSqr = float.MaxValue;

        // Finds the closest visible player to this troop
        for(int i = 0; i < players.Length; ++i) {
            UnityEngine.Transform t = players[i].transform;
            if(!CanSee(t)) continue;

            float distance = UnityEngine.Vector3.Distance(t.position, transform.position);
            if(distance < closestDistanceSqr) {
                result = t;

                closestDistanceSqr = distance;
            }
        }

        return result;
    }

    public bool CanSee(UnityEngine.Transform target) {
        if(target == null) return false;

        UnityEngine.Vector3 direction = target.transform.position-transform.position;

        // The target must be within viewDistance and within half the field of view of
        // transform.right (45 degrees for 90). Then a 2D ray from visibilityOrigin over
        // visibilityMask must hit the target's own transform first, so anything in between hides
        // it.
        if(direction.magnitude > viewDistance) return false;

        if(UnityEngine.Mathf.Abs(UnityEngine.Vector3.Angle(transform.right, direction)) < fieldOfView*0.5f) {
            UnityEngine.Vector3 origin = transform.TransformPoint(visibilityOrigin);

            UnityEngine.RaycastHit2D raycast = UnityEngine.Physics2D.Raycast(origin, direction, viewDistance, visibilityMask.value);

            return raycast.transform == target;
        }

        return false;
    }
}
