/*
 * Shows one patient's state, follower icon and health in a UI row. Setting patient caches the
 * victim's Damageable, whose setter moves the damage subscription and immediately seeds the health
 * slider. Update pushes the state to the animator each frame. Destroying the component clears the
 * patient, which also unsubscribes.
 */
using UnityEngine;

public class PatientUI : MonoBehaviour
{
    #region Public properties

    [SerializeField]
    protected Animator          animator;

    [SerializeField]
    protected UISliderWrapper   healthSlider;

    [SerializeField]
    protected UI2DSprite        followerSprite;

    #endregion
    #region State and caching

    public NPCVictim patient 
    {
        get 
        {
            return mPatient;
        }

        set 
        {
            if (mPatient == value)
            {
                return;
            }

            mPatient = value;

            if (mPatient != null)
            {
                patientDamageable = mPatient.victimDamageable;
            }
            else
            {
                patientDamageable = null;
            }
        }
    }
    protected NPCVictim mPatient;

    /// <summary>
    /// The subscription follows whichever Damageable is current, so at most one is listened to. The
    /// call with amount 0 fills the slider from current health without waiting for damage.
    /// </summary>
    protected Damageable patientDamageable 
    {
        get 
        {
            return mPatientDamageable;
        }

        set 
        {
            if (mPatientDamageable == value)
            {
                return;
            }

            if (mPatientDamageable != null)
            {
                mPatientDamageable.listenersDamage -= OnPatientDamaged;
            }

            mPatientDamageable = value;

            if (mPatientDamageable != null)
            {
                mPatientDamageable.listenersDamage += OnPatientDamaged;
                OnPatientDamaged(mPatientDamageable, 0, Vector3.zero, Vector3.zero);
            }
        }
    }
    protected Damageable mPatientDamageable;

    #endregion

    #region Animator state

    public static readonly int   hashed_I_State = Animator.StringToHash("I_State");

    #endregion

    void OnDestroy()
    {
        patient = null;
    }

    void Update () {
        if (patient == null)
        {
            return;
        }

        // The patient's state value drives the animator's I_State integer directly.
        animator.SetInteger(hashed_I_State, patient.state);

        if (followerSprite != null)
        {
            // The icon is refreshed only while following; in other states it keeps the last
            // follower's sprite.
            if (patient.state == NPCVictim.State_Following)
            { 
                PlayerActionManager follower = patient.playerToFollow;
                if (follower != null && follower.appearanceManager != null)
                {
                    followerSprite.sprite2D = follower.appearanceManager.iconSprite;
                }
            }
        }

        // A safe patient shows a full bar regardless of remaining health, overriding the
        // damage-driven value every frame.
        if (patient.IsSafe() && healthSlider != null)
        {
            healthSlider.SetValue(1.0f);
        }
    }

    #region Callbacks

    void OnPatientDamaged (Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        // Guards the division below against zero initial health. Example: 30 health of 120 sets
        // the slider to 0.25.
        if (damaged.initialHealth == 0)
        {
            return;
        }

        if (healthSlider != null)
        {
            healthSlider.SetValue( (float)damaged.health / (float)damaged.initialHealth);
        }
    }

    #endregion
}
