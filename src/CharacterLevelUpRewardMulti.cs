/*
 * Combines several rewards into one: loading and granting are forwarded, in array order, to each
 * non-null entry, so one confirmed level grants all of them.
 */
using UnityEngine;


public class CharacterLevelUpRewardMulti : CharacterLevelUpReward
{
    /// <summary>
    /// Only LoadRewardForLevel and GrantReward are called on these entries from here.
    /// </summary>
    [SerializeField]
    protected CharacterLevelUpReward[] rewards = new CharacterLevelUpReward[0];

    #region Reward management

    protected override void InternalLoadRewardForLevel(int level)
    {
        for(int i = 0; i < rewards.Length; i++)
        {
            var reward = rewards[i];
            if(reward == null) continue;
            reward.LoadRewardForLevel(level);
        }
    }

    public override void GrantReward(PlayerActionManager player)
    {
        for(int i = 0; i < rewards.Length; i++)
        {
            var reward = rewards[i];
            if(reward == null) continue;
            reward.GrantReward(player);
        }
    }

    #endregion

}
