/*
 * Base steering behaviour whose 3D linear, 2D linear and angular steering all return shared zero
 * vectors unless overridden; agents treat the linear result as an acceleration.
 */
using UnityEngine;

public class ISteeringAlgorithm : MonoBehaviour
{
    public static readonly Vector2 V2_ZERO = Vector2.zero;
    public static readonly Vector3 V3_ZERO = Vector3.zero;

    public virtual Vector3 LinearSteering(SteeringAgent agent)
    {
        return V3_ZERO;
    }

    public virtual Vector2 LinearSteering2D(SteeringAgent2D agent)
    {
        return V2_ZERO;
    }

    public virtual Vector3 getAngularSteering(SteeringAgent agent)
    {
        return V3_ZERO;
    }
}
