/*
 * Fills a per-player statistics panel from the session statistics and colours each value by
 * comparing it with the other player's. ShowStatistics runs on enable and again whenever
 * SetPlayerID changes the player. It pulls both players' CharacterStatistics from
 * StatisticsManager, formats each figure and passes text and colour through FillLabel. The
 * ColorForComparison overloads pick betterColor, worseColor or normalColor. Every label is
 * optional, because FillLabel skips any that are unset.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerStatisticsUI : MonoBehaviour
{
    public int playerID;

    public UILabel playerNameLabel;
    public UILabel killedByLabel;
    public UILabel deathsLabel;
    public UILabel damageReceivedLabel;
    public UILabel moneyLabel;
    public UILabel weaponsPickedLabel;
    public UILabel attacksDoneLabel;
    public UILabel totalDamageLabel;
    public UILabel killsLabel;
    public UILabel avgDamageLabel;
    public Color betterColor = Color.green;
    public Color worseColor = Color.red;
    public Color normalColor = Color.white;

    public Dictionary<TroopType, int> kills = new Dictionary<TroopType, int>(TroopTypeComparer.Default);
    public Dictionary<Weapon, int> damagesPerWeapon = new Dictionary<Weapon, int>();

    void OnEnable()
    {
        // Refreshes on each activation, so reopening the panel shows the current numbers for the
        // stored playerID.
        ShowStatistics();
    }

    public void SetPlayerID(int playerID_)
    {
        playerID = playerID_;
        ShowStatistics();
    }

    public void ShowStatistics()
    {
        CharacterStatistics stats = StatisticsManager.instance.SessionStatisticsForPlayer(playerID);
        // With no statistics for this player, the panel keeps whatever it showed before.
        if (stats == null)
        {
            return;
        }
        // Compares against the other player (1 with 2, 2 with 1). When that player has no statistics, it
        // compares against itself, so every value takes normalColor.
        CharacterStatistics stats2 = StatisticsManager.instance.SessionStatisticsForPlayer(playerID % 2 + 1);
        if (stats2 == null)
        {
            stats2 = stats;
        }

        // The name is built from the number alone, so playerID 2 gives "P2".
        FillLabel(playerNameLabel, string.Format("P{0}", playerID), normalColor);

        TroopType killedByCause = stats.LastKiller();
        if (killedByCause == TroopType.Player_3)   // max, ie "?"
        {
            FillLabel(killedByLabel, string.Format(Localization.Get("PLAYER_KILLED_BY"), Localization.Get("KILLED_BY_?")), normalColor);
        }
        else if ((int)killedByCause < 0)
        {
            // Negative causes stand for players: a cause of -2 gives the localized player word
            // followed by "2".
            string playerKilledBy = Localization.Get("PLAYER") + " " + Mathf.Abs((int)killedByCause);
            FillLabel(killedByLabel, string.Format(Localization.Get("PLAYER_KILLED_BY"), playerKilledBy), normalColor);
        }
        else
        {
            // Any other non-negative cause is a troop type, shown by its localized name key.
            string killedBy = Localization.Get(TroopTypeUtils.GetNameKey(killedByCause));
            FillLabel(killedByLabel, string.Format(Localization.Get("PLAYER_KILLED_BY"), killedBy), normalColor);
        }

        // Deaths are compared with lowerIsBetter. So 3 deaths against the other player's 5 gives
        // betterColor, and 5 against 3 gives worseColor.
        FillLabel(damageReceivedLabel, string.Format("{0} ({1} {2})", stats.healthLost, stats.deaths, Localization.Get("DEATHS")), ColorForComparison(stats.deaths, stats2.deaths, true));
        // Only the money gained sets the colour; moneySpent is shown but not compared.
        FillLabel(moneyLabel, string.Format("+${0} / -${1}", stats.money, stats.moneySpent), ColorForComparison(stats.money, stats2.money));
        FillLabel(weaponsPickedLabel, stats.weaponsPicked, ColorForComparison(stats.weaponsPicked, stats2.weaponsPicked));
        // Both damage totals must be non-zero before dividing, otherwise the division would not
        // give a finite ratio. When either is zero, the attacks label keeps its previous text.
        if (stats.damageDone != 0 && stats2.damageDone != 0)
        {
            FillLabel(attacksDoneLabel, string.Format("{0} / {1}", stats.attacksDone, stats.damageDone),
                      ColorForComparison((float)stats.attacksDone / stats.damageDone, (float)stats2.attacksDone / stats2.damageDone));
        }
        FillLabel(totalDamageLabel, stats.damageDone, ColorForComparison(stats.damageDone, stats2.damageDone));

        FillLabel(avgDamageLabel, stats.avgDamagePerAttack, ColorForComparison(stats.avgDamagePerAttack, stats2.avgDamagePerAttack));

        if (killsLabel != null)
        {
            // Keys are copied into a list before summing. An empty kills dictionary gives a total
            // of 0.
            List<TroopType> keys = new List<TroopType>(stats.kills.Keys);
            int totalKills = 0;

            for (int i = 0; i < keys.Count; i++)
            {
                totalKills += stats.kills[keys[i]];
            }

            FillLabel(killsLabel, totalKills, normalColor);
        }
    }

    /// <summary>
    /// Higher is better unless lowerIsBetter is set. So 100 against 50 gives betterColor, 50
    /// against 100 gives worseColor, and equal values give normalColor.
    /// </summary>
    protected Color ColorForComparison(int playerValue, int otherPlayerValue, bool lowerIsBetter = false)
    {
        if (playerValue < otherPlayerValue)
        {
            return lowerIsBetter ? betterColor : worseColor;
        }
        else if (playerValue > otherPlayerValue)
        {
            return lowerIsBetter ? worseColor : betterColor;
        }
        return normalColor;
    }

    /// <summary>
    /// Uses the same rule for ratios and averages; only exactly equal floats give normalColor.
    /// </summary>
    protected Color ColorForComparison(float playerValue, float otherPlayerValue, bool lowerIsBetter = false)
    {
        if (playerValue < otherPlayerValue)
        {
            return lowerIsBetter ? betterColor : worseColor;
        }
        else if (playerValue > otherPlayerValue)
        {
            return lowerIsBetter ? worseColor : betterColor;
        }
        return normalColor;
    }

    protected void FillLabel(UILabel label, string text, Color color)
    {
        if (label == null)
        {
            return;
        }

        // The label's current alpha is kept, so only the hue changes and any fade already applied
        // to the label survives.
        color.a = label.color.a;
        label.color = color;
        label.text = text;
    }

    protected void FillLabel(UILabel label, int number, Color color)
    {
        if (label == null)
        {
            return;
        }

        color.a = label.color.a;
        label.color = color;
        label.text = number.ToString();
    }

    protected void FillLabel(UILabel label, float number, Color color)
    {
        if (label == null)
        {
            return;
        }

        color.a = label.color.a;
        label.color = color;
        // Uses float.ToString with the current culture, so a value like 12.5 may appear with a
        // decimal comma.
        label.text = number.ToString();
    }
}
