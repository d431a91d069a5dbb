/*
 * Shows the slaughterhouse level's remaining time, the share of cattle destroyed, and a marker at
 * the required share. Start reads the level rules and places the marker once. Update refreshes the
 * labels, the slider and the animator flag each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using GARNOVO;

public class SlaughterhouseUI : MonoBehaviour
{
    [SerializeField]
    protected UILabel timeLabel;
    [SerializeField]
    protected UILabel percentageLabel;
    [SerializeField]
    protected UISliderWrapper cattleSlider;
    [SerializeField, Tooltip("It is automatically placed at the value for the minimum percentage")]
    protected GameObject targetPercentageMarker;
    [SerializeField]
    protected UIWidget sliderWidget;

    protected Vector3 sliderBackSize;
    protected Vector3 sliderFrontSize;

    protected LevelRulesSlaughterhouse rules;

    /// <summary>
    /// Cleared and reused each frame to build the percentage text.
    /// </summary>
    protected StringBuilder stringBuilder = new StringBuilder(string.Empty, 5);
    [SerializeField]
    protected Animator animator;

    // Functions ----------------------------------------------

    // Start is called before the first frame update
    void Start()
    {
        // The cast gives null for any other rules type. Then Update returns early and PlaceMarker
        // does nothing.
        rules = LevelManager.instance.levelRules as LevelRulesSlaughterhouse;
        PlaceMarker();
    }

    // Update is called once per frame
    void Update()
    {
        if(rules == null) return;

        // Cow kill count
        // Number of cows killed must be at least X
        if(timeLabel != null)
        {
            timeLabel.text = StringUtils.TimeToMMSS(rules.currentTimeLeft);
        }

        // Read once and used for the label, the slider and the animator flag.
        float ratioDestroyed = rules.currentRatioDestroyed;

        if(percentageLabel != null)
        {
            stringBuilder.Remove(0, stringBuilder.Length);

            // The ratio is scaled by 100 before the integer conversion; for example, 0.456 becomes
            // 45.6 before it is turned into the number in front of "%".
            stringBuilder.Append( StringUtils.IntToString( GARNOVO.Math.Math.FloorToIntNoCheckShort(ratioDestroyed * 100f) ) ).Append("%");
            percentageLabel.text = stringBuilder.ToString();
        }

        if(cattleSlider != null) 
        {
            cattleSlider.SetValue(ratioDestroyed);
        }


        if(animator != null) 
        {
            // B_LOW is true while the destroyed ratio is below the success ratio.
            animator.SetBool(HashedParameters.B_LOW, ratioDestroyed < rules.cattleDestroyedRatioForSuccess);
        }
    }

    /// <summary>
    /// Called from Start only. Call it again if the slider's size or the success ratio changes.
    /// </summary>
    public void PlaceMarker()
    {
        if(rules == null || targetPercentageMarker == null) return;

        if(sliderWidget != null)
        {
            float r = rules.cattleDestroyedRatioForSuccess;

            // Bounds are computed in the marker parent's space, so the position can be assigned as
            // localPosition.
            Bounds b = sliderWidget.CalculateBounds(targetPercentageMarker.transform.parent);
            // Interpolates across the slider bounds. For example, min.x -100, size.x 200 and r 0.6
            // give x = 20.
            Vector3 pos = b.min + b.size * r;

            // The marker is centred vertically on the slider whatever the ratio.
            pos.y = b.center.y;

            targetPercentageMarker.transform.localPosition = pos;
        }
    }
}
