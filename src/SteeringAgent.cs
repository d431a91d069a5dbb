/*
 * Moves its transform each frame by adding its steering algorithm's acceleration into a velocity
 * capped by maxAcceleration and maxSpeed. The time step is scaled by timeScale and by
 * updateFactor, which other components may lower and which returns to 1 after each update. Stop
 * and Play toggle both the stopped flag and the enabled state, and a stopped agent also disables
 * itself on its next update. Subclasses override GetMovement, UpdatePosition and FaceDirection to
 * change the input, the motion and the orientation.
 */
using UnityEngine;

public class SteeringAgent : MonoBehaviour
{
    public static readonly Vector2 V2_ZERO = Vector2.zero;
    public static readonly Vector3 V3_ZERO = Vector3.zero;

    [HideInInspector]
    public Vector3 velocity;
    public ISteeringAlgorithm steeringAlgorithm;
    public bool useY, inverseFacingDirection;
    public float maxSpeed = 5f, maxAcceleration = 5f;
    protected bool mIsStopped = true;
    public bool faceMovementDirection = true; 
    public float facingSpeed = 3f;
    protected float mTimeScale = 1f,  mUpdateFactor = 1f;

    public virtual bool isStopped {
        get { return mIsStopped; }

        protected set{ if(mIsStopped != value) { mIsStopped = value; } }
    }

    public float timeScale {
        get {
            return mTimeScale;
        }
        
        set { mTimeScale = value; }
    }

    public float updateFactor {
        get {
            return mUpdateFactor;
        }
        set { mUpdateFactor = value; }
    }

    void Update()
    {
        if(isStopped)
        {
            enabled = false;
            return;
        }

        // For example, a frame time of 0.02 with timeScale 1 and updateFactor 0.5 gives a step of
        // 0.01.
        float deltaTime = (Time.deltaTime * timeScale) * updateFactor;

        Vector3 movement = GetMovement();

        if(movement.sqrMagnitude != 0)
        {
            float magnitude = movement.magnitude;
            movement = movement.normalized * magnitude;

            // Acceleration is capped in length: a request of length 10 with maxAcceleration 5
            // becomes length 5 in the same direction.
            if(magnitude > maxAcceleration)
            {
                movement = movement.normalized * maxAcceleration;
            }
            
            velocity += movement * deltaTime;

            if(!useY)
            {
                // Without useY, vertical velocity is dropped, keeping motion on the horizontal
                // plane.
                velocity.y = 0;
            }

            if(velocity.sqrMagnitude > maxSpeed * maxSpeed)
            {
                velocity.Normalize();
                velocity *= maxSpeed;
            }
        }

        // Position updates even with zero steering, so the agent coasts at its current velocity.
        UpdatePosition(velocity * deltaTime);
        
        // Resetting here means a factor applied by another component affects only this one update.
        updateFactor = 1f;
    }

    protected virtual void UpdatePosition(Vector3 amount)
    {
        transform.Translate(amount, Space.World);

        if(faceMovementDirection && velocity != V3_ZERO)
        {
            FaceDirection(velocity.normalized);
        }
    }

    protected virtual Vector3 GetMovement()
    {
        return steeringAlgorithm.LinearSteering(this);
    }

    public virtual void FaceDirection(Vector3 directionNormalized)
    {
        if(inverseFacingDirection)
        {
            directionNormalized = -directionNormalized;
        }

        Vector3 direction = Quaternion.LookRotation(directionNormalized).eulerAngles;

        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(direction), Time.deltaTime * timeScale * facingSpeed);
    }

    public void Stop()
    {
        isStopped = true;
        enabled = false;
        velocity = V3_ZERO;
    }

    public void Play()
    {
        isStopped = false;
        enabled = true;
    }

    public void StopFacingDirection ()
    {
        faceMovementDirection = false;
    }

    public void ResumeFacingDirection()
    {
        faceMovementDirection = true;
    }
}
