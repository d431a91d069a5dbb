/*
 * Shows the same perk once for each player by creating a perk UI per player under the grid (or
 * under this object) and handing it the perk and its player. It makes no choices and tracks no
 * state, and does nothing for a null perk.
 */
using UnityEngine;
using TMPro;
using GARNOVO;

public class UIPerkGrantedSummary : MonoBehaviour 
{
	[SerializeField]
	protected GameObject perkUIPrefab;

	[Tooltip("Grid where the rewards are shown")]
	[SerializeField]
	protected UIGrid grid;

	public void ShowPerkForPlayers(GenericPerk perk, PlayerActionManager[] players)
	{
		if (perk == null)
			return;

        Transform parent = transform; 
        if (grid != null)
            parent = grid.transform;
		
		for (int i = 0; i < players.Length; i++)
		{
			// worldPositionStays false keeps the prefab's local layout under the new parent
			// instead of keeping its world position.
			GameObject newSkillPerkUI = GameObjectUtils.Instantiate(perkUIPrefab, 
			                                                        worldPositionStays: false, 
			                                                        parent: parent);

			// reset scale
			newSkillPerkUI.transform.localScale = Vector3.one;
			newSkillPerkUI.SetActive(true);

			PerkUI performUI = newSkillPerkUI.GetComponent<PerkUI>();
			if (performUI != null)
			{
                performUI.ShowPerkForPlayer(perk, players[i]);
                performUI.delay = 0.25f;
			}

			PlayerUI localPlayerUI = newSkillPerkUI.GetComponent<PlayerUI>();
			if (localPlayerUI != null)
			{
				localPlayerUI.player = players[i];
			}
		}		

		// Lays out the new entries in the grid.
		if (grid != null)
		{
			grid.repositionNow = true;
		}
	}
}
