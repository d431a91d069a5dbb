/*
 * Holds an area range detector but adds no steering, so it returns the base zero vectors.
 */
using UnityEngine;

public class SteeringAreaAvoidance : ISteeringAlgorithm
{
    public AreaRangeDetector rangeDetector;
}
