/// <summary>
/// Holds string constants used as localization keys, grouped by the part of the game that shows
/// them. All but two values spell out their own constant name, so a key found in text data maps
/// back to its constant by the same spelling, and trailing comments record the numbered
/// placeholders each text fills in. Because the fields are const, each use is compiled into the
/// calling code as the literal string.
/// </summary>
public class LocalizationKeys
{
	/// <summary>
	/// PLAYER_SHORT and PLAYER are separate keys, so a short and a full form can be translated
	/// apart.
	/// </summary>
	public const string PLAYER_SHORT = "PLAYER_SHORT";
	public const string PLAYER = "PLAYER";

	/// <summary>
	/// Changing any value here changes which entry every caller looks up, while the constant name
	/// in the code stays the same.
	/// </summary>
	public const string LEVEL_UP = "LEVEL_UP";
	public const string LEVEL_PENDING_LABEL = "LEVEL_PENDING_LABEL";

	public const string HEALTH = "HEALTH";
	public const string MAX_HEALTH = "MAX_HEALTH";

	public const string MISSION_COMPLETE = "MISSION_COMPLETE"; //%0% => Mission description
	public const string LEVEL_LOADED = "LEVEL_LOADED";         //%0% => Mission description

	public const string CONTINUE_REWARDS = "CONTINUE_REWARDS";

	public const string FINISH_REWARDS = "FINISH_REWARDS";     //%0% => Gamemode

	/// <summary>
	/// Two separate keys let the exit message differ when every player gets out alive.
	/// </summary>
	public const string ALL_PLAYERS_EXIT_ALIVE = "ALL_PLAYERS_EXIT_ALIVE";
	public const string ALL_PLAYERS_EXIT = "ALL_PLAYERS_EXIT";

	public const string KO_UI = "KO_UI";

	public const string DEATHS = "DEATHS"; //%0% => Number of deaths

	public const string PLAYER_KILLED_BY = "PLAYER_KILLED_BY"; //%1% => Player name, %0$ => Enemy name (0 == Player)

	//Items
	public const string PRICE_UNKNOWN           = "PRICE_UNKNOWN"; //%0 => Item name
	public const string PRICE_NOT_AVAILABLE     = "PRICE_NOT_AVAILABLE";
	public const string PRICE_BOUGHT            = "PRICE_BOUGHT"; //%0 => Item name
	public const string PURCHASE_FORM           = "PURCHASE_FORM"; //%0 => "item_name \n price"
	public const string PURCHASE_SUCCESS        = "PURCHASE_SUCCESS"; //%0 => "item_name"
	public const string PURCHASE_FAIL           = "PURCHASE_FAIL"; //%0 => "item_name"

	public const string NO_MONEY_AVAILABLE      = "NO_MONEY_AVAILABLE";
	public const string ITEM_LOCKED             = "ITEM_LOCKED"; //%0 => Item name
	public const string ITEM_IN_OTHER_STORE     = "ITEM_IN_OTHER_STORE"; //%0 => Item name

	/// <summary>
	/// The _D and _T keys come in pairs for each item kind, as with the HEALTH_ITEM pair below.
	/// </summary>
	public const string AMMO_ITEM_D             = "AMMO_ITEM_D";
	public const string AMMO_ITEM_T             = "AMMO_ITEM_T";

	public const string HEALTH_ITEM_D           = "HEALTH_ITEM_D";
	public const string HEALTH_ITEM_T           = "HEALTH_ITEM_T";

	public const string MONEY_NEEDED			= "MONEY_NEEDED";

	//Team
	public const string TEAM_INFECTED_NAME	= "TEAM_INFECTED_NAME";
	/// <summary>
	/// Team names follow one TEAM_..._NAME pattern, with TEAM_UNKNOWN_NAME alongside the named
	/// teams.
	/// </summary>
	public const string TEAM_MADMAX_NAME	= "TEAM_MADMAX_NAME";
	public const string TEAM_ROBOTS_NAME	= "TEAM_ROBOTS_NAME";
	public const string TEAM_RANDOMS_NAME	= "TEAM_RANDOMS_NAME";
	public const string TEAM_UNKNOWN_NAME	= "TEAM_UNKNOWN_NAME";

	public const string BN_SUPPLIES_SUCCESS     = "BN_SUPPLIES_SUCCESS";
	public const string BN_SUPPLIES_FAILURE     = "BN_SUPPLIES_FAILURE";

	/// <summary>
	/// One key for each city zone, including an undetermined zone.
	/// </summary>
	public const string CITY_ZONE_UNDETERMINED  = "CITY_ZONE_UNDETERMINED";
	public const string CITY_ZONE_RESIDENTIAL   = "CITY_ZONE_RESIDENTIAL";
	public const string CITY_ZONE_SUBURB        = "CITY_ZONE_SUBURB";
	public const string CITY_ZONE_INDUSTRIAL    = "CITY_ZONE_INDUSTRIAL";
	public const string CITY_ZONE_CORE          = "CITY_ZONE_CORE";

	/// <summary>
	/// Mission description keys, one for each variant: hidden, locked, failed and success.
	/// </summary>
	public const string MISSION_DESC_HIDDEN     = "MISSION_DESC_HIDDEN";
	public const string MISSION_DESC_LOCKED     = "MISSION_DESC_LOCKED";
	public const string MISSION_DESC_FAILED     = "MISSION_DESC_FAILED";
	public const string MISSION_DESC_SUCCESS    = "MISSION_DESC_SUCCESS";

	public const string WAVES_TITLE            = "WAVES_TITLE";

	public const string KILL_ALL_BEERS         = "KILL_ALL_BEERS";
	public const string GO_TO_EXIT             = "GO_TO_EXIT";

	public const string M_BMAZE_BOMBSLEFT      = "M_BMAZE_BOMBSLEFT";    //%0% => Number of bombs left
	public const string M_BMAZE_BOMBSARMED     = "M_BMAZE_BOMBSARMED";   //%0%/%1% => Number of bombs armed/to arm
	/// <summary>
	/// This key has no placeholder, so its text is fixed rather than counted.
	/// </summary>
	public const string M_BMAZE_ONEBOMB        = "M_BMAZE_ONEBOMB";      //Only 1 bomb left

	public const string REWARD_MONEY           = "REWARD_MONEY";
	public const string REWARD_SKILL           = "REWARD_SKILL";
	public const string REWARD_UNLOCK          = "REWARD_UNLOCK";  // %0 => (unlocked) content

	/// <summary>
	/// Three keys cover perk selection: the prompt, a done message and an empty list.
	/// </summary>
	public const string SELECT_PERK            = "SELECT_PERK";
	public const string SELECT_PERK_DONE       = "SELECT_PERK_DONE";
	public const string NO_PERKS_AVAILABLE     = "NO_PERKS_AVAILABLE";

	public const string EXIT                   = "EXIT";

	public const string WAIT_FOR_PLAYER_TO_CLOSE = "WAIT_FOR_PLAYER_TO_CLOSE";
	public const string PRESS_TO_EXIT_MULTI_MENU = "PRESS_TO_EXIT_MULTI_MENU";

	// Controls
	public const string CONTROLS_KEYBOARD            = "KEYBOARD";
	/// <summary>
	/// Unlike every other key, this value and CONTROLS_KEYBOARD above differ from their constant
	/// names, so text data must use GAMEPAD and KEYBOARD.
	/// </summary>
	public const string CONTROLS_CONTROLLER          = "GAMEPAD";
	public const string CONTROLS_CONTROLLER_NOT_AVAILABLE   = "CONTROLS_CONTROLLER_NOT_AVAILABLE";
	public const string CONTROLS_ASK_FOR_INPUT       = "CONTROLS_ASK_FOR_INPUT";
	public const string CONTROLS_ASK_FOR_INPUT_CONFLICT_PLAYER       = "CONTROLS_ASK_FOR_INPUT_CONFLICT_PLAYER";

	// Mapping
	public const string MAPPING_SKIP_LONG_PRESS      = "MAPPING_SKIP_LONG_PRESS";
	/// <summary>
	/// The skip action has two keys, one for a long press and one for a plain press.
	/// </summary>
	public const string MAPPING_SKIP_PRESS           = "MAPPING_SKIP_PRESS";
}
