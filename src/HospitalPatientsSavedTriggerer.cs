/*
 * After each rescue, this checks the rules' rescuedCount against rangeToTrigger and calls Act when
 * the count falls inside it. It subscribes to patientSavedListeners in Start, only when the
 * current level rules are HospitalLevelRules.
 */
using GARNOVO;
using UnityEngine;

/// <summary>
/// Executes an action when the current number of patients saved falls inside the defined range
/// </summary>
public class HospitalPatientsSavedTriggerer : ActionTriggerer
{
    [Tooltip("If set to false, it will be triggered each time a patient is saved and the count remains inside the range ")]
    [SerializeField]
    protected bool triggerOncePerRange = true;

    [SerializeField]
    protected NumericPair rangeToTrigger;

    /// <summary>
    /// Once set, this is never cleared, so a once-only trigger fires a single time for the whole
    /// level.
    /// </summary>
    private bool triggered;
    private HospitalLevelRules rules;

    private void Start()
    {
        if (LevelManager.instanceAvailable)
        {
            rules = LevelManager.instance.levelRules as HospitalLevelRules;
            if (rules != null) rules.patientSavedListeners += OnPatientSaved;
        }
    }

    private void OnDestroy()
    {
        if (rules != null) rules.patientSavedListeners -= OnPatientSaved;
    }

    private void OnPatientSaved(HospitalLevelRules rules, NPCVictim patient)
    {
        if (!triggered && rangeToTrigger.IsValueInside(rules.rescuedCount))
        {
            Act();
            // When triggerOncePerRange is false this stays false, so Act runs on every rescue
            // while the count is in range.
            triggered = triggerOncePerRange;
        }
    }
}
