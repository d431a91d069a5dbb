using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Generic perk. This class is an abstraction for all perks that exist in the game.
/// A perk must provide the method <see cref="GetFormattedDescription(int)"/>, so it can show its stats modified
/// in tooltips and UI elements.
/// Then must override the method <see cref="InternalApplyToPlayer(PlayerActionManager, int)"/> setting the logic of the perk when it is acquired.
/// </summary>
public abstract class GenericPerk : MonoBehaviour
{
    /// <summary>
    /// Types of perks.
    /// <list type="bullet">
    /// <item>Skill: skills the user can produce at the moment of performing some action.</item>
    /// <item>Gun upgrade: special changes or upgrades applied to the primary weapon attack.</item>
    /// <item>Servo: servos.</item>
    /// <item>Vehicle: vehicles.</item>
    /// </list>
    /// </summary>
    public enum PerkCategory { Skill, GunUpgrade, Servo, Vehicle, Any }

    /// <summary>
    /// Types of perks.
    /// <list type="bullet">
    /// <item>Attack: special attacks.</item>
    /// <item>Skill: skills.</item>
    /// <item>Helper: perk that helps when receiving some type of attack.</item>
    /// </list>
    /// </summary>
    public enum PerkType { Attack, Skill, Helper, Any }

    /// <summary>
    /// Validity of the perk.
    /// <list type="bullet">
    /// <item>Available: it can be acquired freely.</item>
    /// <item>Undiscovered: still not discovered by the player, perks in this state must be shown as question marks,
    /// their names and descriptions are hidden.</item>
    /// <item>DefaultPerk: The perk is always on, not possible to turn off.</item>
    /// <item>CustomizationOnly: The perk is only used for customization. Useful for debug.</item>
    /// </list>
    /// </summary>
    public enum PerkState { Available, Undiscovered, DefaultPerk, CustomizationOnly, Any }

    ///<summary>
    /// Defines the way a perk affects the other characters in a player's team.
    /// <list type="bullet">
    /// <item>Character: only the character who acquires the perk is affected.</item>
    /// <item>Team: only the user who acquires the perk has influence, the team is affected.</item>
    /// <item>CharactersInTeam: each character in the player's team is independently affected.</item>
    /// </list>
    /// </summary>
    [System.Serializable]
    public enum SharingMethod { Character, Team, CharactersInTeam }

    /// <summary>
    /// Placeholders are colour, sign and value, giving for example "[22FF22FF]+40[-]" for a
    /// positive 40.
    /// </summary>
    protected const string intUIStringFormat = "[{0}]{1}{2}[-]";
    /// <summary>
    /// Shared by every perk instance and cleared on each use, so the returned string must be taken
    /// before the next format call; it is not safe across threads.
    /// </summary>
    protected static StringBuilder builderIntUI = new StringBuilder(20);

    /// <summary>
    /// Index of the level the player has the perk at the moment. 
    /// It starts in 0, giving no effect, and represents the state the perk has unless it 
    /// is applied the first time. The first level is one, not zero.
    /// </summary>
	[HideInInspector]
    public int currentLevel = 0;
    /// <summary>
    /// Unique identifier for its prefab. Its value is a hash of its prefab name, please don't modify it.
    /// This helps to identify the perk and restore it when wanted.
    /// </summary>
    [HideInInspector]
    public int ID;
    /// <summary>
    /// The minimum level the character has to be to acquire the perk.
    /// </summary>
    public int minPlayerLevel = 1;
    /// <summary>
    /// The maximum level the perk can evolve.
    /// 0 represents an unlimited value.
    /// </summary>
    [Tooltip("Set to 0 to allow infinite maximum number")]
    public int maxPerkLevel = 1;
    /// <summary>
    /// Key of the name to show in the screen using the game's localization utilities.
    /// If localization is enabled, the value will be updated to the current language.
    /// </summary>
    [Tooltip("Key of the name")]
    public string descriptiveName;
    /// <summary>
    /// Key of the description to show in the screen using the game's localization utilities.
    /// If localization is enabled, the value will be updated to the current language.
    /// </summary>
    [Tooltip("Key of the description")]
    public string description;
    /// <summary>
    /// Perks sprites are stored in atlases, and use Unity's atlasing system. Choose the sprite wanted
    /// by selecting the atlas and finding the name of the sprite wanted.
    /// </summary>
    [Tooltip("Name of the sprite inside the atlas")]
    public Sprite sprite;
    /// <summary>
    /// A perk may define its own UI controller that substitutes the default global one, so a perk
    /// may create its own animations or changes, while maintaining the global skeleton.
    /// </summary>
	[Tooltip("Controller overriding the usual UI Controller, for more advanced effects")]
    public AnimatorOverrideController uiOverrideController;
    /// <summary>
    /// Scope of the perk, so it can be differentiated by user and team, which contain their
    /// characters.
    /// </summary>
    [Header("Filters")]
    [Tooltip("Scope of the perk?")]
	[BitMask(typeof(PlayerActionManager.PlayerScope))]
    public PlayerActionManager.PlayerScope scope = PlayerActionManager.PlayerScope.Character;
    /// <summary>
    /// Category of the perk.
    /// </summary>
	[Tooltip("Category of the perk")]
    public PerkCategory category = PerkCategory.GunUpgrade;
    /// <summary>
    /// Type of the perk.
    /// </summary>
    [Tooltip("Type of the perk")]
    public PerkType type = PerkType.Attack;
    /// <summary>
    /// State of the perk.
    /// </summary>
	[Tooltip("State of the perk")]
    public PerkState state = PerkState.Available;
    /// <summary>
    /// Defines the method this perk is shared or it affects others.
    /// </summary>
    [SerializeField]
    protected SharingMethod sharingMethod = SharingMethod.Character;
    /// <summary>
    /// How much should it cost. (Only for those that can be bought)
    /// </summary>
	[Header("Helper attributes")]
    [Tooltip("How much should it cost. (Only for those that can be bought)")]
    public int cost = 0;

    #region properties

    /// <summary>
    /// Looked up on every read, so the result follows the current language rather than being
    /// cached.
    /// </summary>
    public string localizedName
    {
        get
        {
            return Localization.Get(descriptiveName);
        }
    }

    public SharingMethod perkSharingMethod
    {
        get
        {
            return sharingMethod;
        }
    }

    public string localizedDescription
    {
        get
        {
            return Localization.Get(description);
        }
    }

    #endregion

    #region interface
    /// <summary>
    /// Gets the perk description formatted according to the <see cref="level"/> passed as argument.
    /// </summary>
    /// <returns>The perk description for the given level.</returns>
    /// <param name="level">Level the description is wanted to be adapted to.</param>
	public virtual string GetFormattedDescription(int level)
    {
        // Perks without level-dependent numbers show the plain localized text for any level.
        return localizedDescription;
    }

    /// <summary>
    /// Restore the effects the perk provides for the character and team passed as arguments,
    /// till its current level.
    /// It evaluates the sharing method to decide which character or team is updated.
    /// </summary>
    /// <param name="player">Player who acquires the perk or sent it to the team.</param>
    /// <param name="team">Team the owner of the perk belongs to.</param>
    /// <param name="level">Overridden level of the perk. Its effects at the current level
    /// will be evaluated.</param>
    public virtual void Restore(PlayerActionManager player, TeamID team, int level)
    {
        // Unlike Apply, this does not clamp the level, skip an unchanged level or update
        // currentLevel, so subclasses that compute deltas from currentLevel see the stored level
        // as the starting point.
        switch (sharingMethod)
        {
            case SharingMethod.Character:
                RestoreForPlayer(player, level);
                break;
            case SharingMethod.CharactersInTeam:
                // Every member of the team gets the effect at the same level independently.
                PlayerActionManager[] members = PlayerActionManager.GetPlayersWithTeam(team);
                for (int i = 0; i < members.Length; i++)
                {
                    RestoreForPlayer(members[i], level);
                }
                break;
            case SharingMethod.Team:
                // The Team method routes through the team lead only, so one character carries the
                // team-wide effect.
                RestoreForTeam(team, level);
                break;
        }
    }

    /// <summary>
    /// Restore segment, where the effects are restored when a new character is used,
    /// the game is restarted or revived, or the perks are evaluated in the menu.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="level">Level.</param>
    protected virtual void RestoreForPlayer(PlayerActionManager player, int level)
    {
        ApplyToPlayer(player, level);
    }

    /// <summary>
    /// Defaults to applying to the team lead, mirroring ApplyToTeam.
    /// </summary>
    protected virtual void RestoreForTeam(TeamID team, int level)
    {
        ApplyToTeam(team, level);
    }
    /// <summary>
    /// Returns a bool indicating whether the perk has effect in the <see cref="scopeA"/> passed as argument.
    /// It returns a positive value, if the scope of the perk includes the scopes passed as argument.
    /// </summary>
    /// <param name="scopeA">Scope the effect is being evaluated for.</param>
    /// <param name="scopeB">Scope the effect is not being evaluated for.</param>
    /// <returns><c>true</c> if compatible with the scope; otherwise, <c>false</c>.</returns>
    public virtual bool CompatibleWithScope(PlayerActionManager.PlayerScope scopeA, PlayerActionManager.PlayerScope scopeB)
    {
        // Scopes are bit flags; any shared bit counts as compatible, and None on either side never
        // matches.
        return ((scopeA & scopeB) != 0);
    }

    /// <summary>
    /// Returns a bool indicating whether the perk has effect in the <see cref="scopeA"/> passed as argument.
    /// It returns a positive value, if the scope of the perk includes the scope passed as argument.
    /// </summary>
    /// <param name="scopeA">Scope the effect is being evaluated for.</param>
    /// <returns><c>true</c> if compatible with the scope; otherwise, <c>false</c>.</returns>
    public virtual bool CompatibleWithScope(PlayerActionManager.PlayerScope scope_)
    {
        // Compares this perk's own scope against the one passed in.
        return CompatibleWithScope(scope, scope_);
    }

    /// <summary>
    /// Apply the effects the perk provides for the character and team passed as arguments
    /// when the perk is acquired, incrementing the perk level so it updates all its influence.
    /// It evaluates the sharing method to decide which character or team is updated.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="team">Team.</param>
    /// <param name="level">Level.</param>
    public void Apply(PlayerActionManager player, TeamID team, int level)
    {
        // A maxPerkLevel of 0 means unlimited, so no clamp then.
        if (maxPerkLevel > 0) level = Mathf.Min(level, maxPerkLevel);
        // Reapplying the same level is a no-op; subclasses compute their change as level minus
        // currentLevel, so this avoids a zero or doubled delta.
        if (level == currentLevel) return;
        switch (sharingMethod)
        {
            case SharingMethod.Character:
                ApplyToPlayer(player, level);
                break;
            case SharingMethod.CharactersInTeam:
                PlayerActionManager[] members = PlayerActionManager.GetPlayersWithTeam(team);
                for (int i = 0; i < members.Length; i++)
                {
                    ApplyToPlayer(members[i], level);
                }
                break;
            case SharingMethod.Team:
                ApplyToTeam(team, level);
                break;
        }
        // Updated only after all targets are applied, so InternalApplyToPlayer still sees the
        // previous level in currentLevel while computing deltas.
        currentLevel = level;
    }

    /// <summary>
    /// Evaluates whether the character passed as argument is compatile with the perk to provide
    /// effects, and if so, calls <see cref="InternalApplyToPlayer(PlayerActionManager, int)"/> to do so.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="level">Level.</param>
    protected void ApplyToPlayer(PlayerActionManager player, int level)
    {
        // Null players, such as a missing team lead, are skipped silently.
        if (player == null) return;
        if (!CompatibleWithScope(scope, player.scope)) return;
        InternalApplyToPlayer(player, level);
    }

    /// <summary>
    /// Evaluates whether the team passed as argument is compatile with the perk to provide
    /// effects, and if so, calls <see cref="InternalApplyToPlayer(PlayerActionManager, int)"/> to do so.
    /// </summary>
    /// <param name="teamID">Team ID.</param>
    /// <param name="level">Level.</param>
    protected void ApplyToTeam(TeamID teamID, int level)
    {
        // Team effects only reach the lead; a team with no lead gets nothing.
        ApplyToPlayer(PlayerActionManager.GetTeamLead(teamID), level);
    }

    /// <summary>
    /// Gets the players characters affected by the perk.
    /// </summary>
    /// <returns>The players affected.</returns>
    /// <param name="player">Player acquiring the perk.</param>
    /// <param name="team">Team the perk belongs to.</param>
    public PlayerActionManager[] PlayersAffected(PlayerActionManager player, TeamID team)
    {
        // Team and CharactersInTeam both report all team members, though Team applies only through
        // the lead.
        switch (sharingMethod)
        {
            case SharingMethod.Character:
                return new PlayerActionManager[] { player };
            
            case SharingMethod.Team:
            case SharingMethod.CharactersInTeam:
                return PlayerActionManager.GetPlayersWithTeam(team);
        }
        // Reached only for a sharing method not listed above.
        return null;
    }
    #endregion

    #region implementation

    /// <summary>
    /// Internals the apply to player. This method is called so the perk can influence the
    /// character, where custom implementations can be added to alter the game according to
    /// the way the perk must behave.
    /// </summary>
    /// <param name="player">Player the perk must be influencing.</param>
    /// <param name="level">Level the perk is considered to be acquired.</param>
    protected abstract void InternalApplyToPlayer(PlayerActionManager player, int level);

    /// <summary>
    /// Copies from another perk. Used to evaluate perks when the game is saved and restored, so
    /// the perk keeps its identity when restored, independently from working internally.
    /// </summary>
    /// <param name="perk">Perk.</param>
    protected virtual void CopyFrom(GenericPerk perk)
    {
        // Copying from null leaves this perk unchanged.
        if (perk == null) return;
        description = perk.description;
        descriptiveName = perk.descriptiveName;
        minPlayerLevel = perk.minPlayerLevel;
        scope = perk.scope;
        // Copies the GameObject name too, so the restored perk keeps its prefab identity.
        name = perk.name;
        // The level is copied last along with the rest; subclasses copy their own fields after
        // calling this.
        currentLevel = perk.currentLevel;
    }

    /// <summary>
    /// Formats the string for user interface. It is used to have a default representation of
    /// modifiers when shown to the user.
    /// </summary>
    /// <returns>The string for user interface.</returns>
    /// <param name="stringToFormat">String to format.</param>
    /// <param name="isPositive">If set to <c>true</c> is positive.</param>
    protected string FormatStringForUI(string stringToFormat, bool isPositive)
    {
        builderIntUI.Remove(0, builderIntUI.Length);
        if (isPositive)
        {
            // Green with a leading plus sign for gains.
            builderIntUI.AppendFormat(intUIStringFormat, "22FF22FF", "+", stringToFormat);
        }
        else
        {
            // Red with no added sign; a negative number is expected to carry its own minus.
            builderIntUI.AppendFormat(intUIStringFormat, "FF2222FF", string.Empty, stringToFormat);
        }
        return builderIntUI.ToString();
    }

    /// <summary>
    /// Formats the string for user interface. It is used to have a default representation of
    /// modifiers when shown to the user. It inverts the sign evaluation.
    /// </summary>
    /// <returns>The string for user interface.</returns>
    /// <param name="stringToFormat">String to format.</param>
    /// <param name="isPositive">If set to <c>true</c> is positive.</param>
    protected string FormatStringForUIInvSign(string stringToFormat, bool isPositive)
    {
        // Inverse of FormatStringForUI: a positive value means a reduction that benefits the
        // player.
        builderIntUI.Remove(0, builderIntUI.Length);
        if (isPositive)
        {
            // Green without a plus, since the benefit is a decrease.
            builderIntUI.AppendFormat(intUIStringFormat, "22FF22FF", string.Empty, stringToFormat);
        }
        else
        {
            // Red with a plus, since an increase here hurts the player.
            builderIntUI.AppendFormat(intUIStringFormat, "FF2222FF", "+", stringToFormat);
        }
        return builderIntUI.ToString();
    }
    #endregion
}
