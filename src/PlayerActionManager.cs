using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player manager controls the user input and makes the proper calls to
/// operate the player.
/// </summary>
public class PlayerActionManager : MonoBehaviour, WeaponTriggererDelegate, WeaponDelegate
{
	#region classes and enums declarations

	public delegate void OnMoneyPicked( PlayerActionManager player, int amount );

	public delegate void PlayerEvent(PlayerActionManager player);

	public delegate void WeaponTriggererEvent( PlayerActionManager player,
		WeaponAttackTriggerer newWeaponTriggerer,
		WeaponItemOnSale.WeaponRole role );

    public delegate void WeaponTriggererSwitchedEvent( PlayerActionManager player,
        WeaponItemOnSale.WeaponRole role, 
        WeaponAttackTriggerer newWeaponTriggerer,
        WeaponItemOnSale.WeaponRole previousRole );
	
	[System.Flags]
	public enum PlayerScope
	{
		/// <summary>
		/// These are flags, so a player can run several scopes combined with OR.
		/// </summary>
		Character = 1,
		Tank = 2,
		Vehicle = 4
	};

	#endregion
	#region static declarations

	public static readonly PlayerScope [] AllScopesArray =
		new PlayerScope[] { PlayerScope.Character, PlayerScope.Vehicle, PlayerScope.Tank };

	public const PlayerScope AllScopes = PlayerScope.Character |
		PlayerScope.Vehicle | PlayerScope.Tank;
	
	protected static List<PlayerActionManager> players = new List<PlayerActionManager>();
	protected static PlayerActionManager [] playersArray = new PlayerActionManager[0];

	#endregion
	#region members declarations
    
    /// <summary>
    /// The character inventory, which knows the weapons assigned to this player.
    /// </summary>
    protected CharacterInventory mInventory;
    
    /// <summary>
    /// The character animator.
    /// </summary>
    protected Animator mAnimator;

	[Tooltip("The weapon animator is used for the shooting pose.")]
	public Animator weaponAnimator;

	[Tooltip("The character muzzle is used to hold the weapons and projectiles they launch.")]
	public Transform weaponMuzzle;

	/// <summary>
	/// The id that identifies the player, and therefore the user input
    /// and the keys it uses from inside it.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	protected int mPlayerID = 1;

	/// <summary>
	/// The user input assigned to the player.
	/// </summary>
	protected UserInput mUserInput;
    
	/// <summary>
	/// The player will run this scopes.
	/// </summary>
	public PlayerScope scope = PlayerScope.Character;
    
    /// <summary>
    /// If player actions are locked.
    /// </summary>
    protected bool lockedActions;
    
    /// <summary>
    /// The time for unlocking the actions, if locked.
    /// </summary>
    protected float unlockTime;

    /// <summary>
    /// Used while a special attack is in place, to recover the weapon
    /// after changing to sword.
    /// </summary>
    protected WeaponAttackTriggerer mCloseCombatTriggerer;

    /// <summary>
    /// The close combat weapon. This weapon is not used directly but copies
    /// its properties from the main weapon at the moment of attack.
    /// </summary>
    protected Weapon mCloseCombatWeapon;

	#endregion
	#region listeners declarations

	/// <summary>
	/// Listeners to be advised when a new weapon triggerer is acquired.
	/// </summary>
	public WeaponTriggererEvent weaponAcquiredListeners;

    /// <summary>
    /// Listeners to be advised when the player switches weapons.
    /// </summary>
    public WeaponTriggererSwitchedEvent weaponSwitchedListeners;

	#endregion
	#region public unity properties
	/// <summary>
	/// Animation controlled by this player's orientation user input.
	/// </summary>
	public PlayerMoveController moveController;

	/// <summary>
	/// The basic weapon triggerer, which works as armament for the
    /// normal shot.
	/// </summary>
	public WeaponAttackTriggerer basicWeaponTriggerer { get; set; }

	/// <summary>
	/// The special weapon triggerer, which works as armament for
	/// specials shots like lasers or shot guns.
	/// </summary>
	public WeaponAttackTriggerer specialWeaponTriggerer { get; set; }

	/// <summary>
	/// The support weapon trigger, which works as armament for
	/// throwable items like grenades.
	/// </summary>
	public WeaponAttackTriggerer supportWeaponTriggerer { get; set; }

    /// <summary>
    /// Auxiliar weapon triggerers that can be used simultaneously without
    /// being the primary weapon.
    /// </summary>
    public List<WeaponAttackTriggerer> auxiliarTriggerers = new List<WeaponAttackTriggerer>();

	[HideInInspector]
	public CharacterAppearanceManager appearanceManager;

	[HideInInspector]
	public Army army;
	#endregion
	#region money and xp

	[SerializeField]
	protected int mMoney;
	protected int mXp;

	[HideInInspector]
	public int xpPreviousLevel;
	public int xpNextLevel = 65;
	public int xpIncrementPerLevel = 5;
	public float xpFactorPerLevel = 1.5f;
	public int currentLevel;
	[SerializeField]
	protected PlayerLevelDelegate levelUpDelegate;

	public PlayerEvent levelListeners;

	public OnMoneyPicked moneyListeners;
#endregion
	#region static listeners

	public static PlayerEvent playerJoinedListeners;
	public static PlayerEvent playerSpawnedListeners;

	#endregion
	#region anatomy references

    public AreaRangeDetector usableObjectsDetector;

    [SerializeField]
    protected AreaRangeDetector portableObjectsDetector;
    
    [SerializeField]
    protected GenericCarrier heavyItemsCarrier;

	[SerializeField]
	protected float speedReductionCarryingItems = 1.5f;

	#endregion
	#region helpers members

	protected Damageable mDamageable;

    #endregion
    #region properties

    /// <summary>
    /// The playerID is the user input id. The id that identifies the player,
    /// and therefore the user input and the keys it uses from inside it.
    /// Also, it determines the character ID.
    /// </summary>
    public int playerID
	{
		get
		{
            return mPlayerID;
		}

		set
		{
			mPlayerID = value;
			moveController.playerID = value;

			// Without a UserInputManager the player has no input and ignores keys.
			if(!UserInputManager.instanceAvailable)
			{
				userInput = null;
			}
			else
			{
				userInput = UserInputManager.instance.UserInputForID(mPlayerID, true);

				if(userInput != null) userInput.enabled = true;
			}

			// The result is discarded; the call is made for its effect on the character data for
			// this player and scope.
			CharacterDataManager.DataForPlayer(mPlayerID, scope);
		}
	}
    
    /// <summary>
    /// The character inventory, which knows the weapons assigned to this player.
    /// </summary>
    public CharacterInventory inventory
    {
        get
        {
            return mInventory;
        }

        protected set
        {
            mInventory = value;
        }
    }
    
    /// <summary>
    /// The character animator.
    /// </summary>
    public Animator animator 
    { 
        get
        {
            return mAnimator;
        }
        
        protected set
        {
            mAnimator = value;
        }
    }

    /// <summary>
    /// The user input assigned to the player.
    /// </summary>
    public UserInput userInput
	{
		get
		{
			return mUserInput;
		}

		protected set
		{
			// Moving the key handler from the old input to the new one keeps OnKeyEvent from
			// firing twice. Held weapons are then re-pointed at the same input.
			if(mUserInput == value) return;

			if( mUserInput != null )
			{
				mUserInput.keyListeners -= OnKeyEvent;
			}
			
			mUserInput = value;

			if( mUserInput != null )
			{
				mUserInput.keyListeners += OnKeyEvent;
			}

			WeaponAttackTriggererWithInput weapon;

			weapon = basicWeaponTriggerer as WeaponAttackTriggererWithInput;

			if(weapon != null) weapon.userInput = mUserInput;
			
			weapon = specialWeaponTriggerer as WeaponAttackTriggererWithInput;
			
			if(weapon != null) weapon.userInput = mUserInput;

			weapon = supportWeaponTriggerer as WeaponAttackTriggererWithInput;
			
			if(weapon != null) weapon.userInput = mUserInput;
		}
	}

    /// <summary>
    /// Returns an array with the players in a given team
    /// </summary>
    public static PlayerActionManager[] GetPlayersWithTeam( TeamID teamID )
    {
        // An empty array is returned instead of null when no players exist.
        if(playersArray.Length <= 0) return new PlayerActionManager[0];

        List<PlayerActionManager> playersToReturn = new List<PlayerActionManager>(2);

        foreach(PlayerActionManager player in playersArray)
        {
            if(player.teamID == teamID) playersToReturn.Add(player);
        }

        return playersToReturn.ToArray();
    }

    /// <summary>
    /// The lead is the team member with the lowest playerID. Returns null when the team has no
    /// players.
    /// </summary>
    public static PlayerActionManager GetTeamLead( TeamID teamID )
    {
        PlayerActionManager selectedPlayer = null;

        int selectedPlayerID = int.MaxValue;

        foreach(PlayerActionManager player in playersArray)
        {
            if(player.teamID != teamID) continue;

            // The comparison is strict, so on a duplicate ID the player earlier in the array wins.
            if(player.playerID < selectedPlayerID)
            {
                selectedPlayer = player;

                selectedPlayerID = player.playerID;
            }
        }

        return selectedPlayer;
    }

    public static PlayerActionManager[] GetPlayers()
    {
        return playersArray;
    }

    public static PlayerActionManager GetPlayerForID(int id)
	{
		foreach(PlayerActionManager player in playersArray)
		{
			if(player.playerID == id) return player;
		}

		return null;
	}
	
	public static PlayerActionManager GetPlayerForGameObject(GameObject playerObject)
	{
		foreach(PlayerActionManager player in playersArray)
		{
			if(player.gameObject == playerObject) return player;
		}
		
		return null;
	}

    /// <summary>
    /// The close combat weapon. This weapon is not used directly but copies
    /// its properties from the main weapon at the moment of attack.
    /// </summary>
    /// <value>The close combat.</value>
    public WeaponAttackTriggerer closeCombatTriggerer
    {
        get
        {
            return mCloseCombatTriggerer;
        }

        set
        {
            if(mCloseCombatTriggerer == value ) return;

            mCloseCombatTriggerer = value;

            closeCombatWeapon = mCloseCombatTriggerer.weapon;
        }
    }

    /// <summary>
    /// The close combat weapon. This weapon is not used directly but copies
    /// its properties from the main weapon at the moment of attack.
    /// </summary>
    /// <value>The close combat.</value>
    public Weapon closeCombatWeapon
    {
        get
        {
            return mCloseCombatWeapon;
        }

        protected set
        {
            if(mCloseCombatWeapon == value ) return;

            if(mCloseCombatWeapon != null && mCloseCombatWeapon.weaponDelegate == this)
            {
                mCloseCombatWeapon.weaponDelegate = null;
            }
            
            mCloseCombatWeapon = value;

            if(mCloseCombatWeapon != null) mCloseCombatWeapon.weaponDelegate = this;
        }
    }


    public bool closeCombatLoaded
    {
        get{ return currentWeaponTriggerer == closeCombatTriggerer; }
    }

    /// <summary>
    /// The currently active attack weapon.
    /// </summary>
    public WeaponAttackTriggerer currentWeaponTriggerer { get; protected set; }

	public WeaponItemOnSale.WeaponRole currentWeaponRole { get; protected set; }
    

    /// <summary>
    /// The team ID this player belongs to.
    /// </summary>
    public TeamID teamID
    {
        get
        {
            if(army == null) return TeamID.Player1;

            return army.teamID;
        }
    }

    /// <summary>
    /// The amount of money the player has to buy new weapons and
    /// restore it's health or armor.
    /// </summary>
    public int money
	{
		get
		{
			return mMoney;
		}
		
		set
		{
			if(value == mMoney) return;
			
			int oldMoney = mMoney;
			// The delta is computed before mMoney is overwritten. Gains feed xp one to one, so
			// picking up 10 money also adds 10 xp. Losses never reduce xp.
			int addition = value - mMoney;
			
			mMoney = value;
			
			if(addition > 0) xp += addition;
			
			// A negative result draws the full shortfall from savedMoney and clamps both values to
			// zero. With 5 held and value -3, savedMoney drops by 3 and mMoney becomes 0.
			if(value < 0)
			{
				// Can not go below 0, remove money from the bank
				savedMoney -= Mathf.Abs(value);
				
				if(savedMoney < 0) savedMoney = 0;
				
				mMoney = 0;
			}
			else mMoney = value;
			
            if(addition != 0) ShowMoneyMessage(addition);

            // Listeners get the applied change, not the requested one. When the bank covers a
            // debt, the reported change is -oldMoney rather than value - oldMoney.
            if(moneyListeners != null) moneyListeners(this, mMoney - oldMoney);
        }
	}
	
	/// <summary>
	/// The amount of money saved in the bank, secure from any danger.
	/// </summary>
	public int savedMoney {get; set;}
	
	public int totalMoney
	{
		get
		{
			return savedMoney + money;
		}
		set
		{
			// Spending takes from held money first and then from the bank. With money 10, bank 20
			// and value 25, diff is -5, mon is 5, the bank stays at 20 and money becomes 5. With
			// value 5, diff is -25, mon is 10, the bank becomes 5 and money becomes 0.
			int diff = value - totalMoney;
			
			if(diff < 0)
			{
				int mon = Mathf.Min(money, -diff);
				
				savedMoney += diff + mon;
				
				money -= mon;
			}
			else money = value - savedMoney;
		}
	}

	/// <summary>
	/// Experience of the player. Experience increases money also.
	/// </summary>
	public int xp
	{
		get
		{
			return mXp;
		}
		
		set
		{
			// xp only moves upward. Equal or lower values are ignored, so xp can never be
			// refunded.
			if(value <= mXp)
			{
				return;
			}
			
			mXp = value;
			
			// At most one threshold is crossed per assignment, even if the gain passes several;
			// later gains cross the rest.
			if(value >= xpNextLevel)
			{
				xpPreviousLevel = xpNextLevel;
				
				// The threshold grows geometrically. From 65 with factor 1.5 and increment 5, the
				// next threshold is 65 + floor(97.5 + 5) = 167.
				xpNextLevel += 
					Mathf.FloorToInt(xpFactorPerLevel * xpNextLevel + xpIncrementPerLevel);
				
				// Ready for a level up! Update state
				
				currentMaxLevel ++;

				// currentMaxLevel always advances, but currentLevel only advances when the player
				// is alive and any delegate approves. The gap is what HasLevelsPending reports and
				// what ConfirmLevelUp resolves.
				if(!damageable.isDead && (levelUpDelegate == null ||
					levelUpDelegate.ShouldLevelUp(this, currentLevel, currentMaxLevel)))
				{
					// Level up automatically if the player living, when no delegate
					// exist to control it, or when the delegate authorizes it.
					
					currentLevel ++;
				}

				OnLevelUpReached();
			}
		}
	}
	
	/// <summary>
	/// The level based on the experience points.
	/// </summary>
	/// <value>The level.</value>
	public int currentMaxLevel { get; set; }

	/// <summary>
	/// If the player is carrying a heavy item, especially if the inventory is full.
	/// </summary>
	/// <value><c>true</c> if is carrying item; otherwise, <c>false</c>.</value>
	public bool isCarryingItem
	{
		get
		{
			return heavyItemsCarrier != null &&
				heavyItemsCarrier.GetCurentItemCarried() != null;
		}
	}

	/// <summary>
	/// The player damageable. The damageable manages player health and other stats.
	/// </summary>
	public Damageable damageable
	{
		get
		{
			return mDamageable;
		}

		protected set
		{
			mDamageable = value;
		}
	}

	#endregion
	#region unity methods	

	private void Awake()
	{
        if(animator == null) animator = GetComponentInChildren<Animator>();
				
		// The static array is rebuilt on every join and leave so lookups can iterate it without
		// allocating.
		players.Add(this);

		playersArray = players.ToArray();

		if(damageable == null) damageable = GetComponent<Damageable>();

		if(heavyItemsCarrier != null)
        {
			heavyItemsCarrier.itemChangedListeners += OnItemCarriedChanged;
        }

        currentWeaponRole = WeaponItemOnSale.WeaponRole.Basic;

		ResetPreviousGameData.InitializeAllSystems(playerID);
	}

    private void OnDisable()
    {
        userInput = null;
    }
    
    /// <summary>
    /// Initialize this instance and its dependencies.
    /// </summary>
    public void Initialize()
    {
        userInput = null;

        // Reassigning the ID re-runs the setter so the user input is reacquired after being
        // cleared above.
        playerID = mPlayerID;

		ResetPreviousGameData.InitializeAllSystems(playerID);
		
        savedMoney = 0;

        money = 0;
		
		moveController.enabled = true;
		moveController.weaponAnimator = weaponAnimator;

        if(damageable != null)
        {
	        if(army == null) army = Army.GetArmy(TeamID.Player1);

            damageable.teamID = teamID;
            
            damageable.Initialize(false);

			// Removing the handler before adding it keeps repeated Initialize calls from stacking
			// death handlers.
			damageable.listeners -= OnPlayerDead;
			damageable.listeners += OnPlayerDead;
			
			animator.SetBool(HashedParameters.B_ALIVE, !damageable.isDead);
        }
        
        inventory = CharacterInventory.InventoryForPlayerID(playerID);

		if(inventory != null) inventory.SetupPlayer();

        if(supportWeaponTriggerer != null) supportWeaponTriggerer.triggererDelegate = this;
		
        RevertWeapons();

		UnlockActions();

		CharacterDataManager.RestorePlayerData( this );

		if(playerJoinedListeners != null) playerJoinedListeners(this);
		if(playerSpawnedListeners != null) playerSpawnedListeners(this);

		if(appearanceManager != null)
		{
			appearanceManager.LoadAppearanceForBody(animator);
			
			appearanceManager.LoadAppearanceForWeapon(
				basicWeaponTriggerer.weapon.type, weaponAnimator);
			
			animator.SetBool(HashedParameters.B_ALIVE, !damageable.isDead);
		}
	}
    
    private void OnDestroy()
    {
        // Assigning -1 runs the playerID setter, which releases the key handler from the user
        // input.
        playerID = -1;

        if( players.Contains(this) ) players.Remove(this);

        if(players != null) playersArray = players.ToArray();
		else playersArray = new PlayerActionManager[0];
		
		if(heavyItemsCarrier != null)
		{
			heavyItemsCarrier.itemChangedListeners -= OnItemCarriedChanged;
		}
    }
    
	/// <summary>
	/// Update this instance.
	/// </summary>
    private void Update()
    {
		bool can = (!isCarryingItem) && (!moveController.isFlipping) &&
			(!moveController.isClimbingLadder);

		// Carrying, flipping and climbing block every weapon, but the action lock does not block
		// the support weapon.
		basicWeaponTriggerer.canAttack = can && !lockedActions;
		
        if(specialWeaponTriggerer != null)
        {
			specialWeaponTriggerer.canAttack = can && !lockedActions;
        }
		
		if(supportWeaponTriggerer != null)
		{
			supportWeaponTriggerer.canAttack = can;
		}

        // The lock releases itself one second after LockActions.
        if(lockedActions && InGameTime.time > unlockTime)
        {
            UnlockActions();
        }

        // Ensure the latest movements are taken into account
        if(userInput != null && !userInput.useUIControls)
		{
			OnJoystickEvent(userInput.directionalInput);
		}
    }

	/// <summary>
	/// Raises the key event.
	/// </summary>
    protected virtual void OnKeyEvent( ActionKey actionKey, KeyState keyState )
    {
        if(lockedActions) return;

        if(PauseInGame.isPaused) return;

        switch(actionKey)
        {
            case ActionKey.Switch:
				
				if(keyState == KeyState.Up)
				{
					// Switching weapons is suppressed while level-ups are pending, so the Switch
					// key stays free for confirming them. The second operand is always false
					// inside this case.
					if(!HasLevelsPending() || actionKey != ActionKey.Switch)
					{
						SwitchWeapons();
					}
				}

				break;
				
            case ActionKey.Use:
                
				if(keyState == KeyState.Up)
				{
					StopUsingGrenade();
				}
                else if(keyState == KeyState.Click)
                {
                    // When the player is holding an item, try to use
                    // That item first
                    if(!TryToGrab() && !TryToUse())
                    {
                        ReleaseCurrentItem();
                    }
                }

                break;

            default:
                
                break;
        }
    }

	protected virtual void OnJoystickEvent( Vector3 rawMovement )
	{
		// While crouching, vertical aim is discarded, so the crouched pose always aims
		// horizontally.
		if(moveController.isCrouching)
		{
			rawMovement.y = 0.0f;
		}
		else
		{
			float movementY = rawMovement.y;

			// A small downward tilt, above the crouch threshold, is treated as level aim. This
			// stops stick noise from lowering the aim angle without the player meaning to crouch.
			if( movementY <= 0.0f && movementY > moveController.thresholdForCrouching )
			{
				rawMovement.y = 0.0f;
			}
		}

        Directions direction = rawMovement.VectorToDirection();

		bool useShootingPose = weaponAnimator != null &&
			weaponAnimator.gameObject.activeSelf;

        float angleInDegrees = 0.0f;

        if(direction == Directions.None)
        {
            // With no direction the orientation rests at 0.5, the same value a horizontal 0-degree
            // aim produces.
            animator.SetFloat(HashedParameters.BT_ORIENTATION, 0.5f);

			if(useShootingPose) weaponAnimator.SetFloat(HashedParameters.BT_ORIENTATION, 0.5f);
        }
        else
        {
			// Mirror left input onto the right half-plane so the orientation only encodes vertical
			// aim. Facing is handled elsewhere, so left and right of the same tilt produce the
			// same blend value.
			if(rawMovement.x < 0.0f) rawMovement.x = -rawMovement.x;
            
            // Get the angle in degrees
            angleInDegrees = Mathf.Atan2(rawMovement.y, rawMovement.x) *
                Mathf.Rad2Deg;

            // Map the folded angle into quarter steps on the orientation blend parameter. x is
            // made non-negative above, so the angle lies in [-90, 90] and temp in [0, 2] before
            // truncation. For example, 45 degrees gives (45 + 90) * 4 / 180 = 3.0, which truncates
            // to 3 and becomes 0.75. Straight down (-90) gives 0, and straight up (90) gives 1.0.
            float temp = (angleInDegrees + 90.0f) * 4.0f / 180.0f;

            temp = ((int)(temp)) / 4.0f;

            animator.SetFloat(HashedParameters.BT_ORIENTATION, temp);

			if(useShootingPose)weaponAnimator.SetFloat(HashedParameters.BT_ORIENTATION, temp);
        }
        
        // Aiming up while the close combat weapon is loaded drops back to the basic weapon,
        // because an upward attack never uses close combat.
        if(direction.Contains(Directions.Up) && currentWeaponTriggerer == closeCombatTriggerer &&
            closeCombatTriggerer != null)
        {
            OnWeaponAnimationEnded(currentWeaponTriggerer.weapon);
        }

        if(currentWeaponTriggerer != null)
		{
			currentWeaponTriggerer.UpdateAngle(angleInDegrees);
		}

		if(supportWeaponTriggerer != null)
		{
			supportWeaponTriggerer.UpdateAngle(angleInDegrees);
		}
	}

	public UserInput GetUserInputForUI()
	{
		if(UserInputManager.instance == null) return null;

		return UserInputManager.instance.UserInputForID(playerID, true);
	}

	public void ReviveWithHealth(int health)
	{
		if(damageable == null) return;
		
		damageable.ModifyHealth(damageable.health + health, transform);
		
		// The key handler removed in OnPlayerDead is added back here.
		if(userInput != null) userInput.keyListeners += OnKeyEvent;
		
		moveController.enabled = true;
		
		animator.SetBool( HashedParameters.B_ALIVE, !damageable.isDead );
		
		// Check for the most recent weapon kind obtained
		RevertWeapons();
		
		UnlockActions();

		if(playerSpawnedListeners != null) playerSpawnedListeners(this);
	}
	
	protected void OnPlayerDead(Damageable damageable)
	{
		if(userInput != null)
		{
			userInput.keyListeners -= OnKeyEvent;
		}

		if(heavyItemsCarrier != null) heavyItemsCarrier.ReleaseCurrentItem();

		moveController.enabled = false;
		
		RevertWeapons();

		if(basicWeaponTriggerer != null) basicWeaponTriggerer.gameObject.SetActive(false);

		if(specialWeaponTriggerer != null)specialWeaponTriggerer.gameObject.SetActive(false);
		
		if(supportWeaponTriggerer != null)supportWeaponTriggerer.gameObject.SetActive(false);

		animator.SetBool( HashedParameters.B_ALIVE, false );
	}

	public void LockActions()
	{
		lockedActions = true;

		unlockTime = InGameTime.time + 1.0f;
	}

	public void UnlockActions()
	{
		lockedActions = false;
	}
	
	public void StopUsingGrenade()
	{
		if(supportWeaponTriggerer != null) supportWeaponTriggerer.CancelAttack();
	}
	
	public void SwitchWeapons()
	{
        if(specialWeaponTriggerer == null || basicWeaponTriggerer == null) return;

        WeaponItemOnSale.WeaponRole oldRole = currentWeaponRole;

        specialWeaponTriggerer = inventory.GetActiveWeaponForRole(
            WeaponItemOnSale.WeaponRole.Secondary);

        if(specialWeaponTriggerer != null)
        {
            bool hasAmmunition = false;

            Weapon weapon = specialWeaponTriggerer.weapon;

			if(weapon != null) hasAmmunition = !weapon.IsDepleted();
    
            // Do not switch if there is no ammunition or it's null
            if(hasAmmunition == false) currentWeaponRole = WeaponItemOnSale.WeaponRole.Basic;
            else currentWeaponRole = (oldRole == WeaponItemOnSale.WeaponRole.Basic ?
				WeaponItemOnSale.WeaponRole.Secondary : WeaponItemOnSale.WeaponRole.Basic);

            // A special weapon with no ammunition forces the Basic role, so Switch never activates
            // an empty weapon.
            bool special = currentWeaponRole == WeaponItemOnSale.WeaponRole.Secondary;

            specialWeaponTriggerer.gameObject.SetActive( special );

            basicWeaponTriggerer.gameObject.SetActive( !special );
        }
        else
        {
            // No special weapon
            currentWeaponRole = WeaponItemOnSale.WeaponRole.Basic;

			basicWeaponTriggerer.gameObject.SetActive( true );
        }

		// When the role is unchanged, no event fires and the appearance is not reloaded.
		if(currentWeaponRole == oldRole) return;
		
		if(currentWeaponRole == WeaponItemOnSale.WeaponRole.Basic)
		{
            oldRole = WeaponItemOnSale.WeaponRole.Secondary;

			currentWeaponTriggerer = basicWeaponTriggerer;
		}
		else if(currentWeaponRole == WeaponItemOnSale.WeaponRole.Secondary)
		{
            oldRole = WeaponItemOnSale.WeaponRole.Basic;
			
			currentWeaponTriggerer = specialWeaponTriggerer;
		}
		
        if(weaponSwitchedListeners != null)
        {
            weaponSwitchedListeners( this, currentWeaponRole, currentWeaponTriggerer, oldRole );
        }
		
		if(appearanceManager != null)
		{
			appearanceManager.LoadAppearanceForWeapon(
				currentWeaponTriggerer.weapon.type, weaponAnimator);
			
			animator.SetBool( HashedParameters.B_ALIVE, !damageable.isDead );

			UnlockActions();
		}
	}

	public virtual void RevertWeapons()
	{
		if(basicWeaponTriggerer != null)
		{
			basicWeaponTriggerer.gameObject.SetActive(true);
			currentWeaponTriggerer = basicWeaponTriggerer;
            currentWeaponRole = WeaponItemOnSale.WeaponRole.Basic;

            if(basicWeaponTriggerer.weapon != null)
            {
                basicWeaponTriggerer.weapon.attackerAnimator = weaponAnimator;
            }
		}

		if(supportWeaponTriggerer != null)
        {
            supportWeaponTriggerer.gameObject.SetActive(true);

            if(supportWeaponTriggerer.weapon != null)
            {
                supportWeaponTriggerer.weapon.attackerAnimator = weaponAnimator;
            }
        }

        if(specialWeaponTriggerer == null) return;
        
        specialWeaponTriggerer.gameObject.SetActive(false);
	}

    /// <summary>
    /// Assigns a new WeaponAttackTriggerer<WeaponType> to the character.
    /// </summary>
    /// <param name="weaponTriggerer">A new weapon for the character.</param>
    /// <param name="role">The role this weapon should play (Basic, Special, Sentinel...)</param>
    public virtual void AssignWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer,
		WeaponItemOnSale.WeaponRole role = WeaponItemOnSale.WeaponRole.Secondary)
	{
        if(weaponTriggerer == null || weaponTriggerer.gameObject == null) return;

        weaponTriggerer.rootTransform = weaponMuzzle;

        WeaponAttackTriggerer oldWeaponTriggerer = null;

        switch(role)
        {
            case WeaponItemOnSale.WeaponRole.Basic:

                oldWeaponTriggerer = basicWeaponTriggerer;
                
                basicWeaponTriggerer = weaponTriggerer;

                if(oldWeaponTriggerer != null) oldWeaponTriggerer.triggererDelegate = null;

                if(basicWeaponTriggerer != null) basicWeaponTriggerer.triggererDelegate = this;

                break;

            case WeaponItemOnSale.WeaponRole.Secondary:

                oldWeaponTriggerer = specialWeaponTriggerer;

				specialWeaponTriggerer = weaponTriggerer;

                break;
				
			case WeaponItemOnSale.WeaponRole.Support:

                oldWeaponTriggerer = supportWeaponTriggerer;

                supportWeaponTriggerer = weaponTriggerer;

                if(supportWeaponTriggerer != null)
                {
                    // Removing the handler before adding it keeps a reused grenade triggerer from
                    // getting duplicate handlers.
                    supportWeaponTriggerer.weaponReloadedListeners -= OnGrenadeReloaded;
                    supportWeaponTriggerer.weaponReloadedListeners += OnGrenadeReloaded;
                }

				break;

            case WeaponItemOnSale.WeaponRole.Auxiliar:

                if(!auxiliarTriggerers.Contains(weaponTriggerer))
                {
                    auxiliarTriggerers.Add(weaponTriggerer);
                }

                break;
            
            case WeaponItemOnSale.WeaponRole.CloseCombat:

                oldWeaponTriggerer = closeCombatTriggerer;

                closeCombatTriggerer = weaponTriggerer;

                break;
            

            default:
				
                break;
        }

        bool visible = true;

        if(role != WeaponItemOnSale.WeaponRole.Auxiliar && role != WeaponItemOnSale.WeaponRole.CloseCombat)
        {
            // Reassigning the same triggerer to its role is a no-op for Basic, Secondary and
            // Support.
            if( oldWeaponTriggerer == weaponTriggerer ) return;

            // new weapons added, previous is not visible
            visible = false;

            if( oldWeaponTriggerer != null )
            {
                // The new weapon inherits visibility from the one it replaces, so a hidden
                // secondary stays hidden until a switch brings it forward.
                visible = oldWeaponTriggerer.gameObject.activeInHierarchy ||
                    oldWeaponTriggerer == currentWeaponTriggerer;

                // can not destroy it yet, it may be shown after the
                // hand related events are over
                oldWeaponTriggerer.gameObject.SetActive(false);
            }
            
            // The old triggerer is destroyed here only after its delegate has been cleared and it
            // has been hidden.
            RemoveWeaponTriggerer( oldWeaponTriggerer, role, true );
        }
        

        // Proper initialization for different types of weapon triggerers
        WeaponAttackTriggererWithInput  weaponTriggererWithInput =
            weaponTriggerer as WeaponAttackTriggererWithInput;

        if(weaponTriggererWithInput != null)
        {
            weaponTriggererWithInput.keyToWatch = KeyForWeaponRole(role);

            weaponTriggererWithInput.userInput = userInput;
		}
		
        // Removing the handler before adding it keeps a reassigned triggerer from getting
        // duplicate handlers.
        weaponTriggerer.weaponUsedListeners -= OnWeaponUsed;								
        weaponTriggerer.weaponUsedListeners += OnWeaponUsed;

        // Support and close combat triggerers are always active, since they are fired by their own
        // key or chosen inside an attack rather than switched to.
        visible = visible || role == WeaponItemOnSale.WeaponRole.Support ||
			role == WeaponItemOnSale.WeaponRole.CloseCombat;

		weaponTriggerer.gameObject.SetActive( visible );

		if(visible && role == WeaponItemOnSale.WeaponRole.Secondary)
		{
            if( basicWeaponTriggerer != null )
            {
                basicWeaponTriggerer.gameObject.SetActive( false );
            }

            currentWeaponTriggerer = weaponTriggerer;

            currentWeaponRole = role;

			if(appearanceManager != null)
			{
				appearanceManager.LoadAppearanceForWeapon(
					currentWeaponTriggerer.weapon.type, weaponAnimator );
				
				animator.SetBool( HashedParameters.B_ALIVE, !damageable.isDead );

				UnlockActions();
			}
		}
		
		Weapon weapon = weaponTriggerer.weapon;
		
		if(weapon != null)
		{
	        weapon.teamID = teamID;
            weapon.attacker = transform;
	        weapon.attackerAnimator = weaponAnimator;
		}

		// Auxiliar triggerers hang off the player root instead of the muzzle.
		if(weaponMuzzle != null && role != WeaponItemOnSale.WeaponRole.Auxiliar)
		{
			weaponTriggerer.transform.parent = weaponMuzzle;
		}
		else weaponTriggerer.transform.parent = transform;
		
		weaponTriggerer.transform.localPosition = Vector3.zero;

		weaponTriggerer.transform.localRotation = Quaternion.identity;
		
		if(weaponAcquiredListeners != null)
		{
			weaponAcquiredListeners(this, weaponTriggerer, role);
		}
	}
	
	/// <summary>
	/// Raises the weapon used event.
	/// </summary>
	protected void OnWeaponUsed(WeaponAttackTriggerer weaponTriggerer)
	{
        if(weaponTriggerer == null) return;

        WeaponItemOnSale.WeaponRole role = WeaponItemOnSale.WeaponRole.Basic;

        if(weaponTriggerer == specialWeaponTriggerer)
        {
            role = WeaponItemOnSale.WeaponRole.Secondary;
        }
        else if(weaponTriggerer == supportWeaponTriggerer)
        {
            role = WeaponItemOnSale.WeaponRole.Support;
        }

        // A triggerer that matches no role slot is treated as Basic, which RemoveWeaponTriggerer
        // then ignores because it never removes the basic triggerer.
        RemoveWeaponTriggerer( weaponTriggerer, role, false );
	}

	protected void OnGrenadeReloaded(WeaponAttackTriggerer triggerer)
	{
		// Only a hidden grenade triggerer is shown again when it reloads.
		if(triggerer == null || triggerer.gameObject.activeSelf) return;

		triggerer.gameObject.SetActive(true);
	}

	/// <summary>
	/// Remove the weapon associated to the given role. The player movement
	/// animator gets the weapon layer deactivated. The weapon only available
	/// is the basic weapon.
	/// </summary>
	/// <param name="role">The role associated to the weapon to remove.</param>
	protected void RemoveWeaponTriggererByRole( WeaponItemOnSale.WeaponRole role =
		WeaponItemOnSale.WeaponRole.Secondary )
	{
        WeaponAttackTriggerer triggerer = inventory.GetActiveWeaponForRole(role);

        RemoveWeaponTriggerer( triggerer, role, false );
    }

    public void RemoveAuxiliarTriggerer( WeaponAttackTriggerer weaponTriggerer )
    {
        if(weaponTriggerer == null)  return;

        if(auxiliarTriggerers.Contains(weaponTriggerer))
        {
            auxiliarTriggerers.Remove(weaponTriggerer);
        }
    }

    /// <summary>
    /// Removes the assigned weapon triggerer. The basic weapon is not affected.
    /// </summary>
    /// <param name="weaponTriggerer">Weapon triggerer.</param>
    protected virtual void RemoveWeaponTriggerer( WeaponAttackTriggerer weaponTriggerer,
		WeaponItemOnSale.WeaponRole role, bool destroyTriggerer )
	{
        if(weaponTriggerer == null)  return;

        // Deactivate the triggerer, prevent further attacks
        weaponTriggerer.gameObject.SetActive(false);

		// The basic weapon is deactivated above but never removed.
		if(weaponTriggerer == basicWeaponTriggerer) return;

        if(role == WeaponItemOnSale.WeaponRole.Auxiliar)
        {
            if(auxiliarTriggerers.Contains(weaponTriggerer))
            {
                auxiliarTriggerers.Remove(weaponTriggerer);
            }
            
            // Do not switch weapons
            return;
        }

		// Every non-auxiliar removal falls back to the basic weapon and announces it as a switch
		// from the removed role.
		basicWeaponTriggerer.gameObject.SetActive(true);
		
		if(destroyTriggerer) Destroy( weaponTriggerer.gameObject );

		currentWeaponTriggerer = basicWeaponTriggerer;
		currentWeaponRole = WeaponItemOnSale.WeaponRole.Basic;

		if(appearanceManager != null && basicWeaponTriggerer != null)
		{
			appearanceManager.LoadAppearanceForWeapon(
				basicWeaponTriggerer.weapon.type, weaponAnimator);
			
			animator.SetBool( HashedParameters.B_ALIVE, !damageable.isDead );

			UnlockActions();
		}

		// Fire an event for this
		if(weaponSwitchedListeners != null)
		{
			weaponSwitchedListeners( this, WeaponItemOnSale.WeaponRole.Basic,
				basicWeaponTriggerer, role );
		}
	}

	/// <summary>
	/// Pressed key for a given weapon role.
	/// </summary>
	/// <returns>The for weapon role.</returns>
	/// <param name="role">Role.</param>
	protected virtual ActionKey KeyForWeaponRole( WeaponItemOnSale.WeaponRole role )
	{
		switch(role)
		{
			case WeaponItemOnSale.WeaponRole.Secondary:
			case WeaponItemOnSale.WeaponRole.Basic:
            case WeaponItemOnSale.WeaponRole.CloseCombat:

				return ActionKey.Shot;
            
            case WeaponItemOnSale.WeaponRole.Support:
                
                return ActionKey.Grenade;
            
            case WeaponItemOnSale.WeaponRole.Auxiliar:

                // Even if specific keys may be specifed, opt for not using
                // user input, override KeyForWeaponRole at subclasses if
                // specific keys are needed 
                return ActionKey.None;
				
			default:
				
				return ActionKey.Shot;
		}
	}

    /// <summary>
    /// The role the current weapon plays for this character.
    /// </summary>
    public WeaponItemOnSale.WeaponRole GetCurrentWeaponRole()
    {
        if(currentWeaponTriggerer == null) return WeaponItemOnSale.WeaponRole.None;

        if(currentWeaponTriggerer == closeCombatTriggerer)
        {
            return WeaponItemOnSale.WeaponRole.CloseCombat;
        }

        if(currentWeaponTriggerer == basicWeaponTriggerer)
        {
            return WeaponItemOnSale.WeaponRole.Basic;
        }

        if(currentWeaponTriggerer == specialWeaponTriggerer)
        {
            return WeaponItemOnSale.WeaponRole.Secondary;
        }

        if(currentWeaponTriggerer == supportWeaponTriggerer)
        {
            return WeaponItemOnSale.WeaponRole.Support;
        }

        return WeaponItemOnSale.WeaponRole.None;
    }

	public bool HasEnoughMoneyFor( int amount )
	{
		return totalMoney >= amount;
	}

	public void SpendMoney( int amount )
	{
		totalMoney -= amount;
	}

	public void SetMoneyDirectly( int value, bool notify, bool showUI )
	{
		int oldValue = mMoney;
		int addition = value - mMoney;

		if(value < 0)
		{
			// Can not go below 0, remove money from the bank
			savedMoney -= Mathf.Abs(value);
			
			if(savedMoney < 0) savedMoney = 0;
			
			mMoney = 0;
		}
		else mMoney = value;

		if(showUI && addition != 0) ShowMoneyMessage(addition);

		if(notify && moneyListeners != null) moneyListeners(this, mMoney - oldValue);
	}


    protected void ShowMoneyMessage( int amount )
    {
		Vector3 position = transform.position;

		ContextualMessageSystem.ShowMoneyMessage(this, amount, position, 1.5f);
	}
	
	protected void OnLevelUpReached()
	{
		if(levelListeners != null) levelListeners(this);
	}

	public bool HasLevelsPending()
	{
		return currentLevel < currentMaxLevel;
	}

	public void ConfirmLevelUp( int newLevel )
	{
		// The new level may be at most one above currentMaxLevel and never negative.
		currentLevel = Mathf.Clamp(newLevel, 0, currentMaxLevel + 1);

		if(levelListeners != null) levelListeners(this);
	}

	protected void OnItemCarriedChanged(IPortableItem currentItem,
		IPortableItem lastItem)
	{
		if(currentItem == lastItem) return;
		
		if(currentItem != null)
		{
			// The speed penalty is subtracted on pickup and added back on release, so every pickup
			// must be matched by exactly one release event. A direct swap from one item to another
			// leaves the speed as it is.
			moveController.maxSpeed -= speedReductionCarryingItems;
		}
		else if(lastItem != null)
		{
			moveController.maxSpeed += speedReductionCarryingItems;
		}
		
		// Player can not crouch or climb ladders while carrying an item or
		// being in the elevator
		bool hasItem = currentItem != null;

		moveController.canCrouch = !hasItem;
		moveController.canClimbLadders = !hasItem;
		moveController.canFlip = !hasItem;
		
		animator.SetBool(HashedParameters.B_CARRYING, hasItem);
	}
	
	protected bool TryToGrab()
	{
		// Ensure it has an object trigger, an inventory and an elevator
		if( portableObjectsDetector == null || heavyItemsCarrier == null )
        {
            return false;
        }

		// Some items can not be grabbed when there's one item ready to use
		if(heavyItemsCarrier.GetCurentItemCarried() != null &&
			!heavyItemsCarrier.releaseItemWhenPickingAnother) return false;
		
		// Do not grab items in ladders
		if( moveController.isClimbingLadder || !moveController.isLanded) return false;

		// Now take the first youngest item, that is, the item near the center
		// of the trigger, but not at its border

		List<Collider2D> items = portableObjectsDetector.GetCurrentEntities();
		
		// The first item the carrier accepts wins.
		for( int i = 0; i < items.Count; i++ )
		{
			IPortableItem item = items[i].GetComponent<IPortableItem>();

			if(heavyItemsCarrier.PickUpItem(item)) return true;
		}

		return false;
	}
	
	protected void ReleaseCurrentItem()
	{
		if( heavyItemsCarrier == null ) return;

        heavyItemsCarrier.ReleaseCurrentItem();
	}
	
	protected bool TryToUse()
	{
		// Ensure it has an object trigger and it's not oulr responsibility
		if( usableObjectsDetector == null ) return false;

        bool interacted = false;

		List<Collider2D> objects = usableObjectsDetector.GetCurrentEntities();

		for( int i = 0; i < objects.Count; i++ )
		{
			IPlayerInteractable interactuable =
                objects[i].GetComponent<IPlayerInteractable>();

			if(interactuable != null)
			{
                // After the first successful use, only RespawnPlayer objects are still tried. This
                // lets a revive happen alongside another interaction in the same click.
                if(!interacted || objects[i].GetComponent<RespawnPlayer>() != null)
                {
                    if(interactuable.UseByPlayer(this)) interacted = true;
                }
            }
		}
        
        return interacted;
    }

    #endregion
    #region class methods

	public void OnVictory()
    {
    }

	#endregion
	#region weapon triggerer delegate
	
	public void OnWeaponStartedCharging(WeaponAttackTriggerer triggerer, Weapon weapon)
	{
	}
	
	public bool OnWeaponWillAttack(WeaponAttackTriggerer triggerer, Weapon weapon,
		Damageable target, ref float chargeTime)
	{
		// Grenades will not be blocked
		if(triggerer == supportWeaponTriggerer)
		{
			if(appearanceManager != null)
			{
				appearanceManager.LoadAppearanceForWeapon(weapon.type, weaponAnimator);

				animator.SetBool( HashedParameters.B_ALIVE, !damageable.isDead );

				LockActions();
			}

			return true;
		}
		
		// Now make sure that the close combat is right option here
        bool closeCombatAttack = false;

        // An attack from the basic weapon becomes a close combat attack only when the player is
        // not aiming up, the shot is not charged, the player is landed and targets are in reach.
        if(triggerer == basicWeaponTriggerer && closeCombatWeapon != null)
        {
            // If the triggerer is pointing up, it should use the typical attack
            Directions direction = userInput.directionalInput.VectorToDirection();

            if(!direction.Contains(Directions.Up)) closeCombatAttack = true;

            // In case the triggerer is charged (using Joystic only)
            closeCombatAttack = closeCombatAttack && !basicWeaponTriggerer.weapon.isCharged;

            closeCombatAttack = closeCombatAttack && moveController.isLanded &&
                closeCombatWeapon.HasTargetsAvailable(true);

            if(!closeCombatAttack && closeCombatLoaded)
            {
                OnWeaponAnimationEnded(closeCombatWeapon);
            }
        }

        if(closeCombatAttack)
        {
			if(appearanceManager != null)
			{
				appearanceManager.LoadAppearanceForWeapon(closeCombatWeapon.type, weaponAnimator);
				
				weaponAnimator.SetBool(HashedParameters.B_CROUCH, moveController.isCrouching);
			}
			
            currentWeaponTriggerer = closeCombatTriggerer;

            closeCombatWeapon.Attack();

            // Returning false cancels the basic weapon's own shot because the close combat weapon
            // has attacked in its place.
            return false;
        }
		
		return true;
	}
	
	/// <summary>
	/// Raises the grenade thrown event. Sent from a weapon triggerer 
	/// </summary>
	public void OnGrenadeThrown()
	{
		UnlockActions();
		
		if(appearanceManager != null)
		{
			Weapon weapon = basicWeaponTriggerer.weapon;
			
			// The appearance falls back to the basic weapon when there is no current weapon.
			if(currentWeaponTriggerer != null && currentWeaponTriggerer.weapon != null)
			{
				weapon = currentWeaponTriggerer.weapon;
			}
			
			appearanceManager.LoadAppearanceForWeapon( weapon.type, weaponAnimator);
			
			animator.SetBool( HashedParameters.B_ALIVE, !damageable.isDead );
		}
	}

    #endregion
    #region close combat animation

    public void OnCloseCombatPerformAttack()
    {
        if(closeCombatWeapon == null) return;

        closeCombatWeapon.EnableAttackWithAnimation();
    }

    public void OnCloseCombatAnimationEnded()
    {
        if(closeCombatWeapon != null) closeCombatWeapon.AnimationEnded();
    }

    #endregion
    #region weapon delegate events

    public void OnWeaponReady(Weapon weapon)
	{}

	public void OnWeaponWillAttackTarget(Weapon weapon, Damageable damageable,
		Damage[] damagesToApply)
	{}

	public void OnWeaponAttacked(Weapon weapon)
	{}

	public void OnWeaponTargetDead(Weapon weapon)
	{}

	public void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
	{}

	public void OnWeaponAnimationEnded(Weapon weapon_)
	{
        if(appearanceManager != null)
        {
            // Make sure the player uses the proper weapon assigned
            currentWeaponTriggerer = basicWeaponTriggerer;

            // The basic weapon is restored after a close combat animation. The joystick is
            // re-applied so the restored pose matches the current aim.
            Weapon weapon = currentWeaponTriggerer.weapon;
            
            appearanceManager.LoadAppearanceForWeapon(weapon.type, weaponAnimator);

            animator.SetBool(HashedParameters.B_ALIVE, !damageable.isDead);
            
            // Since the triggerer stills charging, the appearance manager
            // shuts down this event too soon. Must call it again to ensure its
            // proper visibility
            OnJoystickEvent(userInput.directionalInput);
		}
    }

    #endregion
}
