/*
 * Copies a slider's value into InGameTime.timeScale. A Unity UI slider is subscribed in Start and
 * unsubscribed in OnDestroy. The NGUI slider is read only when ValueChangeCheck runs with no Unity
 * slider assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UpdateInGameTime : MonoBehaviour
{
    [SerializeField]
    protected Slider slider;
    [SerializeField]
    protected UISlider sliderNGUI;

    protected UnityAction<float> sliderListener;

    private void Start()
    {
        if(slider != null)
        {
            // The lambda is kept in a field so OnDestroy can remove the same delegate instance.
            // Its float argument is ignored, and the value is reread from the slider.
            sliderListener = (a)=>
                {
                    ValueChangeCheck();
                };
            slider.onValueChanged.AddListener(sliderListener);
        }
    }
    private void OnDestroy()
    {
        if (slider != null && sliderListener != null)
        {
            slider.onValueChanged.RemoveListener(sliderListener);
        }
    }
    public void ValueChangeCheck()
    {
        if(slider != null)
        {
            UpdateTimeScale(slider.value);
        }
        else if(sliderNGUI != null)
        {
            UpdateTimeScale(sliderNGUI.value);
        }
    }

    public void UpdateTimeScale(float value)
    {
        InGameTime.timeScale = value;
    }
}
