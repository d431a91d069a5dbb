/*
 * Drives the bomb-level HUD from the level's BuildingLevelRules. Each frame it writes the armed
 * and total detonator counts and the countdown of the next device to explode. Whenever the rules
 * report an arming change, it updates the animators, a remaining-bombs warning text and a progress
 * slider. Start must run first, because it resolves the rules, subscribes to their listeners and
 * sizes the slider. Until then, or if the level uses other rules, Update and OnEnable do nothing,
 * and OnDestroy removes the subscription.
 */
using UnityEngine;

public class BombLevelUI : MonoBehaviour {

    public UILabel timeLabel;
    public UILabel bombsLeftLabel;
    public UILabel bombsTotalLabel;
    public UILabel bombsRemainingWarningLabel;
    public UISlider bombsSlider;
    /// <summary>
    /// Slider widget sizes captured from the widgets' current width and height by
    /// UpdateWidgetBaseSize; only the x component is used when resizing.
    /// </summary>
    protected Vector3 sliderBackSize;
    protected Vector3 sliderFrontSize;

    protected BuildingLevelRules buildingLevelRules;

    public Animator timeAnimator;
    public Animator bombsAnimator;
    public float timeLowThreshold = 10;

    /// <summary>
    /// The parameter name is hashed once so the animator calls avoid string lookups; both animators
    /// share it.
    /// </summary>
    protected int hashed_B_AllBombs = Animator.StringToHash("B_AllBombs");
    /// <summary>
    /// Reused every frame to build the total label without creating a new builder; it is cleared
    /// before each use.
    /// </summary>
    protected System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(3);
    
	// Use this for initialization
	void Start () {
		// The as-cast gives null when the level's rules are not BuildingLevelRules, which leaves
		// this HUD inert.
		buildingLevelRules = LevelManager.instance.levelRules as BuildingLevelRules;
        if (buildingLevelRules != null) {
            buildingLevelRules.listeners += OnBombsArmed;
            UpdateCurrentWidgetSizes(buildingLevelRules.totalDetonators);

            if (bombsSlider != null) {
                // The slider starts empty; only OnBombsArmed moves it afterwards.
                bombsSlider.value = 0;
            }
        }
	}

    private void OnDestroy() {
        if (buildingLevelRules != null) {
            buildingLevelRules.listeners -= OnBombsArmed;
        }
    }

    private void OnEnable() {
        // Resyncs both animators with the current armed state each time the HUD becomes active. On
        // the first enable this check fails, because Start has not yet run.
        if (buildingLevelRules != null) {
            if (bombsAnimator != null)
                bombsAnimator.SetBool(hashed_B_AllBombs, buildingLevelRules.bombsArmed);
            if (timeAnimator != null)
                timeAnimator.SetBool(hashed_B_AllBombs, buildingLevelRules.bombsArmed);
        }
        
    }

    void Update() {
        if (buildingLevelRules == null) {
            return;
        }

        if (bombsTotalLabel != null) {
            stringBuilder.Remove(0, stringBuilder.Length);
            stringBuilder.Append("/").Append(buildingLevelRules.totalDetonators);
            bombsTotalLabel.text = stringBuilder.ToString();
        }

        if (bombsLeftLabel != null) {
            bombsLeftLabel.text = StringUtils.IntToString(buildingLevelRules.devicesArmed);
        }

        BombDevice detonator = buildingLevelRules.nextDeviceToExplode;

        if (detonator != null) {
            float timeLeft = detonator.timeLeft;
            // Clamped so an overdue device shows zero and still counts as low time.
            timeLeft = Mathf.Max(0, timeLeft);

            if (timeLabel != null) {
                if (detonator != null) {
                    timeLabel.text = StringUtils.TimeToMMSSss(timeLeft);
                } else {
                    timeLabel.text = string.Empty;
                }
            }

            if (timeAnimator != null) {
                // With the default threshold of 10, a value of 9.5 seconds left sets the low flag
                // and exactly 10 clears it.
                timeAnimator.SetBool(HashedParameters.B_LOW, timeLeft < timeLowThreshold);
            }
        } else if (timeLabel != null) {
            timeLabel.text = string.Empty;
        }
	}

    protected void OnBombsArmed(bool armed, int detonatorsArmed, int totalDetonators) {
        if (bombsAnimator != null) {
            bombsAnimator.SetBool(hashed_B_AllBombs, armed);
            bombsAnimator.SetTrigger(HashedParameters.TR_GENERIC);
        }

        if (bombsRemainingWarningLabel != null) {
            // Example: 5 total and 3 armed gives 2, so the formatted plural message is shown; 1
            // and 0 have their own texts.
            int bombsRemaining = totalDetonators - detonatorsArmed;
            if (bombsRemaining == 0) {
                bombsRemainingWarningLabel.text = Localization.Get("M_BMAZE_BOMBSARMED");
            } else if (bombsRemaining == 1) {
                bombsRemainingWarningLabel.text = Localization.Get("M_BMAZE_ONEBOMB");
            } else {
                bombsRemainingWarningLabel.text = string.Format(Localization.Get("M_BMAZE_BOMBSLEFT"), bombsRemaining);
            }
        }

        if (bombsSlider != null) {
            // Fraction of detonators armed: 3 of 5 gives 0.6, which lands on one of the steps set
            // in UpdateCurrentWidgetSizes.
            bombsSlider.value = (float)detonatorsArmed / (float)totalDetonators;
        }

        if (timeAnimator != null) {
            timeAnimator.SetBool(hashed_B_AllBombs, armed);
        }
    }

    public void UpdateWidgetBaseSize() {
        if (bombsSlider != null) {
            UIWidget widget = bombsSlider.backgroundWidget;
            if (widget != null) {
                sliderBackSize = new Vector3(widget.width, widget.height, 0);
            }

            widget = bombsSlider.foregroundWidget;
            if (widget != null) {
                sliderFrontSize = new Vector3(widget.width, widget.height, 0);
            }
        }
    }

    protected void UpdateCurrentWidgetSizes(int totalDetonators) {
        // The slider is widened in proportion to the bomb count. With widgets 40 units wide and 5
        // detonators, both become 200 wide, and numberOfSteps becomes 6, so the slider snaps at 0
        // through 5 armed bombs.
        UpdateWidgetBaseSize();

        if (bombsSlider != null) {
            bombsSlider.numberOfSteps = totalDetonators + 1;

            UIWidget widget = bombsSlider.backgroundWidget;
            if (widget != null) {
                widget.width = (int)sliderBackSize.x * totalDetonators;
            }

            widget = bombsSlider.foregroundWidget;
            if (widget != null) {
                widget.width = (int)sliderFrontSize.x * totalDetonators;
            }
        }
    }
}
