/*
 * Stores one character's progress as an asset, through the CharacterData it holds: money, XP
 * thresholds and growth values, levels, and health values kept separately for each PlayerScope.
 * The health and initialHealth properties read and write the entry for the scope loaded last. If
 * no scope has been loaded yet, the first access loads the Character scope. LoadScope finds the
 * entry for a scope, or appends a new one, so each scope keeps its own health between switches.
 */
using UnityEngine;

using System.Collections.Generic;

[CreateAssetMenu(fileName = "CharacterData", menuName = "Character Data/Data")]
public class CharacterPersistentData : ScriptableObject
{
    public CharacterData data;
}

[System.Serializable]
public class CharacterData 
{
    [System.Serializable]
    public class ScopeToHealth
    {
        public PlayerActionManager.PlayerScope scope;

        /// <summary>
        /// Both values start at -1 in a new entry until something assigns them.
        /// </summary>
        public int initialHealth = -1;
        public int health = -1;

        public ScopeToHealth(PlayerActionManager.PlayerScope scope_)
        {
            scope = scope_;
        }

        /// <summary>
        /// Copies the values into a separate entry, so editing the copy leaves the source
        /// unchanged. A null source leaves the default scope and both values at -1.
        /// </summary>
        public ScopeToHealth(ScopeToHealth scopeToHealth)
        {
            if(scopeToHealth == null) return;
            scope = scopeToHealth.scope;
            initialHealth = scopeToHealth.initialHealth;
            health = scopeToHealth.health;
        }
    }

    public int money;
    public int savedMoney;
    public int totalMoneySaved;

    public int xp;
    public int xpNextLevel;
    public int xpPreviousLevel;
    public int xpIncrementPerLevel;
    public float xpFactorPerLevel;

    public int currentLevel;
    public int currentMaxLevel;

    [SerializeField]
    protected List<ScopeToHealth> healthsByScope = new List<ScopeToHealth>(3);

    public int playerID { get; set; }

    protected ScopeToHealth mCurrentHealthInScope = null;
    /// <summary>
    /// Lazy default: reading health or initialHealth before any LoadScope call selects or creates
    /// the Character entry.
    /// </summary>
    protected ScopeToHealth currentHealthInScope
    {
        get
        {
            if(mCurrentHealthInScope == null)
                LoadScope(PlayerActionManager.PlayerScope.Character);

            return mCurrentHealthInScope;
        }

        set
        {
            mCurrentHealthInScope = value;
        }
    }

    public int health
    {
        get
        {
            return currentHealthInScope.health;
        }

        set
        {
            currentHealthInScope.health = value;
        }
    }

    public int initialHealth
    {
        get
        {
            return currentHealthInScope.initialHealth;
        }

        set
        {
            currentHealthInScope.initialHealth = value;
        }
    }

    public CharacterData()
    {
    }

    /// <summary>
    /// The health entries are copied one by one, but the selected scope is not. A copy therefore
    /// resolves its scope again on first access, to Character unless LoadScope is called first.
    /// </summary>
    public CharacterData(CharacterData data)
    {
        if(data == null) return;

        playerID = data.playerID;

        money = data.money;
        savedMoney = data.savedMoney;

        xp = data.xp;
        xpNextLevel = data.xpNextLevel;
        xpPreviousLevel = data.xpPreviousLevel;
        xpIncrementPerLevel = data.xpIncrementPerLevel;
        xpFactorPerLevel = data.xpFactorPerLevel;

        currentLevel = data.currentLevel;
        currentMaxLevel = data.currentMaxLevel;

        for(int i = 0; i < data.healthsByScope.Count; i++)
            healthsByScope.Add(new ScopeToHealth(data.healthsByScope[i]));
    }

    /// <summary>
    /// Linear search in which the first entry with a matching scope wins. A scope not found is
    /// appended with -1 values and selected, so calling this again with the same scope reuses that
    /// entry instead of adding another.
    /// </summary>
    public void LoadScope(PlayerActionManager.PlayerScope scope_)
    {
        for(int i = 0; i < healthsByScope.Count;i++)
        {
            if(healthsByScope[i].scope == scope_)
            {
                currentHealthInScope = healthsByScope[i];
                return;
            }
        }

        currentHealthInScope = new ScopeToHealth(scope_);
        healthsByScope.Add(currentHealthInScope);
    }
}
