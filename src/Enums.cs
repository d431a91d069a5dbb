/*
 * Shared game-wide enumerations for input actions, damage, difficulty, directions, modes, key
 * states, teams and delay kinds.
 */
using System;

[Serializable]
public enum ActionKey
{
	Shot = 2,
	/// <summary>
	/// Implicit values run on from the previous member: Jump is 3 like Throttle, LevelUp 5 like
	/// Switch, and Last 14 like MenuMap.
	/// </summary>
	Jump,
	Throttle = 3,
	Grenade,
	Switch,
	Use,
	Pause,
	Flip,
	LevelUp = 5,
	Landmine,
	Switch_Aux = 8,
	MenuSubmit = 12,
	MenuBack,
	MenuMap,
	Any,
	None,
	Last = 14
}

public enum DamageType
{
	Normal,
	Plasma,
	Corrosive,
	Electric,
	Overrun,
	Fire,
	D3,
	Everything,
	None,
	/// <summary>
	/// Last equals Everything (7), not None (8).
	/// </summary>
	Last = 7
}

public enum DifficultyLevel
{
	Easy,
	Normal,
	Hard,
	LoadFromPrefs
}

[Flags]
public enum Directions
{
	None = 0,
	Left = 1,
	Up = 2,
	Right = 4,
	Down = 8,
}

public enum GameMode
{
	Single,
	Cooperative,
	Contraoperative,
	Competitive,
	LoadFromPrefs
}

[Flags]
public enum KeyState
{
	Up = 1 << 0,
	Down = 1 << 1,
	Pressed = 1 << 2,
	Click = 1 << 3
}

public enum Languages
{
	English, /*0*/
	Spanish, /*1*/
	Last
}

public enum MessageMood
{
	Normal,
	Good,
	Bad
}

public enum PortableItemType
{
	Light,
	Heavy
}

public enum TeamID
{
	INVALID = -1,
	Independent,
	Player1,
	Player2,
	BadBoys

}

public enum TypeDelay
{
	Frames,
	EndOfFrame,
	Seconds,
	FixedUpdate
}
