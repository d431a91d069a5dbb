/*
 * Shows a tank's remaining bursts on two sliders: one stepped and one continuous that follows the
 * refill ratio. Initialize sets the slider ranges and resizes the canvas to one unit per burst.
 * The burst event updates the sliders and the animator, and it enables Update only while bursts
 * differ from the initial count.
 */
using UnityEngine;
using UnityEngine.UI;

public class TankBurstsMeterUI : MonoBehaviour
{
    [SerializeField, Tooltip("The bursts are fetched from here")]
    protected TopDownMoveController moveController;
    [SerializeField, Tooltip("The root of the UI managed by this component")]
    protected Canvas uiCanvas;
    [SerializeField, Tooltip("This slider shows the bursts remaining with steps, easier to read")]
    protected Slider stepSlider;
    [SerializeField, Tooltip("This hsows the progression as the sliders are being refilled")]
    protected Slider continuousSlider;
    [SerializeField]
    protected Animator animator;

    /// <summary>
    /// Captured in Awake before any resize, so Initialize always scales from the original size
    /// rather than from the previous result.
    /// </summary>
    protected Vector2 initialCanvasSize;

    // Functions --------------------
    void Awake()
    {
        if(uiCanvas != null) 
        {
            RectTransform rectTransform = uiCanvas.transform as RectTransform;
            if(rectTransform != null) initialCanvasSize = rectTransform.GetSize();
        }
    }

    void Start()
    {
        if(moveController != null)
        {
            // Subscribes before Initialize, so burst changes after start are received.
            moveController.burstListeners += OnBurstsChanged;
        }

        Initialize();
    }

    void OnDestroy()
    {
        if(moveController != null)
        {
            moveController.burstListeners -= OnBurstsChanged;
        }
    }

    void Update()
    {
        // Without a controller, the component turns itself off.
        if(moveController == null)
        {
            enabled = false;
            return;
        }

        if(continuousSlider != null)
        {
            // Overwrites the continuous value each frame while enabled, including the value set by
            // the burst event.
            continuousSlider.value = moveController.burstsRatio;
        }
    }

    public void Initialize()
    {
        // A negative initial burst count hides the whole canvas and disables the component.
        if(moveController == null || moveController.initialBursts < 0)
        {
            if(uiCanvas != null) uiCanvas.gameObject.SetActive(false);
            enabled = false;
            return;
        }
        
        int currentBursts = moveController.bursts;
        int totalBursts = moveController.initialBursts;

        bool setWidth = false;

        if(stepSlider != null)
        {
            stepSlider.minValue = 0;
            stepSlider.maxValue = totalBursts;
            stepSlider.value = currentBursts;

            // A horizontal step slider means the canvas grows in width; otherwise it grows in
            // height.
            setWidth = stepSlider.direction == Slider.Direction.LeftToRight || stepSlider.direction == Slider.Direction.RightToLeft;
        }

        if(continuousSlider != null)
        {
            continuousSlider.minValue = 0;
            continuousSlider.maxValue = totalBursts;
            continuousSlider.value = currentBursts;
        }

        // The meter starts hidden.
        if(animator != null) animator.SetBool(HashedParameters.B_SHOW, false);

        if(uiCanvas != null) 
        {
            RectTransform rectTransform = uiCanvas.transform as RectTransform;
            // Multiplies one dimension by the total. For example, an initial size of (40, 20) with
            // 3 horizontal bursts gives (120, 20), and a total of 0 gives zero width.
            if(rectTransform != null) rectTransform.SetSize(new Vector2(initialCanvasSize.x * (setWidth ? totalBursts : 1), initialCanvasSize.y * (setWidth ? 1 : totalBursts)));
        }
    }

    protected void OnBurstsChanged(TopDownMoveController controller, int newBursts, int initialBursts, int currentBursts)
    {
        // Update runs only while the burst count differs from the initial count.
        enabled = newBursts != initialBursts;

        if(animator != null) 
        {
            // A fall from currentBursts to newBursts fires TR_HIDE; any other change fires
            // TR_SHOW.
            if(newBursts < currentBursts) animator.SetTrigger(HashedParameters.TR_HIDE);
            else animator.SetTrigger(HashedParameters.TR_SHOW);

            animator.SetBool(HashedParameters.B_SHOW, enabled);
        }
        
        if(stepSlider != null)
        {
            // Both sliders snap to the new count. While enabled, Update then replaces the
            // continuous value with burstsRatio.
            stepSlider.value = newBursts;
        }

        if(continuousSlider != null)
        {
            continuousSlider.value = newBursts;
        }
    }
}
