/*
 * Base for collectable items that spawn a model, count down to vanishing, and fly to a touching
 * player to be collected. OnEnable creates the model under modelParent once, triggers its
 * initialization animation and makes the rigidbody dynamic. Update advances the vanish timer and,
 * during a flight, moves the item toward the player. On arrival, AssignToPlayersNeeded hands the
 * item to one player or to all players. It plays the pickup sound for each player and calls the
 * abstract AssignToPlayer. It then raises the static pickedListeners event, and the object is
 * destroyed.
 */
using GARNOVO;
using GARNOVO.FMODExtensions;
using UnityEngine;

public abstract class PickableItem : MonoBehaviour
{
    [SerializeField]
    protected FMODEventWrapper pickUpEvent = null;

    protected bool flyingToPlayer = false;

    public Transform modelParent = null;

    public bool shareAllPlayers = false;

    public GameObject itemPrefab = null;
    protected GameObject item = null;
    [SerializeField]
    protected Animator itemAnimator = null;

    public float vanishTime = 10.0f;
    public float flySpeed = 5;

    public string descriptiveName = "";

    [SerializeField]
    protected Rigidbody2D rigidbody = null;
    protected bool simulated = false;

    /// <summary>
    /// The trigger names are hashed once, so animator calls never hash the strings again.
    /// </summary>
    public static int hashed_TR_Initialized = Animator.StringToHash("TR_Initialized");
    public static int hashed_TR_Picked = Animator.StringToHash("TR_Picked");

    protected PlayerActionManager playerFlyingTo = null;
    protected Transform targetTransform = null;
    protected float currentTime = 0.0f;

    public delegate void ItemPickedEvent(PlayerActionManager[] players, PickableItem item);
    /// <summary>
    /// Static, so one subscriber hears pickups of every item type through OnItemAssigned.
    /// </summary>
    public static ItemPickedEvent pickedListeners = null;

    // Use this for initialization
    protected virtual void Start()
    {
        pickUpEvent.Initialize(this.transform);

        if (rigidbody == null)
        {
            rigidbody = GetComponent<Rigidbody2D>();
        }
    }

    protected virtual void OnEnable()
    {        
        // The model is created only on the first enable and reused on later ones. item stays null
        // if no itemPrefab is set.
        if (item == null && itemPrefab != null)
        {
            item = GameObjectUtils.Instantiate(itemPrefab, true, modelParent);
            if (item != null)
            {
                item.transform.localPosition = Vector3.zero;
                itemAnimator = item.GetComponentInChildren<Animator>();
            }
        }

        if (itemAnimator != null && itemAnimator.isActiveAndEnabled)
        {
            itemAnimator.SetTrigger(hashed_TR_Initialized);
        }

        if (rigidbody != null)
        {
            rigidbody.simulated = true;
            rigidbody.bodyType = RigidbodyType2D.Dynamic;
        }

        // Clearing the flight state and timer gives a re-enabled item a fresh vanish countdown.
        flyingToPlayer = false;
        playerFlyingTo = null;
        currentTime = 0.0f;
    }
    
    void Update()
    {	
        //Destruction
        if (vanishTime > 0)
        {
            // A vanishTime of zero or less turns the countdown off. The F_GENERIC float receives
            // the elapsed fraction, so 5 of 10 seconds gives 0.5.
            currentTime += InGameTime.deltaTime;

            if (currentTime >= vanishTime)
            {
                currentTime = vanishTime;
                if (this.gameObject != null && this.gameObject.activeInHierarchy)
                {
                    DestroyItem();
                    return;
                }
            }

            if (itemAnimator != null && itemAnimator.isActiveAndEnabled)
            {
                itemAnimator.SetFloat(HashedParameters.F_GENERIC, currentTime / vanishTime);
            }
        }

        if (flyingToPlayer)
        {
            FlyToPlayer(playerFlyingTo);
        }
    }

    public virtual void DestroyItem()
    {
        Destroy(this.gameObject);
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {        
        // An item already in flight ignores other players, so the first player to touch it gets
        // it.
        if (flyingToPlayer)
        {
            return;
        }

        var player = other.GetComponentInParent<PlayerActionManager>();
        if (player != null)
        {
            playerFlyingTo = player;
            targetTransform = player.transform;

            flyingToPlayer = true;

            if (rigidbody != null)
            {
                // Physics is switched off during the flight, so the body does not push against the
                // manual movement.
                rigidbody.simulated = false;
            }
        }
    }
   
    protected void FlyToPlayer(PlayerActionManager player)
    {
        // If the target player is missing or dead, the flight ends and physics resumes. The item
        // stays where it is until another player touches it.
        if (player == null || player.damageable.isDead)
        {
            flyingToPlayer = false;
            if (rigidbody != null)
            {
                rigidbody.simulated = true;
            }
            return;
        }

        
        float speed = flySpeed;
        // Moves flySpeed units per second straight at the target. A squared distance under 0.1,
        // about 0.32 units, counts as arrival.
        transform.position += (targetTransform.position - transform.position).normalized * InGameTime.deltaTime * speed;
        var sqrMagnitude = (transform.position - targetTransform.position).sqrMagnitude;
        if (sqrMagnitude < 0.1f)
        {
            if (rigidbody != null)
            {
                rigidbody.simulated = true;
            }

            AssignToPlayersNeeded(player);

            flyingToPlayer = false;
            DestroyItem();
        }
    }
 

    public void AssignItemPrefab(GameObject itemPrefab_)
    { 
        if (item != null)
        {
            // Any existing model is destroyed before the new prefab is spawned in its place.
            Destroy(item);
        }
        
        itemPrefab = itemPrefab_;
        item = GameObjectUtils.Instantiate(itemPrefab, true, modelParent);
        if (item != null)
        {
            item.transform.localPosition = Vector3.zero;
        }
    }
        
    public string GetDescriptiveName()
    {
        return descriptiveName;
    }

    protected void AssignToPlayersNeeded(PlayerActionManager firstPlayer)
    {
        // With shareAllPlayers, every player returned by GetPlayers receives the item; otherwise
        // only the player it flew to. Null entries are skipped.
        var players = shareAllPlayers ? PlayerActionManager.GetPlayers() : new PlayerActionManager[] { firstPlayer };

        // Subclass hook called once before any player is assigned. The base version does nothing.
        OnItemWillBeAssigned(players);

        for (int p=0; p< players.Length; p++)
        {
            var player = players[p];
            if (player == null)
            {
                continue;
            }

            if (pickUpEvent != null)
            {
                pickUpEvent.Start(false);
            }

            AssignToPlayer(player);
        }

        OnItemAssigned(players);
    }

    protected virtual void OnItemWillBeAssigned(PlayerActionManager[] players)
    {
        
    }

    protected virtual void OnItemAssigned(PlayerActionManager[] players)
    {
        if (pickedListeners != null)
        {
            pickedListeners(players, this);
        }
    }

    public abstract void AssignToPlayer(PlayerActionManager player);
       
    public virtual string GetMessageName()
    {
        return descriptiveName;
    }
}
