/// <summary>
/// Holds summary information about a single type of troop
/// </summary>
public class TroopSummary
{
	#region Fields
	public TroopType type;
	public int level = 0;
	public float cost = 0f;
	#endregion

	public TroopSummary ()
	{
		level = 0;
		type = TroopType.Player_3;
	}

	/// <summary>
	/// Creates a new instance and initializes it with the passed in troop
	/// </summary>
	/// <param name="troop_">Troop.</param>
	public TroopSummary (Troop troop_)
	{
		// A null troop leaves type at its default enum value and level and cost at 0, unlike the
		// parameterless constructor.
		if (troop_ == null) return;

		Initialize(troop_);
	}

	public TroopSummary (UnityEngine.GameObject troopObject)
	{
		if (troopObject == null) return;

		Initialize(troopObject.GetComponent<Troop>());
	}

	private void Initialize (Troop troop_)
	{
		if (troop_ == null) return;

		level = troop_.level;
		type = troop_.type;

		// Includes inactive children; only the first loot component sets the cost, which stays 0
		// when none is found.
		var moneyOnDeath = troop_.GetComponentsInChildren<MoneyLootOnDeath>(true);
		if (moneyOnDeath.Length > 0)
		{
			cost = moneyOnDeath[0].amount;
		}
	}
}
