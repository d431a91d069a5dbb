/*
 * Makes one uGUI slider trail a reference slider. When the reference changes, it waits
 * delayBeforeUpdate seconds and then moves toward the reference at updateSpeed units per second.
 * Update runs a three-state machine: Idle, then Waiting, then Updating, then back to Idle.
 */
using UnityEngine;

public class SliderDelayerUGUI : MonoBehaviour
{
    public enum State { Idle, Waiting, Updating }

    // Public variables --------------
    public UnityEngine.UI.Slider slider;
    public UnityEngine.UI.Slider referenceSlider;
    public float delayBeforeUpdate = 1f;
    public float updateSpeed = 0.4f;
    public bool useUnscaledTime;

    // Variables ---------------------
    protected float updateTime;
    protected float currentTime;

    protected float mCurrentValue; 
    protected State state = State.Idle;

    // Properties ----------------------------------------------------

    public float currentValue
    {
        get{ return mCurrentValue; }
        set
        {
            mCurrentValue = value;

            // Writes through to the slider so the shown value always matches mCurrentValue.
            if(slider != null) slider.value = value;
        }
    }

    // Unity ----------------------------------------------------------
    void Start()
    {
        // Without both sliders, the component removes itself.
        if(referenceSlider == null || slider == null) { Destroy(this); return; }

        currentValue = referenceSlider.value;
    }

    void Update()
    {
        switch(state)
        {
            case State.Idle: Idle(); break;
            case State.Waiting: Wait(); break;
            case State.Updating: UpdateValue(); break;
        }
    }

    private void Idle()
    {
        // Any difference from the reference, by exact float comparison, starts the delay.
        if(referenceSlider == null || referenceSlider.value == currentValue) return;

        currentTime = 0;
        updateTime = delayBeforeUpdate;

        state = State.Waiting;
    }

    private void Wait()
    {
        // Time is checked before it is added, so a delay of 0 moves to Updating on the first Wait
        // frame.
        if(currentTime >= updateTime)
        {
            state = State.Updating;
            return;
        }
        
        currentTime += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    private void UpdateValue()
    {
        if(referenceSlider == null) return;

        float expectedValue = referenceSlider.value;

        // MoveTowards never overshoots. Going from 1 to 0.4 at speed 0.4 takes 1.5 seconds.
        currentValue = Mathf.MoveTowards(currentValue, referenceSlider.value, (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * updateSpeed);

        // If the reference moves again during Updating, the slider keeps chasing the new value
        // without another delay.
        if(currentValue == expectedValue) state = State.Idle;
    }
    
}
