/*
 * Shows a PlayerKillingSpree on screen each frame. A slider tracks how much of the kill window has
 * passed, and when the kill count changes an animator is triggered and a label shows how many
 * kills remain.
 */
using GARNOVO;
using TMPro;
using UnityEngine;

public class PlayerKillingSpreeUI : MonoBehaviour
{
    [SerializeField]
    protected PlayerKillingSpree killingSpree;

    [SerializeField]
    protected UISliderWrapperCombined sliderWrapper;

    [SerializeField]
    protected TextMeshProUGUI numberLabel;

    [SerializeField]
    [Tooltip("TR_Generic is triggered with each change, B_Active whenever the spree is active, B_Low if it is below a threshold")]
    protected Animator animator;

    [SerializeField]
    [Tooltip("If the current spree is below this number, the B_Low is triggered")]
    protected int minimumToShow = 2;

    protected int lastAmount = -1;

    /// <summary>
    /// Unity's editor Reset hook fills any empty reference from this object or its children.
    /// </summary>
    private void Reset()
    {
        if (killingSpree == null)
        {
            killingSpree = GetComponent<PlayerKillingSpree>();
        }

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (numberLabel == null)
        {
            numberLabel = GetComponentInChildren<TextMeshProUGUI>();
        }

        if (sliderWrapper == null)
        {
            sliderWrapper = GetComponentInChildren<UISliderWrapperCombined>();
        }
    }

    private void Update()
    {
        if (sliderWrapper != null)
        {
            float total = killingSpree.secondsBetweenEnemies;
            // Shows the fraction of the window used: 4 seconds allowed with 1 left gives 0.75.
            // Outside Loading the time left is 0, so the slider is full.
            sliderWrapper.value = 1f - (killingSpree.timeLeftForNextKill / total);
        }

        int amount = killingSpree.currentEnemies;
        // lastAmount starts at -1, so the first frame always refreshes. B_ACTIVE is only read
        // again when the count changes.
        if (amount == lastAmount)
        {
            return;
        }

        lastAmount = amount;

        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_GENERIC);
            animator.SetBool(HashedParameters.B_LOW, lastAmount < minimumToShow);

            animator.SetBool(HashedParameters.B_ACTIVE, killingSpree.isSpreeEnabled);
        }

        if (numberLabel != null)
        {
            // Shows the kills still needed: 10 required with 3 counted shows 7.
            numberLabel.text = StringUtils.IntToString(killingSpree.enemiesToEnable - lastAmount);
        }
    }
}
