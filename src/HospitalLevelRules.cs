/*
 * Keeps the list of hospital victims for a level and decides victory or loss from the rescued and
 * dead fractions of that list. HospitalPatientRoom registers victims through OnVictimCreated,
 * which subscribes to each victim's damageable so that deaths reach OnVictimDead.
 * HospitalPatientSafeZone reports rescues through OnVictimSaved. Each rescue or death raises the
 * matching PatientEvent and then re-checks the win and loss conditions. LoadDifficultyLevel raises
 * the required rescue ratio and the victim count, and passes the count to the gameplay decorator.
 */
using System.Collections.Generic;
using UnityEngine;

public class HospitalLevelRules : LevelRules
{
    public delegate void PatientEvent(HospitalLevelRules rules, NPCVictim patient);

    /// --------- INSPECTOR EXPOSED FIELDS ---------
    [Tooltip("Number of victims that should appear at the level")]
    public int numberOfVictims = 5;

    public PatientEvent patientSavedListeners;
    public PatientEvent patientDeadListeners;

    [Header("Hospital specific")]
    [Tooltip("Modified depending on the current level, to add more bombs or modify the time per bomb")]
    [SerializeField]
    protected HospitalGameplayDecorator gameplayDecorator;

    [Tooltip("Ratio of sick dudes rescued to succeed")]
    public float victimsRescuedRatioForSuccess = 0.5f;

    [Header("Difficulty progression")]
    [SerializeField]
    protected float additionalRescueRatioNeededPerLevel = 0.05f;

    [SerializeField]
    protected float additionalVictimsPerLevel = 1;

    [HideInInspector]
    public List<NPCVictim> victims = new List<NPCVictim>(5);

    public int rescuedCount { get; protected set; }
    public int missedCount { get; protected set; }

    public float currentRescueRatio
    {
        get
        {
            // With no victims registered the ratio is 0, which avoids a division by zero.
            return (victims.Count == 0) ? 0 : (float)rescuedCount / (float)victims.Count;
        }
    }

    public int totalVictims { get { return victims.Count; } }

    protected override void OnDestroy()
    {
        Unsubscribe();
        base.OnDestroy();
    }

    public void OnVictimCreated(NPCVictim victim)
    {
        if (victim == null) return;

        // A victim registered twice is ignored, so its damage listener is never added twice.
        if (!victims.Contains(victim))
        {
            victims.Add(victim);

            if(victim.victimDamageable != null)
                victim.victimDamageable.listeners += OnVictimDead;
        }
    }

    // detect when a victim gets killed
    private void OnVictimDead(Damageable damaged)
    {
        for (int v = 0; v < victims.Count; ++v)
        {
            NPCVictim v2 = victims[v];

            // Victims are matched by transform. Damage to an unregistered object only removes the
            // listener below.
            if (damaged.transform == v2.transform)
            {
                if (patientDeadListeners != null) patientDeadListeners(this, v2);
                // Each victim adds to missedCount once, because the listener is removed right
                // after.
                missedCount++;
                CheckConditions();
                break;
            }
        }

        // remove listener in any case, as there is no need no check anymore for that victim
        damaged.listeners -= OnVictimDead;
    }

    public void OnVictimSaved(NPCVictim victim)
    {
        // Nothing here checks for repeats; the safe zone's IsSafe check is what keeps a patient
        // from counting twice.
        rescuedCount++;
        if (patientSavedListeners != null) patientSavedListeners(this, victim);
        CheckConditions();
    }

    protected override void LoadDifficultyLevel(int level)
    {
        base.LoadDifficultyLevel(level);

        // Example: at level 2 with 0.05 per level the required ratio goes from 0.5 to 0.6; it is
        // kept at or below 1.
        victimsRescuedRatioForSuccess += additionalRescueRatioNeededPerLevel * level;
        victimsRescuedRatioForSuccess = Mathf.Min(victimsRescuedRatioForSuccess, 1.0f);
        // These add to the fields' current values. For example, level 2 with 1 extra victim per
        // level turns 5 victims into 7.
        numberOfVictims += Mathf.RoundToInt(level * additionalVictimsPerLevel);

        if (gameplayDecorator != null)
        {
            gameplayDecorator.numberOfVictims = numberOfVictims;
        }
    }

    protected void CheckConditions()
    {
        if (victims.Count == 0) return;

        // Each victim is worth this fraction of the total, for example 0.25 with 4 victims.
        float ropBobFactor = 1.0f / victims.Count;

        // With 4 victims and a ratio of 0.5, 2 rescues (0.5 >= 0.5) win, while a loss needs a
        // missed fraction above 0.5, that is 3 deaths. Victory is checked first.
        if (ropBobFactor * rescuedCount >= victimsRescuedRatioForSuccess)
            NotifyVictory();
        else if (ropBobFactor * missedCount > (1.0f - victimsRescuedRatioForSuccess)) OnLoss(LevelManager.CompletionType.MISSION_MISSED);
    }

    protected void Unsubscribe()
    {
        for (int v = 0; v < victims.Count; ++v)
        {
            NPCVictim victim = victims[v];

            // Victims destroyed in the meantime, or with no damageable, are skipped.
            if (victim == null || victim.victimDamageable == null) continue;

            victim.victimDamageable.listeners -= OnVictimDead;
        }
    }
}
