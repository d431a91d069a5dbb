/*
 * Marks patients as safe when the detector reports them inside its area, and reports each rescue
 * to the hospital rules. Start subscribes to the detector and shows the bounds of its first area
 * through the zone plotter.
 */
using UnityEngine;

public class HospitalPatientSafeZone : MonoBehaviour
{
    [SerializeField]
    protected TargetsRangeDetector patientsDetector;

    [SerializeField]
    protected HospitalLevelRules hospitalRules;

    [SerializeField]
    protected ZonePlotter safeZonePlotter;

    private void Start()
    {
        patientsDetector.listeners += OnPatientsDetected;

        if (safeZonePlotter != null) safeZonePlotter.ShowZone(patientsDetector.GetBoundsForFirstArea());
    }

    private void OnDestroy()
    {
        if (patientsDetector != null) patientsDetector.listeners -= OnPatientsDetected;
    }

    public void PutPatientOnSafeZone(NPCVictim patient)
    {
        // Patients that are already safe return here, so a patient detected again is not counted
        // as a second rescue.
        if (patient == null || patient.IsSafe()) return;
        patient.SetSafe(patientsDetector.GetBoundsForFirstArea());
        if (hospitalRules != null) hospitalRules.OnVictimSaved(patient);
    }

    private void OnPatientsDetected(TargetsRangeDetector detector)
    {
        if (detector.targetsDetected == 0) return;

        for (int t = 0; t < detector.targetsDetected; ++t)
        {
            // A detected target without an NPCVictim gives null, which PutPatientOnSafeZone
            // ignores.
            NPCVictim patient = detector.targets[t].GetComponent<NPCVictim>();
            PutPatientOnSafeZone(patient);
        }
    }
}
