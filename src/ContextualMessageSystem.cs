/*
 * Shows floating text at world points or attached to transforms: plain messages, damage numbers,
 * item pickups, money and experience. A single instance registered in Awake holds one pool per
 * message kind, built in Start from whichever prefabs are assigned. The static Show methods go
 * through that instance and do nothing when none exists. Each shown message records its pool, and
 * MessageEnded returns it there, falling back to the general pool. Damage messages are looked up
 * per entity so repeated hits add into one number, and money messages are reused per player while
 * still visible.
 */
using UnityEngine;
using System;

public class ContextualMessageSystem : MonoBehaviour
{
    /// <summary>
    /// Backing field for instance; every static method checks it first, so calls made before Awake
    /// or after OnDestroy are ignored.
    /// </summary>
    protected static ContextualMessageSystem mInstance;

    public GameObject messagePrefab;
    protected EntityPool<ContextualMessage> messagePool;

    [UnityEngine.SerializeField]
    protected GameObject damageMessagePrefab;
    protected CircularExtensibleEntityPool<ContextualMessage> damageMessagePool;
    
    [SerializeField]
    protected GameObject playerDamageMessagePrefab;
    protected CircularExtensibleEntityPool<ContextualMessage> playerDamageMessagePool;

    public GameObject itemMessagePrefab;
    protected EntityPool<ContextualMessage> itemMessagePool;
    
    public GameObject moneyMessagePrefab;
    protected EntityPool<ContextualMessage> moneyMessagePool;

    public GameObject xPMessagePrefab;
    protected EntityPool<ContextualMessage> xPMessagePool;
    
    public static ContextualMessageSystem instance
    {
        get
        {
            return mInstance;
        }

        protected set
        {
            mInstance = value;
        }
    }

    public bool showZeroDamage;
    [SerializeField]
    protected int maxRecycledDamageMessages = 10;
    /// <summary>
    /// Current money message for each player, indexed by playerID minus one and grown on demand by
    /// ShowMoneyMessage.
    /// </summary>
    protected ContextualMessage[] playerMoneyMessages = new ContextualMessage[0];

    private void Awake()
    {
        if (mInstance == null)
        {
            instance = this;
        }
        else
        {
            // A second copy removes only its own component with Destroy(this), leaving its
            // GameObject in place, and returns early.
            if (mInstance != this)
            {
                Destroy(this);
                return;
            }
        }
    }

    private void Start()
    {
        // Pools are made only for assigned prefabs, so a missing prefab leaves that pool field
        // null; ShowDamageMessage checks for this and falls back or returns.
        if (messagePrefab != null)
        {
            messagePool = EntityPool<ContextualMessage>.GetPoolForGameObject(messagePrefab, 3);
        }

        if (damageMessagePrefab != null)
        {
            damageMessagePool = new CircularExtensibleEntityPool<ContextualMessage>(damageMessagePrefab, 30, 30);
        }

        if (playerDamageMessagePrefab != null)
        {
            playerDamageMessagePool = new CircularExtensibleEntityPool<ContextualMessage>(playerDamageMessagePrefab, 2, 2);
        }

        if (itemMessagePrefab != null)
        {
            itemMessagePool = EntityPool<ContextualMessage>.GetPoolForGameObject(itemMessagePrefab, 3);
        }

        if (moneyMessagePrefab != null)
        {
            moneyMessagePool = EntityPool<ContextualMessage>.GetPoolForGameObject(moneyMessagePrefab, 3);
        }

        if (xPMessagePrefab != null)
        {
            xPMessagePool = EntityPool<ContextualMessage>.GetPoolForGameObject(xPMessagePrefab, 3);
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears pools and resets the singleton, so destroying a
        // rejected duplicate leaves the live system untouched.
        if (mInstance == this)
        {
            instance = null;

            if (messagePool != null)
            {
                messagePool.Clear();
            }

            if (damageMessagePool != null)
            {
                damageMessagePool.Clear();
            }

            if (playerDamageMessagePool != null)
            {
                playerDamageMessagePool.Clear();
            }

            if (itemMessagePool != null)
            {
                itemMessagePool.Clear();
            }

            if (moneyMessagePool != null)
            {
                moneyMessagePool.Clear();
            }
        }
    }

    public static void ShowMessage(string text, Vector3 position, float seconds = 3, MessageMood mood = MessageMood.Normal, float delay = 0)
    {
        if (mInstance == null)
            return;

        // No pool is set on this message, so MessageEnded returns it to messagePool through its
        // null fallback.
        ContextualMessage message = instance.messagePool.Create();
        message.ShowMessage(text, seconds, mood, position, delay);
    }

    public static void ShowMessage(string text, Transform objectToFollow, float seconds = 3, MessageMood mood = MessageMood.Normal, float delay = 0)
    {
        if (mInstance == null)
            return;

        ContextualMessage message = instance.messagePool.Create();
        // No position is passed here; the message is attached to objectToFollow on the next line.
        message.ShowMessage(text, seconds, mood, delay);
        message.SetObjectToFollow(objectToFollow);
    }

    public static GameObject ShowCustomMessage(string text, Transform objectToFollow, EntityPool<ContextualMessage> messagePool_, float seconds = 3, MessageMood mood = MessageMood.Normal)
    {
        if (mInstance == null)
            return null;

        // The caller supplies the pool, and recording it on the message lets MessageEnded return
        // it there rather than to messagePool.
        ContextualMessage message = messagePool_.Create();
        message.pool = messagePool_;
        message.ShowMessage(text, seconds, mood, 0);
        message.SetObjectToFollow(objectToFollow);
        return message.gameObject;
    }

    public static void ShowDamageMessage(object entity, int damageAmount, Vector3 position, TeamID teamID, bool showEvenZero = false, float seconds = 1)
    {
        if (mInstance == null)
            return;

        // Zero damage is skipped unless the caller or the showZeroDamage field asks for it.
        if ((damageAmount == 0) && !showEvenZero && !instance.showZeroDamage)
        {
            return;
        }

        CircularExtensibleEntityPool<ContextualMessage> damageMessagePool_ = instance.damageMessagePool;

        // Player1 and Player2 use the player damage pool when one exists, otherwise the shared
        // damage pool.
        if ((teamID == TeamID.Player1) || (teamID == TeamID.Player2))
        {
            if (instance.playerDamageMessagePool != null)
            {
                damageMessagePool_ = instance.playerDamageMessagePool;
            }
        }

        if(damageMessagePool_ == null)
        {
            return;
        }

        // The entity is passed as the key, and the returned message's current value is added to
        // the new amount: a message holding 5 that takes a 3-point hit shows 8.
        ContextualMessage message = damageMessagePool_.GetOrCreateEntity(entity);
        message.pool = damageMessagePool_;

        damageAmount += message.GetCurrentValue();

        // The sign of the summed total picks the mood: positive is Bad, zero Normal, negative
        // Good.
        if (damageAmount > 0)
        {
            message.ShowNumber(damageAmount, false, seconds, MessageMood.Bad, position, 0);
        }
        else if (damageAmount == 0)
        {
            message.ShowNumber(damageAmount, false, seconds, MessageMood.Normal, position, 0);
        }
        else
        {
            message.ShowNumber(damageAmount, false, seconds, MessageMood.Good, position, 0);
        }
    }

    public static void ShowItemMessage(PickableItem item, Transform objectToFollow, float seconds = 2)
    {
        if (mInstance == null)
            return;

        ContextualMessage message = instance.itemMessagePool.Create();
        message.pool = instance.itemMessagePool;

        // Position is zero because the message is attached to objectToFollow on the next line.
        message.ShowMessageForItem(item, seconds, MessageMood.Good, GARNOVO.Math.Constants.V3_ZERO, 0);
        message.SetObjectToFollow(objectToFollow);
    }

    public static void ShowItemMessage(PickableItem item, Vector3 position, float seconds = 2)
    {
        if (mInstance == null)
            return;

        ContextualMessage message = instance.itemMessagePool.Create();
        message.pool = instance.itemMessagePool;

        message.ShowMessageForItem(item, seconds, MessageMood.Good, position, 0);
    }

    public static void ShowMoneyMessage(PlayerActionManager player, int amount, Vector3 position, float seconds)
    {
        if (mInstance == null)
            return;

        int playerID = player.playerID;

        // playerID is used as 1-based: with a length-1 array, player 3 grows it to length 3 and
        // uses slot 2.
        if (instance.playerMoneyMessages.Length < playerID)
        {
            System.Array.Resize(ref instance.playerMoneyMessages, playerID);
        }

        ContextualMessage message = instance.playerMoneyMessages[playerID - 1];
        // A player's previous money message is reused while still active in the hierarchy; once
        // inactive, a fresh one comes from moneyMessagePool.
        if ((message == null) || !message.gameObject.activeInHierarchy)
        {
            message = instance.moneyMessagePool.Create();
            message.pool = instance.moneyMessagePool;
            instance.playerMoneyMessages[playerID - 1] = message;
        }

        // Positive amounts show Good, zero and negative show Bad; the position is zero since the
        // message then follows the player's transform.
        if (amount > 0)
        {
            message.ShowNumber(amount, true, seconds, MessageMood.Good, GARNOVO.Math.Constants.V3_ZERO, 0);
        }
        else
        {
            message.ShowNumber(amount, true, seconds, MessageMood.Bad, GARNOVO.Math.Constants.V3_ZERO, 0);
        }

        message.SetObjectToFollow(player.transform);
    }

    public static void ShowExperienceMessage(int amount, Vector3 position, float seconds)
    {
        if (mInstance == null)
            return;

        ContextualMessage message = instance.xPMessagePool.Create();
        message.pool = instance.xPMessagePool;

        if (amount > 0)
        {
            // An amount of exactly 1 is displayed as 0; larger positive amounts show unchanged as
            // Good, zero or negative as Bad.
            if (amount == 1)
            {
                amount = 0;
            }

            message.ShowNumber(amount, true, seconds, MessageMood.Good, position, 0);
        }
        else
        {
            message.ShowNumber(amount, true, seconds, MessageMood.Bad, position, 0);
        }
    }

    /// <summary>
    /// Returns the message to the pool it came from, or to the general pool.
    /// </summary>
    public static void MessageEnded(ContextualMessage message)
    {
        // Calls after the system is gone, or with a null message, do nothing, and the message is
        // returned to no pool.
        if (mInstance == null || message == null)
        {
            return;
        }

        (message.pool ?? instance.messagePool).Destroy(message);
    }
}
