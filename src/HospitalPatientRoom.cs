/*
 * On Start this spawns a set number of patients at a local spawn point and registers each one with
 * the hospital rules when those are the current level rules. Each call to UseByPlayer hands out
 * the next pending patient: it moves the patient to the extraction point, calls PutOutOfSafeZone
 * and updates the animator. Once every patient has been handed out, UseByPlayer returns false.
 */
using GARNOVO;
using UnityEngine;

public class HospitalPatientRoom : MonoBehaviour, IPlayerInteractable
{
    [SerializeField]
    protected NPCVictim patientPrefab;

    [SerializeField]
    protected int numberOfPatients = 1;

    [Tooltip("In local coordinates")]
    public Vector3 spawnPosition;

    [Tooltip("Where the patients are placed when the player wants to escort them")]
    public Vector3 patientExtractionPosition;

    [Tooltip("Triggered with TR_Generic when a patient is extracted,and B_Active when there are no more")]
    [SerializeField]
    protected Animator animator;

    protected NPCVictim[] patientsPending;
    protected int nextPatientIndex;

    private void Start()
    {
        HospitalLevelRules hospitalRules = null;

        if (LevelManager.instanceAvailable)
        {
            LevelManager lvlManager = LevelManager.instance;
            hospitalRules = lvlManager.levelRules as HospitalLevelRules;
        }

        // All patients spawn at the same world point, converted from the room's local coordinates.
        Vector3 patientWorldPosition = transform.TransformPoint(spawnPosition);
        patientsPending = new NPCVictim[numberOfPatients];

        for (int p = 0; p < numberOfPatients; ++p)
        {
            NPCVictim patient = CreatePatient(patientPrefab, patientWorldPosition);
            // Without hospital rules the patients still spawn, but they are not counted for
            // victory or loss.
            if (hospitalRules != null) hospitalRules.OnVictimCreated(patient);
            patientsPending[p] = patient;
        }
    }

    private NPCVictim CreatePatient(NPCVictim patientPrefab, Vector3 position)
    {
        // Null is passed as the parent, so patients are not children of the room.
        NPCVictim victim = patientPrefab.gameObject.Instantiate<NPCVictim>(true, null);
        victim.transform.position = position;
        return victim;
    }

    public bool UseByPlayer(PlayerActionManager player)
    {
        // nextPatientIndex only increases, so each patient is handed out at most once.
        if (nextPatientIndex >= patientsPending.Length) return false;

        NPCVictim patient = patientsPending[nextPatientIndex];

        patient.transform.position = transform.TransformPoint(patientExtractionPosition);
        patient.PutOutOfSafeZone();
        nextPatientIndex++;

        if (animator != null && animator.isActiveAndEnabled)
        {
            animator.SetTrigger(HashedParameters.TR_GENERIC);
            // B_Active stays true while patients remain and becomes false after the last one is
            // handed out.
            animator.SetBool(HashedParameters.B_ACTIVE, nextPatientIndex < patientsPending.Length);
        }
        return true;
    }
}
