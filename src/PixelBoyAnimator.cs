/*
 * Sets PixelBoy.w to the screen width times widthRatio, which is clamped to 0.01–1; 1920 wide at
 * 0.5 gives 960.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PixelBoyAnimator : MonoBehaviour
{
    public PixelBoy pixelBoy;
    [Range(0f, 1.0f)]
    public float widthRatio = 1.0f;

    // Update is called once per frame
    private void Update()
    {
        if(pixelBoy == null)
        {
            enabled = false;
            return;
        }

        widthRatio = Mathf.Clamp(widthRatio, 0.01f, 1.0f);
        pixelBoy.w = Mathf.RoundToInt(Screen.width * widthRatio);
    }
}
