/*
 * Makes one UISlider lag behind a reference UISlider. Any change to the reference starts a wait of
 * delayBeforeUpdate seconds. After that, the shown value moves toward the reference at updateSpeed
 * per second, and the component returns to Idle when the two are equal.
 */
using UnityEngine;

public class SliderDelayerUI : MonoBehaviour
{
    public enum State { Idle, Waiting, Updating }

    // Public variables --------------
    public UISlider slider;
    public UISlider referenceSlider;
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
        // Any difference from the reference, by exact float comparison, starts the wait.
        if(referenceSlider == null || referenceSlider.value == currentValue) return;

        currentTime = 0;
        updateTime = delayBeforeUpdate;

        state = State.Waiting;
    }

    private void Wait()
    {
        // Time is added only after this check, so a delay of 0 starts Updating on the first Wait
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

        // The step per frame is frame time × updateSpeed. For example, from 0.2 to 1 at speed 0.4
        // takes 2 seconds, with no overshoot.
        currentValue = Mathf.MoveTowards(currentValue, referenceSlider.value, (useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * updateSpeed);

        // Exact equality is reached because MoveTowards lands on the target. A reference that
        // moves during Updating is followed without a new wait.
        if(currentValue == expectedValue) state = State.Idle;
    }
    
}
