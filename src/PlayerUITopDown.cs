/*
 * Shows the players' weapon slots in a top-down layout with a second weapons panel. Assigning any
 * player hands the panels out by index from PlayerActionManager.GetPlayers, and the first panel is
 * the base class's weaponsUI under another name.
 */
using UnityEngine;

public class PlayerUITopDown : PlayerUI
{
    public PlayerWeaponsUI weaponsUISecondPlayer;

    // Properties ------------------------------------------

    public override PlayerActionManager player
    {
        get{ return base.player; }
        set
        {
            // The base assignment runs first. The value itself does not choose the panels; they
            // are taken from GetPlayers by index.
            base.player = value;

            PlayerActionManager[] players = PlayerActionManager.GetPlayers();
            // With no players registered, both panels are hidden and nothing else is set.
            if(players.Length == 0)
            {
                if(weaponsUIFirstPlayer != null) weaponsUIFirstPlayer.gameObject.SetActive(false);
                if(weaponsUISecondPlayer != null) weaponsUISecondPlayer.gameObject.SetActive(false);
                return;
            }

            if(GameSetupManager.instance.IsPlayingSingleGame())
            {
                // In a single game, players[0] gets all three slots on the first panel, and the
                // second panel is hidden.
                if(weaponsUIFirstPlayer != null) 
                {
                    weaponsUIFirstPlayer.player = players[0];
                    weaponsUIFirstPlayer.showBasicWeapon = true;
                    weaponsUIFirstPlayer.showSpecialWeapon = true;
                    weaponsUIFirstPlayer.showSupportWeapon = true;
                }
                if(weaponsUISecondPlayer != null) weaponsUISecondPlayer.gameObject.SetActive(false);
            }
            else if(players.Length > 1)
            {

                // With two or more players outside a single game, the slots are split: players[0]
                // gets only support and players[1] only basic and special. Players past index 1
                // get no panel. With exactly one player outside a single game, neither panel is
                // changed.
                if(weaponsUIFirstPlayer != null) 
                {
                    weaponsUIFirstPlayer.player = players[0];
                    weaponsUIFirstPlayer.showBasicWeapon = false;
                    weaponsUIFirstPlayer.showSpecialWeapon = false;
                    weaponsUIFirstPlayer.showSupportWeapon = true;
                }
                if(weaponsUISecondPlayer != null) 
                {
                    // The panel is reactivated here because the other branches may have turned it
                    // off.
                    weaponsUISecondPlayer.gameObject.SetActive(true);
                    weaponsUISecondPlayer.player = players[1];
                    weaponsUISecondPlayer.showBasicWeapon = true;
                    weaponsUISecondPlayer.showSpecialWeapon = true;
                    weaponsUISecondPlayer.showSupportWeapon = false;
                }
            }
        }
    }

    /// <summary>
    /// Reads and writes the base class's weaponsUI field directly, so either name refers to the
    /// same panel.
    /// </summary>
    public PlayerWeaponsUI weaponsUIFirstPlayer
    {
        get{ return weaponsUI; }
        set { weaponsUI = value; }
    }
}
