using UnityEngine;
#if GARNOVO_FMOD_EXTENSIBLE

using GARNOVO.FMODExtensions;
#endif

public class PerkUI: UIInteractableButton
{
    protected GenericPerk mPerk;

    public UILabel nameLabel;
    public UILabel descriptionLabel;
    public UILabel levelLabel;

    public UI2DSprite perkSprite;
    public UISprite perkSpriteBackground;

    public float delay;
    public GenericPerk perk
    {
        get
        {
            return mPerk;
        }
        set
        {
            mPerk = value;
            UpdateUI();
        }
    }
    public int perkLevel
    {
        get;set;
    }
	[HideInInspector]
    public bool locked;

    public bool isSelected
    {
        get
        {
            return state == State.Selected;
        }
    }

    [System.Serializable]
    public struct PerkTypeToColor
    {
        public GenericPerk.PerkType perkType;
        public Color color;
    }
    [Tooltip("Relates the type to the color used to tint the background of the image")]
    [SerializeField]
    protected PerkTypeToColor[] typesToColors = new PerkTypeToColor[0];

    public Animator animator;

    void Awake()
    {
        SetSelected(false);
    }

    void Start()
    {
        delay = Time.unscaledTime + delay;
    }

    protected override void Update()
    {
        base.Update();
        if (delay > 0f && delay < Time.unscaledTime)
        {
            if (animator != null)
            {
                animator.SetTrigger(HashedParameters.TR_GENERIC);
            }
            delay = -1f;
         }
    }

    public void ShowPerkForPlayer(GenericPerk perk_, PlayerActionManager player)
    {
        if (perk_ == null || player == null)
        {
            return;
        }

		perkLevel = PerksManager.instance.PerkLevelForPlayer(perk_.ID, player.playerID);
        perk = perk_;
    }


    public void UpdateUI()
    {
        if (perk == null)
        {
            return;
        }

		if (nameLabel != null)
        {
            nameLabel.text = perk.localizedName;
        }
        if (descriptionLabel != null)
        {
            descriptionLabel.text = perk.GetFormattedDescription(perkLevel);
        }
        if (levelLabel != null)
        {
			int levelToShow = perkLevel;
            if (levelToShow > 1)
            {
				levelLabel.gameObject.SetActive(true);
                levelLabel.text = levelToShow.ToString();
            }
            else
            {
				levelLabel.gameObject.SetActive(false);
				levelLabel.text = string.Empty;
            }
        }
        if (perkSprite != null)
        {
            perkSprite.sprite2D = perk.sprite;
            perkSprite.MakePixelPerfect();
        }

        if (animator != null)
        {
            AnimatorOverrideController controller = perk.uiOverrideController;
            if (controller != null)
            {
                animator.runtimeAnimatorController = controller;
            }
        }
        if (perkSpriteBackground != null)
        {
            Color spriteColor = perkSpriteBackground.color;
            ColorForPerk(perk, ref spriteColor);
            perkSpriteBackground.color = spriteColor;
            perkSpriteBackground.MakePixelPerfect();
        }
    }
    void OnAnimationEnded()
    {

    }

    protected void ColorForPerk(GenericPerk perk, ref Color color)
    {
        if (perk == null)
        {
            return;
        }
        GenericPerk.PerkType type = perk.type;

        for (int i = 0; i < typesToColors.Length; i++)
        {
            if (typesToColors[i].perkType == type)
            {
                color = typesToColors[i].color;
                return;
            }
        }
    }

    public void Hide()
    {
        if (locked)
        {
            return;
        }
        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_HIDE);
        }
    }
    public override void Submit()
    {
        if (locked)
        {
            return;
        }
        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_GENERIC);
        }
        base.Submit();
    }
    public override void SetSelected(bool selected)
    {
        if (locked)
        {
            return;
        }
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_SELECT, selected);
        }
        base.SetSelected(selected);
    }
}
