/*
 * Shows the name, full sprite and icon of an unlocked sale item. isLoaded stays false until
 * something calls OnRewardLoaded, so completion is signalled from outside this class.
 */
using UnityEngine;

public class UIWeaponUnlockedReward: UIMissionRewardSummary
{
	[HideInInspector]
	public ItemOnSale itemOnSale;
    public UISprite weaponUnknownSprite;
	public UI2DSprite weaponSprite;
	public UI2DSprite weaponIconSprite;
	public UILabel weaponLabel;

    /// <summary>
    /// Set only by OnRewardLoaded; skipping does not change it.
    /// </summary>
    protected bool loaded;

    public void OnRewardLoaded()
    {
        loaded = true;
    }

	public override void ShowRewardAssigmentUI(bool isRewardForPerfectScore)
	{
		// Without an item, nothing is displayed.
		if (itemOnSale == null)
		{
			return;
		}
		if (weaponLabel != null)
		{
			weaponLabel.text = itemOnSale.localizedName;
		}
		if (weaponSprite != null)
		{
            
            weaponSprite.sprite2D = itemOnSale.itemFullSprite;
            weaponSprite.MakePixelPerfect();
		}

		if (weaponIconSprite != null)
		{
            weaponIconSprite.sprite2D = itemOnSale.iconSprite;
        }

        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            // Anchors then refresh only on enable rather than every frame.
            widget.updateAnchors = UIRect.AnchorUpdate.OnEnable;
        }
	}

    public override bool isLoaded
    {
        get
        {
            return loaded;
        }
    }
    #region implemented abstract members of MissionRewardSummary

    protected override void InternalSkipRewardLoading()
    {

	}

    #endregion
}
