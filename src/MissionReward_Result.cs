/*
 * Scales a money and health reward with the player's score from the current `LevelRules`. A score
 * of 0–100 interpolates between `minReward` and `maxReward`, and a score above 100 continues from
 * `maxReward` toward `maxPerfectReward`. The same `GetRewardForPlayer` computation feeds both the
 * summary UI and `GrantReward`.
 */
using UnityEngine;

public class MissionReward_Result : MissionReward
{
    [System.Serializable]
    public struct Reward
    {
        public int health;
        public int money;

        public Reward(int h = 0, int m = 0)
        {
            health = h;
            money = m;
        }

        public Reward GetClone()
        {
            return new Reward(health, money);
        }

        /// <summary>
        /// Interpolates health and money separately with `GARNOVO.Math.Math.Lerp`, using the same
        /// factor for both.
        /// </summary>
        public static Reward Lerp(Reward min, Reward max, float value)
        {
            Reward result = new Reward(GARNOVO.Math.Math.Lerp(min.health, max.health, value),
                GARNOVO.Math.Math.Lerp(min.money, max.money, value));

            return result;
        }
    }

    [SerializeField]
    protected Reward minReward;
    [SerializeField]
    protected Reward maxReward;
    [SerializeField]
    protected Reward maxPerfectReward;

    public override UIMissionRewardSummary CreateRewardUIForPlayer(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        LoadUIForPlayer(player);
        UIMissionRewardSummary baseReward = SummaryForPlayer(player);
        UIResultRewardSummary rewardUI = baseReward as UIResultRewardSummary;
        if (rewardUI != null)
        {
            int score;
            // The UI's `scoreName` field is passed by reference, so the localized score name is
            // written straight into it.
            rewardUI.reward = GetRewardForPlayer(player, out score, ref rewardUI.scoreName);
            rewardUI.score = score;
        }

        isGranted = false;
        ConfigureUI(player, summaryDelegate);
        return baseReward;
    }

    private Reward GetRewardForPlayer(PlayerActionManager player, out int score, ref string scoreName)
    {
        LevelRules rules = LevelManager.instance.levelRules;
        score = rules.ScoreByPlayer(player);
        scoreName = rules.LocalizedNameForScore(score);
        // Example: a score of 50 gives 0.5, halfway from min to max. A score of 150 gives 1.5, so
        // the else branch interpolates from max to perfect with factor 0.5. A score of 100 takes
        // the else branch with factor 0.
        float value = score / (float)100;
        if (value < 1)
        {
            return Reward.Lerp(minReward, maxReward, value);
        }
        else
        {
            return Reward.Lerp(maxReward, maxPerfectReward, value - 1);
        }
    }

    public override void GrantReward(PlayerActionManager player)
    {
        if (player != null)
        {
            string scoreName = string.Empty;
            int score;
            // The score is read again at grant time, so the grant follows the score at that
            // moment.
            Reward playerReward = GetRewardForPlayer(player, out score,  ref scoreName);
            player.money += playerReward.money;

            Damageable playerDamageable = player.damageable;
            if (playerDamageable != null)
                playerDamageable.ModifyHealth(playerReward.health, null);
        }

        isGranted = true;
    }
}
