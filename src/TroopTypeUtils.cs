using UnityEngine;

public class TroopTypeUtils
{
	public TroopTypeUtils()
	{
	}

	/// <summary>
	/// Example: TroopType.Player_3 gives "PLAYER_3".
	/// </summary>
	public static string GetNameKey(TroopType troopType)
	{
		return troopType.ToString().ToUpper();
	}
}
