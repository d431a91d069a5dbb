using UnityEngine;

public static class ParticleSystemExtensions
{
    /// <summary>
    /// Turns the emission module on or off.
    /// </summary>
    public static void EnableEmission(this ParticleSystem particles, bool enabled)
    {
        ParticleSystem.EmissionModule emission = particles.emission;
        emission.enabled = enabled;
    }

    /// <summary>
    /// The emission rate, in particles per second.
    /// </summary>
    public static float GetEmissionRateOverTime(this ParticleSystem particles)
    {
        return particles.emission.rateOverTime.constantMax;
    }

    /// <summary>
    /// Sets a constant emission rate, in particles per second.
    /// </summary>
    public static void SetEmissionRateOverTime(this ParticleSystem particles, float rate)
    {
        ParticleSystem.EmissionModule emission = particles.emission;
        emission.rateOverTime = rate;
    }

    /// <summary>
    /// Sets the multiplier of the emission rate curve.
    /// </summary>
    public static void SetEmissionRateMultiplierOverTime(this ParticleSystem particles, float multiplier)
    {
        ParticleSystem.EmissionModule emission = particles.emission;
        emission.rateOverTimeMultiplier = multiplier;
    }

    /// <summary>
    /// The same setting: in Unity the rate multiplier is the multiplier of the rate curve.
    /// </summary>
    public static void SetEmissionCurveMultiplierOverTime(this ParticleSystem particles, float multiplier)
    {
        SetEmissionRateMultiplierOverTime(particles, multiplier);
    }
}
