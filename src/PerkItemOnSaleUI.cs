/*
 * Extends the item button with a label showing the player's current level of the offered perk. The
 * level is blank when it is zero or when no perks manager or player is available.
 */
using UnityEngine;

public class PerkItemOnSaleUI : ItemOnSaleUI
{
	[Tooltip("Shows the level of the perk that is offered")]
	[SerializeField]
	protected UILabel levelLabel;

	protected PerkItemOnSale perkItem;

	public override ItemOnSale item
	{
		get
		{
			return base.item;
		}
		set
		{
			if (mItem == value) return;
			// Cached before the base setter runs, because that setter calls UpdateInfo, which
			// reads perkItem.
			perkItem = value as PerkItemOnSale;

			base.item = value;

		}
	}

	public override void UpdateInfo()
	{
		base.UpdateInfo();

		if (levelLabel != null)
		{
			int curLevel = 0;
			if (PerksManager.instanceAvailable && player != null)
			{
				curLevel = PerksManager.instance.PerkLevelForPlayer(perkItem.perk, player.playerID);
			}

			if (curLevel > 0)
			{
				levelLabel.text = StringUtils.IntToString(curLevel);
			}
			else
			{
				levelLabel.text = string.Empty;
			}
		}
	}
}
