/*
 * Moves the main camera toward a fixed point or a followed Transform, easing its speed by how much
 * of the distance is left, and reports arrival through a delegate and a UnityEvent. GoTo,
 * GoToTarget and GoBackToStart set the goal and enable the component; Update then steps the camera
 * each frame and disables the component on arrival. Enabling suspends the
 * AdaptativeOrthographicCamera and can start an Intermission, and disabling undoes both only when
 * restoreCameraOnTargetReached is set. Goals are clamped to the adaptive camera's bounds, and Z
 * can be kept at the camera's starting depth.
 */
using UnityEngine;


//----------------------------------
public class FocusCamera : MonoBehaviour
{
    public delegate void FocusEvent(FocusCamera focus);

    /// <summary>
    /// Camera position captured by the latest GoTo or GoToTarget call; it supplies the preserved Z
    /// and is where GoBackToStart returns.
    /// </summary>
    protected Vector3 startingPosition;
    protected Vector3 mTargetPosition;

    [Tooltip("Stops the rest of the interactions?")]
    [SerializeField]
    protected bool useAsIntermission;
    /// <summary>
    /// Created in OnEnable only while it is null, so re-enabling mid-move never starts a second
    /// one; cleared in OnDisable only on a return trip.
    /// </summary>
    protected Intermission intermission;

    /// <summary>
    /// Invoked on arrival and by Cancel; FocusCameraOn uses it to destroy its temporary holder.
    /// </summary>
    public FocusCamera.FocusEvent reachedListeners;
    [SerializeField]
    protected UnityEngine.Events.UnityEvent reachedEvents;

    [SerializeField]
    protected float speed = 4;
    /// <summary>
    /// Between 0.8 and 1 of the distance covered, the factor falls from 1 to 0.1, slowing the final
    /// approach.
    /// </summary>
    [Tooltip("Factors the speed depending on the relative distance to the target")]
    [SerializeField]
    protected AnimationCurve speedOverDistanceCurve = new AnimationCurve(new Keyframe(0.8f, 1), new Keyframe(1, 0.1f));

    /// <summary>
    /// Only the Transform overloads write this field; Update applies it while following a target.
    /// </summary>
    protected bool preserveZ = true;

    /// <summary>
    /// Reciprocal of the camera-to-goal distance when targetPosition was last set, so distance
    /// times this is the fraction still left.
    /// </summary>
    protected float invTotalDistanceToTarget = 1f;

    public Transform target
    {
        get;
        protected set;
    }

    public Vector3 targetPosition
    {
        get
        {
            return mTargetPosition;
        }
        protected set
        {
            mTargetPosition = value;
            // Example: a goal 10 units away gives 0.1; a zero distance uses 1 to avoid dividing by
            // zero; with no camera the old value stays.
            if (camera != null)
            {
                float distance = Vector3.Distance(camera.transform.position, value);
                if (!Mathf.Approximately(distance, 0))
                {
                    invTotalDistanceToTarget = 1 / distance; 
                }
                else
                {
                    invTotalDistanceToTarget = 1;
                }
            }
        }
    }
        
    /// <summary>
    /// Only GoBackToStart sets this true; the Transform overloads set it false and GoTo(Vector3)
    /// leaves it unchanged.
    /// </summary>
    public bool restoreCameraOnTargetReached
    {
        get;
        set;
    }

    protected Camera camera;

    void Awake()
    {
        enabled = (camera != null);
        camera = Camera.main;
    }

    /// <summary>
    /// Disables the component again when there is no main camera, so Update never runs without one.
    /// </summary>
    void OnEnable()
    {
        if (camera == null)
        {
            camera = Camera.main;
            if (camera == null)
            {
                enabled = false;
            }
        }

        if (enabled)
        {
            if (useAsIntermission && intermission == null)
            {
                intermission = Intermission.StartIntermission(gameObject, false);
            }

            AdaptativeOrthographicCamera adaptativeCamera = AdaptativeOrthographicCamera.instance;
            if (adaptativeCamera != null)
            {
                adaptativeCamera.enabled = false;
            }
        }
    }

    /// <summary>
    /// After moves other than GoBackToStart the adaptive camera stays disabled until RestoreCamera
    /// or a later return trip.
    /// </summary>
    void OnDisable()
    {
        if (restoreCameraOnTargetReached)
        {
            if (intermission != null)
            {
                intermission.Stop();
                intermission = null;
            }

            AdaptativeOrthographicCamera adaptativeCamera = AdaptativeOrthographicCamera.instance;
            if (adaptativeCamera != null)
            {
                adaptativeCamera.enabled = true;
            }
        }
    }

    protected AdaptativeOrthographicCamera adaptativeCamera; 
    void Update()
    {
        // Following a Transform resets the goal every frame, so the distance ratio restarts from
        // the current distance and the curve is evaluated at 0.
        if (target != null)
        {
            Vector3 newPos = FilterWithAdaptativeCamera(target.position);
            if (preserveZ)
                newPos.z = startingPosition.z;
            targetPosition = newPos;
        }

        // A negative speed teleports the camera, so the check below finds it arrived in the same
        // frame.
        if (speed < 0 && camera != null)
            camera.transform.position = targetPosition;
        
        Vector3 currentPosition = camera.transform.position;
        float distance = Vector3.Distance(currentPosition, targetPosition);
        // Snaps exactly onto the goal, notifies both listener kinds and disables the component,
        // which runs OnDisable.
        if (distance < 0.001f)
        {            
            camera.transform.position = targetPosition;
            if (reachedListeners != null)
                reachedListeners(this);
            if (reachedEvents != null)
                reachedEvents.Invoke();
            enabled = false;
        }

        // Example: starting 10 units away (inverse 0.1), with 1 unit left the curve gets 0.9,
        // between its factors of 1 and 0.1; MoveTowards never overshoots the goal.
        float speedFactor = speedOverDistanceCurve.Evaluate(1f - distance * invTotalDistanceToTarget);
        camera.transform.position = Vector3.MoveTowards(currentPosition, targetPosition, speedFactor * speed * Time.deltaTime);        
    }

    /// <summary>
    /// The preserveZ parameter only affects this call and leaves the field unchanged; clearing
    /// target stops Update from overwriting the fixed goal.
    /// </summary>
    public void GoTo(Vector3 targetPosition_, bool preserveZ = true)
    {
        if (camera == null)
        {
            camera = Camera.main;
        }
        if (camera != null)
        {
            startingPosition = camera.transform.position;
        }

        targetPosition_ = FilterWithAdaptativeCamera(targetPosition_);

        target = null;
        if (preserveZ)
            targetPosition_.z = startingPosition.z;
        // Assigned after the camera is resolved so the setter can compute the distance ratio.
        targetPosition = targetPosition_;
        enabled = true; 
    }

    /// <summary>
    /// Update computes the goal from the Transform each frame, so none is set here.
    /// </summary>
    public void GoTo(Transform target_, bool preserveZ_ = true)
    {
        if (camera == null)
        {
            camera = Camera.main;
        }
        if (camera != null)
        {
            startingPosition = camera.transform.position;
        }

        target = target_;
        preserveZ = preserveZ_;

        restoreCameraOnTargetReached = false;

        enabled = true;
    }

    public void GoToTarget(Transform target_)
    {
        if (camera == null)
        {
            camera = Camera.main;
        }
        if (camera != null)
        {
            startingPosition = camera.transform.position;
        }

        target = target_;
        preserveZ = true;

        restoreCameraOnTargetReached = false;

        enabled = true;
    }

    /// <summary>
    /// Returns to where the latest GoTo began; arriving then runs OnDisable with restoration on.
    /// </summary>
    public void GoBackToStart()
    {
        target = null;
        targetPosition = startingPosition;
        restoreCameraOnTargetReached = true;
        enabled = true;
    }

    protected Vector3 FilterWithAdaptativeCamera(Vector3 position)
    {
        if (adaptativeCamera == null)
            adaptativeCamera = AdaptativeOrthographicCamera.instance;

        if (adaptativeCamera != null)
        {
            position = adaptativeCamera.LimitWorldPositionToBounds(position);            
        }

        return position;
    }

    /// <summary>
    /// Notifies reachedListeners as if the move had ended, then removes this component; Unity's ==
    /// treats a destroyed object as null.
    /// </summary>
    public void Cancel()
    {
        enabled = false;
        if (reachedListeners != null)
            reachedListeners(this);
        if (this != null)
            Destroy(this);
    }

    /// <summary>
    /// Without a holder a new GameObject is made and destroyed when the move ends or is cancelled;
    /// with one, the component stays on it.
    /// </summary>
    public static FocusCamera FocusCameraOn(Vector3 position, GameObject holder, float speed, bool preserveZ = true)
    {
        FocusCamera result = null;
        if (holder != null)
        {
            result = holder.AddComponent<FocusCamera>();
        }
        else
        {
            GameObject temp = new GameObject();
            result = temp.AddComponent<FocusCamera>();
            result.reachedListeners += (FocusCamera focus) =>
            {
                Object.Destroy(result.gameObject);
            };
        }

        result.speed = speed;
        result.GoTo(position, preserveZ);

        return result;
    }

    public static void RestoreCamera()
    {
        AdaptativeOrthographicCamera adaptativeCamera = AdaptativeOrthographicCamera.instance;
        if (adaptativeCamera == null)
        {
            return;
        }

        adaptativeCamera.enabled = true;
    }
}
