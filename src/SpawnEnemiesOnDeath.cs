using UnityEngine;
using GARNOVO;
using GARNOVO.FMODExtensions;
using System;
using System.Linq;

/// <summary>
/// Logic to spawn troops from any object this script is attached to it after damnageable groups is dead
/// <para>You can use the damagable or the transform itself to created the new troop</para>
/// </summary>
public class SpawnEnemiesOnDeath : MonoBehaviour 
{
    /// <summary>
    /// Damageable to check when it is lost
    /// </summary>
    public Damageable damageable;

    /// <summary>
    /// Source of the troops when createFromTransform is off.
    /// </summary>
    public TroopSpawner troopGenerator;
    
	/// <summary>
	/// Create the troop from the transform itself instead of a TroopGenerator?
	/// </summary>
	[Tooltip("Create the troop from the transform itself instead of a TroopGenerator?")]
    [SerializeField]
    protected bool createFromTransform;
    
	/// <summary>
	/// When is creating a troop manually, how many will it create at least. 
	/// <para>Should be less than max number</para>
	/// </summary>
	public int minimumNumber = 0;

	/// <summary>
	/// If this is different from None, this troop type is created instead
	/// </summary>
	[Tooltip("If this is different from None, this troop type is created instead")]
    [SerializeField]
    protected TroopType troopType = TroopType.Player_3;
    
	/// <summary>
	/// If the repel force is greater than 0.0f, the troops created are repelled when created
	/// </summary>
	[Tooltip("If the repel force is greater than 0.0f, the troops created are repelled when created")]
    [SerializeField]
    protected float repelForce = -1.0f;

	/// <summary>
	/// When is creating a troop manually, how many it will create at most
	/// <para>Should be more than the minimum number</para>
	/// </summary>
	public int maximunNumber = 4;

	/// <summary>
	/// Inclusive range for the max level passed to CreateRandomTroopWithMaxLevel.
	/// </summary>
	public int minLevel = 1;
    
	public int maxLevel = 4;

	// Use this for initialization
	void Start ()
    {
		if(damageable != null)
        {
            // Paired with the removal in OnDestroy, so a destroyed spawner is not called back.
            damageable.listeners += OnEntityDead;
        }
	}

    void OnDestroy()
    {
        if (damageable != null)
        {
            damageable.listeners -= OnEntityDead;
        }
    }

    protected void OnEntityDead(Damageable damaged)
    {
        // Without a generator or createFromTransform there is nothing to create troops from.
        if(troopGenerator == null && !createFromTransform)
        {
            return;
        }
        
        //We are generating random troops
        if (troopType == TroopType.Player_3)
        {
            if(!createFromTransform && troopGenerator != null)
            {
                // The integer Random.Range excludes its max, so +1 makes maximunNumber inclusive:
                // 0 to 4 with the defaults.
                int creatingTroops = UnityEngine.Random.Range(minimumNumber, maximunNumber + 1);
            
                for(int i = 0; i < creatingTroops; i++)
                {
                    // These troops are not moved to this object's position here.
                    Troop troop = troopGenerator.CreateRandomTroopWithMaxLevel(UnityEngine.Random.Range(minLevel, maxLevel + 1));

                    if (troop != null)
                    {
                        RepelTroop(troop);
                    }
                }
            }
        }
        else
        {
            if(!createFromTransform && troopGenerator != null)
            {
                int creatingTroops = UnityEngine.Random.Range(minimumNumber, maximunNumber + 1);

                for (int i = 0; i < creatingTroops; i++)
                {
                    Troop troop = troopGenerator.CreateTroop(troopType);

                    if (troop == null)
                    {
                        continue;
                    }
                    troop.transform.position = transform.position;
                    troop.transform.rotation = transform.rotation;

                    RepelTroop(troop);
                }
            }
            else if(createFromTransform)
            {
                // Troops are built directly by the TroopManager rather than through a generator.
                TroopManager manager = TroopManager.instance;

                if (manager == null)
                {
                    return;
                }

                int creatingTroops = UnityEngine.Random.Range(minimumNumber, maximunNumber + 1);

                for (int i = 0; i < creatingTroops; i++)
                {
                    Troop troop;
                    TroopManager.TroopConstructionResult result = TroopManager.instance.ConstructTroop(troopType, out troop);

                    if (result != TroopManager.TroopConstructionResult.OK)
                    {
                        continue;
                    }
                    // The troop is activated and its army is set before Initialize. These troops
                    // always join TeamID.BadBoys.
                    troop.gameObject.SetActive(true);

                    troop.army = Army.GetArmy(TeamID.BadBoys);
                    troop.Initialize();

                    troop.transform.position = transform.position;
                    troop.transform.rotation = transform.rotation;

                    RepelTroop(troop);
                }
            }
        }
    }

    protected void RepelTroop(Troop troop)
    {
        // A repelForce of zero or less, including the default of -1, disables the push. The
        // impulse direction is a random point inside the unit circle, so its strength ranges from
        // 0 up to repelForce.
        if (repelForce > 0.0f)
        {
            Rigidbody2D rbody = troop.GetComponent<Rigidbody2D>();

            if (rbody != null)
            {
                rbody.AddForce(UnityEngine.Random.insideUnitCircle * repelForce, ForceMode2D.Impulse);
            }
        }
    }
}
