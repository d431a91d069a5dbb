/*
 * Shows a level-up notification on the player and grants a subclass-defined reward for each level
 * the player still has pending, either at once or one level per input event. Start loads the
 * reward for the player's current level and, if levels are already pending, runs ShouldLevelUp
 * itself. ShouldLevelUp creates the notification lazily, triggers its animator, and then either
 * enables the input triggerer and waits or calls OnPlayerConfirms directly. OnPlayerConfirms
 * grants the reward, confirms one more level on the player, and keeps the triggerer and the B_SHOW
 * flag on only while levels remain pending.
 */
using UnityEngine;
using UnityEngine.Events;


public abstract class CharacterLevelUpReward : PlayerLevelDelegate
{
    [SerializeField]
    protected PlayerActionManager player;

    [Tooltip("Used to notify about the level up. If it contains an Animator, this manages it with TR_Generic and B_Show")]
    [SerializeField]
    protected GameObject levelUpNotificationPrefab;
    /// <summary>
    /// Created on the first ShouldLevelUp that has something to show, reused on later calls, and
    /// destroyed in OnDestroy.
    /// </summary>
    protected GameObject levelUpNotificationObject;
    protected Animator levelUpAnimator;

    [Tooltip("Should the player press a key to get the reward?")]
    [SerializeField]
    protected bool triggerWithInput;

    [Tooltip("Used in case triggerWithInput is set to true")]
    [SerializeField]
    protected ActionTriggererOnInput inputTriggerer;

    /// <summary>
    /// Kept so that OnDestroy removes the same delegate instance that SetUpInputTriggerer added.
    /// </summary>
    protected UnityAction levelUpAction;

    #region Unity Events

    /// <summary>
    /// Runs before Start, so a triggerer assigned in the inspector is already disabled and
    /// listening for OnPlayerConfirms before any level-up check.
    /// </summary>
    void Awake()
    {
        SetUpInputTriggerer();
    }

    void Start()
    {
        if(player != null)
        {
            if(inputTriggerer != null)
            {
                inputTriggerer.userInput = player.userInput;
            }

            LoadRewardForLevel(player.currentLevel);

            // Covers levels that were gained before this component started.
            if(player.HasLevelsPending())
            {
                ShouldLevelUp(player, player.currentLevel, player.currentMaxLevel);
            }
        }
    }

    void OnDestroy()
    {
        if(inputTriggerer != null)
        {
            inputTriggerer.actionEvents.RemoveListener(levelUpAction);
        }

        if(levelUpNotificationObject != null)
        {
            Destroy(levelUpNotificationObject);
        }
    }

    #endregion

    #region Reward management

    public abstract void GrantReward(PlayerActionManager player);

    protected virtual void InternalLoadRewardForLevel(int level)
    {
    }

    public void LoadRewardForLevel(int level)
    {
        InternalLoadRewardForLevel(level);
    }

    #endregion

    public override bool ShouldLevelUp(PlayerActionManager player, int currentLevel, int currentMaxLevel)
    {
        // Returning true here skips the notification entirely when nothing is pending or the
        // player is dead.
        if(!player.HasLevelsPending()) return true;
        if(player.damageable != null && player.damageable.isDead) return true;

        // The notification is positioned at the player and then parented to it, so it follows the
        // player until it is destroyed.
        if(levelUpNotificationObject == null)
        {
            if(levelUpNotificationPrefab != null)
            {
                levelUpNotificationObject = GARNOVO.GameObjectUtils.Instantiate(levelUpNotificationPrefab, true, null);
            }

            if(levelUpNotificationObject != null)
            {
                levelUpNotificationObject.transform.position = player.transform.position;
                levelUpNotificationObject.transform.parent = player.transform;
                levelUpNotificationObject.SetActive(true);
                levelUpAnimator = levelUpNotificationObject.GetComponent<Animator>();
            }

            // When no triggerer was assigned in the inspector, it is taken from the notification
            // object and then wired the same way Awake wires an assigned one.
            if(triggerWithInput && inputTriggerer == null)
            {
                inputTriggerer = levelUpNotificationObject.GetComponent<ActionTriggererOnInput>();
                SetUpInputTriggerer();
            }
        }

        if(levelUpAnimator != null)
        {
            levelUpAnimator.SetTrigger(HashedParameters.TR_GENERIC);
        }

        // Waiting path: each action event from the triggerer calls OnPlayerConfirms, which
        // confirms one level per event.
        if(triggerWithInput && inputTriggerer != null)
        {
            inputTriggerer.enabled = true;
            if(levelUpAnimator != null)
            {
                levelUpAnimator.SetBool(HashedParameters.B_SHOW, player.HasLevelsPending());
            }

            return false;
        }

        // OnPlayerConfirms raises the level itself, so false keeps the caller from raising it again.
        OnPlayerConfirms();
        return false;
    }

    /// <summary>
    /// Repeats ShouldLevelUp's guards, so an input event that arrives after the last pending level,
    /// or after death, grants nothing.
    /// </summary>
    protected void OnPlayerConfirms()
    {
        if(!player.HasLevelsPending()) return;
        if(player.damageable != null && player.damageable.isDead) return;

        GrantReward(player);
        // Confirms exactly one level past currentLevel. For example, with currentLevel 3 and two
        // levels pending, the first call confirms 4 and leaves input enabled, and the second
        // confirms 5.
        player.ConfirmLevelUp(player.currentLevel + 1);

        // Queried after ConfirmLevelUp, so the triggerer and the B_SHOW flag reflect the levels
        // still left after this grant.
        bool levelsPending = player.HasLevelsPending();
        if(triggerWithInput && inputTriggerer != null)
        {
            inputTriggerer.enabled = levelsPending;
        }

        if(levelUpAnimator != null)
        {
            levelUpAnimator.SetBool(HashedParameters.B_SHOW, levelsPending);
        }
    }

    protected void SetUpInputTriggerer()
    {
        if(inputTriggerer != null)
        {
            if(player != null)
            {
                inputTriggerer.userInput = player.userInput;
            }

            // Starts disabled; ShouldLevelUp enables it only when a level is actually waiting.
            inputTriggerer.enabled = false;
            levelUpAction = new UnityAction(OnPlayerConfirms);
            inputTriggerer.actionEvents.AddListener(levelUpAction);
        }
    }
}
