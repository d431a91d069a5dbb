/*
 * Shows the current zip code in a label and plays an animator trigger when it changes. Start
 * subscribes to ZipCodeController and shows the first current code; OnDestroy unsubscribes.
 */
using UnityEngine;

public class PlayerZipCodeUI : MonoBehaviour
{
    public UILabel zipCodeLabel;
    public Animator animator;
    public static int hashed_TR_Update = Animator.StringToHash("TR_Update");

    // Functions ------------------------------------------

    // Start is called before the first frame update
    void Start()
    {
        ZipCodeController controller = ZipCodeController.instance;
        if(controller != null) 
        {
            controller.zipCodeListeners += OnZipCodeChanged;

            if(zipCodeLabel != null)
            {
                // Only the first entry of currentZipCodes is shown; an empty array clears the
                // label.
                if(controller.currentZipCodes.Length > 0)
                {
                    UpdateZip(controller.currentZipCodes[0]);
                }
                else
                {
                    zipCodeLabel.text = string.Empty;
                }
            }
        }
    }

    void OnDestroy()
    {
        // Unsubscribes only when instanceAvailable reports true.
        if(ZipCodeController.instanceAvailable)
        {
            ZipCodeController.instance.zipCodeListeners -= OnZipCodeChanged;
        }
    }

    /// <summary>
    /// The player argument is not checked, so a change raised for any player updates this label.
    /// </summary>
    protected void OnZipCodeChanged(PlayerActionManager player, int zipCode)
    {
        UpdateZip(zipCode);
    }

    public void UpdateZip(int zipCode)
    {
        if(zipCodeLabel != null) zipCodeLabel.text = ZipCodeController.instance.ZipToString(zipCode);

        // The trigger is set only while the animator is active and enabled.
        if(animator != null && animator.isActiveAndEnabled) animator.SetTrigger(hashed_TR_Update);
    }
}
