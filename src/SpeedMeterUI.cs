/*
 * Shows the player's speed as a number and as a slider coloured by a gradient, read from the move
 * controller's Rigidbody2D after each frame's updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedMeterUI : MonoBehaviour
{
    public PlayerMoveController moveController;
    protected Rigidbody2D rigidbody;

    public UnityEngine.UI.Slider slider;
    protected Image sliderFillImage;
    public Text text;
    public Gradient sliderGradient;

    public float speedMultiplier = 25f;

    // Functions -------------------------------------
    void Start()
    {
        if(moveController != null) rigidbody = moveController.GetComponent<Rigidbody2D>();
        if(slider != null) sliderFillImage = slider.image;
    }

    void LateUpdate()
    {
        if(moveController == null) return;

        if(text != null)
        {
            float readValue = rigidbody.velocity.magnitude;
            // Velocity magnitude times speedMultiplier, rounded. For example, 2.4 × 25 gives 60.
            readValue = Mathf.RoundToInt(speedMultiplier * readValue);
            text.text = readValue.ToString();
        }

        if(slider != null)
        {
            // The fraction of maxSpeed. For example, 3 / 6 gives 0.5, which also picks the
            // gradient colour.
            float sliderValue = rigidbody.velocity.magnitude / moveController.maxSpeed;
            slider.value = sliderValue;

            if(sliderGradient != null && sliderFillImage != null) sliderFillImage.color = sliderGradient.Evaluate(sliderValue);
        }

        // No rotation
        transform.rotation = Quaternion.identity;
    }

}
