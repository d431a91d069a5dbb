/*
 * Turns a 2D rigidbody's speed into a value on one parameter of an audio event. Awake prepares the
 * event and a speed scale, OnEnable and OnDisable start and stop the sound, and Update sends the
 * scaled speed each frame.
 */
using GARNOVO;
using UnityEngine;

public class PlaySoundWithSpeed : MonoBehaviour
{
    [SerializeField]
    protected Rigidbody2D rigidbody;

    [SerializeField]
    protected float minSpeed;

    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper audioEvent;

    [SerializeField]
    protected string parameterName;
    protected GARNOVO.FMODExtensions.FMODParameterWrapper parameter;    

    [SerializeField]
    protected bool trackPosition = true;

    [SerializeField]
    protected float maxSpeed = 5f;

    protected float invSpeedRange = -1f;

    private void Awake()
    {
        audioEvent.Initialize(transform);

        if (audioEvent != null)
        {
            parameter = audioEvent.GetParameter(parameterName);
        }

        // When minSpeed equals maxSpeed the factor stays 0, so the parameter is always set to 0.
        invSpeedRange = (maxSpeed - minSpeed);
        if (invSpeedRange != 0f)
        {
            invSpeedRange = 1f / invSpeedRange;
        }
    }

    private void OnEnable()
    {
        if (audioEvent != null)
        {
            audioEvent.Start(false);
        }
    }

    private void OnDisable()
    {
        if (audioEvent != null)
        {
            audioEvent.Stop();
        }
    }

    private void Update()
    {
        if (audioEvent == null)
        {
            return;
        }

        if (trackPosition)
        {
            audioEvent.UpdatePosition();
        }

        if(rigidbody != null && parameter != null)
        {
            // The value is not clamped here: min 1 and max 5 give a factor of 0.25, so speed 3
            // sends 0.5 and speed 9 sends 2.
            parameter.SetValue((rigidbody.velocity.magnitude - minSpeed) * invSpeedRange);
        }
    }
}
