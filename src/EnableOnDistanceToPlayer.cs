/*
 * Every secondsBetweenUpdates of in-game time, it enables or disables the listed behaviours and
 * game objects, and optionally simulation of its own Rigidbody2D. The decision depends on whether
 * this object's area matches the session's current city area and on its distance to player 1.
 * Changes are applied only when the decided state differs from the last one applied, unless an
 * update is forced.
 */
using UnityEngine;


public class EnableOnDistanceToPlayer : MonoBehaviour
{
    public Behaviour[] behaviours = new Behaviour[0];
    public GameObject[] gameObjects = new GameObject[0];

    protected Rigidbody2D rigidbody;
    public bool disableRigidbody = true;

    public float distanceToPlayer = 10.0f;
    /// <summary>
    /// The squared value is cached in Start, so changing distanceToPlayer afterwards has no effect.
    /// </summary>
    protected float sqrDistanceToPlayer = 10.0f;

    public float secondsBetweenUpdates = 1.0f;
    protected float nextUpdate = 0.0f;

    public bool enableInDistance = true;
    bool stateEnabled = false;
    protected PlayerActionManager player;

    /// <summary>
    /// -1 means the area has not been looked up yet; CheckUpdateObjects resolves it on first use.
    /// </summary>
    protected int currentArea = -1;

    [SerializeField]
    protected bool ignoreAreaID = false;

    #region Unity Events

    void Start()
    {
        player = PlayerActionManager.GetPlayerForID(1);
        sqrDistanceToPlayer = distanceToPlayer * distanceToPlayer;

        if(disableRigidbody)
            rigidbody = GetComponent<Rigidbody2D>();

        CheckUpdateObjects(true);
    }

    void OnEnable()
    {
        CheckUpdateObjects(true);
        // Cleared after the forced check, so the next CheckUpdateObjects looks up the area again.
        currentArea = -1;
    }

    void UpdateAreaID()
    {
        currentArea = GameSessionManager.instance.AreaIDForPosition(transform.position);
    }

    void Update()
    {
        if(nextUpdate < InGameTime.time)
        {
            CheckUpdateObjects();
            nextUpdate = InGameTime.time + secondsBetweenUpdates;
        }
    }
        
    #endregion

    protected void CheckUpdateObjects(bool forceUpdate = false)
    {
        if(currentArea == -1) UpdateAreaID();

        // Outside the current city area, objects are disabled whatever the distance, unless
        // ignoreAreaID is set.
        var enableObjects = (ignoreAreaID || GameSessionManager.instance.currentCityArea == currentArea);
        if(player == null)
        {
            player = PlayerActionManager.GetPlayerForID(1);
            if(player == null) return;
            // The first time player 1 is found, the state is applied even if it matches the last
            // one.
            forceUpdate = true;
        }

        if(enableObjects)
        {
            var distanceSatisfied = (player.transform.position - transform.position).sqrMagnitude < sqrDistanceToPlayer;
            // Example: with enableInDistance false and the player within range, the objects are
            // disabled, so they stay active only while the player is farther away.
            enableObjects = distanceSatisfied == enableInDistance;
        }
            
        // Skips redundant toggling when nothing changed.
        if(!forceUpdate && stateEnabled == enableObjects)
            return;

        for(int i = 0; i < behaviours.Length; i++)
        {
            var behaviour = behaviours[i];
            if(behaviour != null)
            {
                behaviour.enabled = enableObjects;
            }
        }

        for(int i = 0; i < gameObjects.Length; i++)
        {
            var gameObject = gameObjects[i];
            if(gameObject != null)
            {
                gameObject.SetActive(enableObjects);
            }
        }

        if(disableRigidbody && rigidbody != null)
        {
            rigidbody.simulated = enableObjects;
        }

        stateEnabled = enableObjects;
    }
}
