/*
 * Tracks a hospital level's rescue progress with one PatientUI row per victim, a rescued-count
 * label, a percentage label and a stepped progress slider. Start takes the HospitalLevelRules from
 * LevelManager, builds the rows, lays out the grid and sizes the slider to the victim count.
 * Update polls rescuedCount and calls UpdateUI only when it has changed since the last check.
 * Without a LevelManager or hospital rules, rules stays null and every later update returns at
 * once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class PatientsLeftUI : MonoBehaviour
{
    #region Public properties

    [SerializeField]
    protected UIGrid        patientsGrid;

    [SerializeField]
    protected PatientUI     patientUIPrefab;
    
    [SerializeField]
    protected UILabel       rescuedLabel;

    [SerializeField]
    protected UISlider      progressSlider;
    protected Vector3       sliderBackSize;
    protected Vector3       sliderFrontSize;

    [SerializeField]
    protected UILabel       ratioRescuedLabel;

    [SerializeField]
    protected bool          appendTotalPatients = true;

    #endregion
    #region State variables

    protected HospitalLevelRules rules;
    int lastRescuedAmount = 0;

    #endregion

    protected StringBuilder   builderScore = new StringBuilder(10);

//------------------------------------------------------------------------
    void Start()
    {
        if (LevelManager.instanceAvailable)
        {
            rules = LevelManager.instance.levelRules as HospitalLevelRules;
            if (rules == null)
            {
                return;
            }

            // Seeding the last count means Update does nothing until the count changes; Start
            // draws the initial state itself.
            lastRescuedAmount = rules.rescuedCount;

            List<NPCVictim> victims = rules.victims;
            for (int i = 0; i < victims.Count; ++i)
            {
                NPCVictim victim = victims[i];
                // The first null entry ends Start, which skips the later victims, the grid layout,
                // the slider sizing and the initial UpdateUI.
                if (victim == null)
                {
                    return;
                }

                CreatePatientUI(victim);
            }

            if (patientsGrid != null)
            {
                patientsGrid.Reposition();
            }

            UpdateCurrentWidgetSizes(rules.totalVictims);
        }

        UpdateUI();
    }

//------------------------------------------------------------------------
    void Update()
    {
        if (rules == null)
        {
            return;
        }

        if (lastRescuedAmount == rules.rescuedCount)
        {
            // nothing changed
            return;
        }

        lastRescuedAmount = rules.rescuedCount;

        UpdateUI();
    }

//------------------------------------------------------------------------
    public void UpdateUI()
    {
        if (rules == null)
        {
            return;
        }

        if (ratioRescuedLabel != null)
        {
            // The ratio is shown as a whole percentage; for example, 0.25 becomes 25 before
            // formatting.
            ratioRescuedLabel.text = StringUtils.IntToTwoDigitString( Mathf.RoundToInt( 100.0f * rules.currentRescueRatio));
        }

        if (rescuedLabel != null)
        {
            if (!appendTotalPatients)
            {
                rescuedLabel.text = StringUtils.IntToString(lastRescuedAmount);
            }
            else
            {
                // The builder is cleared and reused on each call; 3 rescued of 8 writes "3/8".
                builderScore.Remove(0, builderScore.Length);
                builderScore.AppendFormat("{0}/{1}", lastRescuedAmount, rules.totalVictims);
                rescuedLabel.text = builderScore.ToString();
            }
        }

        if (progressSlider != null)
        {
            progressSlider.value = rules.currentRescueRatio;
        }
    }

//------------------------------------------------------------------------
    protected PatientUI CreatePatientUI(NPCVictim victim)
    {
        // Rows go under the grid when one is set, otherwise next to this object under its parent.
        Transform parent = transform.parent;

        if (patientsGrid != null)
        {
            parent = patientsGrid.transform;
        }

        PatientUI idUI = GARNOVO.GameObjectUtils.Instantiate<PatientUI>(patientUIPrefab.gameObject, true, parent);
        // The scale is reset after parenting so the row has a local scale of 1 under its new
        // parent.
        idUI.transform.localScale = Vector3.one;
        idUI.patient = victim;

        return idUI;
    }

//------------------------------------------------------------------------
    public void UpdateWidgetBaseSize()
    {
        // Records the slider widgets' current pixel sizes, which serve as the width per victim.
        if (progressSlider != null)
        {
            UIWidget widget = progressSlider.backgroundWidget;
            if (widget != null)
            {
                sliderBackSize = new Vector3(widget.width, widget.height, 0);
            }

            widget = progressSlider.foregroundWidget;
            if (widget != null)
            {
                sliderFrontSize = new Vector3(widget.width, widget.height, 0);
            }
        }
    }

//------------------------------------------------------------------------
    protected void UpdateCurrentWidgetSizes(int totalVictims)
    {
        UpdateWidgetBaseSize();

        if (progressSlider != null)
        {
            // There is one step per possible rescued count including zero, so 4 victims give 5
            // steps.
            progressSlider.numberOfSteps = totalVictims + 1;
            UIWidget widget = progressSlider.backgroundWidget;
            if (widget != null)
            {
                // Each width becomes the recorded width times the victim count, with the int cast
                // applied before multiplying; a 20-pixel background with 4 victims becomes 80
                // pixels.
                widget.width = (int)sliderBackSize.x * totalVictims;
            }

            widget = progressSlider.foregroundWidget;
            if (widget != null)
            {
                widget.width = (int)sliderFrontSize.x * totalVictims;
            }
        }
    }
}
