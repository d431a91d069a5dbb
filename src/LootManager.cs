/*
 * Drops loot where troops are defeated and sprays coins from money springs. A defeated troop may
 * leave one item, chosen from the entries its level qualifies for. SpawnMoney queues a spring;
 * Update advances each spring on InGameTime.deltaTime and, once per elapsed interval, throws one
 * pooled coin of a random denomination no larger than the money still pending, dropping the spring
 * once empty. Start must run first: it builds the coin pools, sorts coins ascending by amount and
 * items descending by minimum level, and sizes the item buffer.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using GARNOVO;
using System.Linq;

public class LootManager : MonoBehaviour
{
    /// <summary>
    /// Interval between coins thrown by one spring, in the units of InGameTime.deltaTime.
    /// </summary>
    const float MONEY_SPRING_FREQUENCY = .1f;

    /// <summary>
    /// One coin denomination with its prefab and pool; GetCoinObject returns null until UpdatePool
    /// has run.
    /// </summary>
    [Serializable]
    public class CoinToPrefab
    {
        public int amount;
        public GameObject prefab;

        public EntityPool<MoneyItem> pool { get; protected set; }

        public void UpdatePool() {
            pool = EntityPool<MoneyItem>.GetPoolForGameObject(prefab, poolSize: 3);
        }

        public void DisposeCoinObject(MoneyItem coin) {
            if (coin == null || pool == null)
            {
                return;
            }
            pool.Destroy(coin);
        }

        public MoneyItem GetCoinObject() {
            if(pool == null) {
                return null;
            }
            return pool.Create();
        }
    }


    /// <summary>
    /// Money still to be thrown from one point, with a timer pacing the throws.
    /// </summary>
    [Serializable]
    public class MoneySpring
    {
        public int pendingMoney;
        public Vector3 initialPosition;
        public float repelForce;
        float currentTime;
        public bool randomDirections;

        public MoneySpring(int amount, Vector3 position, float force, bool randomDirections_)
        {
            pendingMoney = amount;
            initialPosition = position;
            repelForce = force;
            randomDirections = randomDirections_;
            currentTime = 0;
        }

        /// <summary>
        /// Returns true at most once per call and keeps the remainder; e.g. 0.07 then 0.05 gives
        /// 0.12, which returns true and leaves 0.02, so a long frame is made up by throws on later
        /// frames.
        /// </summary>
        public bool UpdateSpringTime(float deltaTime)
        {
            currentTime += deltaTime;
            if (currentTime > MONEY_SPRING_FREQUENCY)
            {
                currentTime -= MONEY_SPRING_FREQUENCY;
                return true;
            }
            return false;
        }

        public bool IsDepleted()
        {
            return pendingMoney <= 0;
        }
    }

    public List<ProbabilityToPrefab> itemProbabilities = new List<ProbabilityToPrefab>();
    public GameObject itemContainerPrefab;

    [SerializeField]
    protected List<CoinToPrefab> coinsToPrefabs = new List<CoinToPrefab>();

    protected static LootManager mInstance;
    public static LootManager instance {
        get { return mInstance; }
        protected set { mInstance = value; }
    }

    /// <summary>
    /// First instance wins; a later copy destroys only this component, not its GameObject.
    /// </summary>
    void Awake() {
        if(mInstance == null) {
            instance = this;
        }
        else if(mInstance != this) {
            Destroy(this);
        }
    }

    void Start() {
        Troop.defeatedListeners += OnTroopDead;
        for(int i = 0; i < coinsToPrefabs.Count; i++) {
            coinsToPrefabs[i].UpdatePool();
        }
        // Ascending by amount, which ThrowCoinFromSpring relies on.
        coinsToPrefabs.Sort((a, b) => {
            var val = a.amount - b.amount;
            if (val == 0) return 0;
            return val > 0 ? 1 : -1;
        });
        // Descending by minTroopLevel.
        itemProbabilities.Sort((a, b) => {
            var val = a.minTroopLevel - b.minTroopLevel;
            if (val == 0) return 0;
            return val < 0 ? 1 : -1;
        });

       // LootObject stores at most one prefab per probability entry, so this length always
       // suffices.
       itemPrefabs = new GameObject[itemProbabilities.Count];
    }

    void OnDestroy() {
        if (mInstance == this) {
            mInstance = null;
        }

        Troop.defeatedListeners -= OnTroopDead;
    }

    protected List<MoneySpring> currentSprings = new List<MoneySpring>(5);
    /// <summary>
    /// Depletion is checked only after a throw; stepping i back after RemoveAt keeps the following
    /// spring from being skipped.
    /// </summary>
    void Update() {
        float deltaTime = InGameTime.deltaTime;
        for(int i = 0; i < currentSprings.Count; i++) {
            var spring = currentSprings[i];
            if (spring.UpdateSpringTime(deltaTime)) {
                ThrowCoinFromSpring(spring);
                if (spring.IsDepleted()) {
                    currentSprings.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    protected void ThrowCoinFromSpring(MoneySpring spring) {
        int amount = 1;

        // With coins 1, 5 and 10 and 7 pending, the loop stops at index 2, so a 1 or a 5 is
        // thrown.
        int index = 0;
        for(; index < coinsToPrefabs.Count; index++) {
            var coin = coinsToPrefabs[index];
            if(coin.amount > spring.pendingMoney) {
                break;
            }
        }

        // No denomination fits the pending amount, so nothing is thrown.
        if(index == 0) {
            return;
        }
        amount = coinsToPrefabs[UnityEngine.Random.Range(0, index)].amount;

        var coinObject = CoinForAmount(amount);
        if (coinObject == null) {
            return;
        }

        // Money is subtracted only once a coin object was obtained.
        spring.pendingMoney -= amount;

        coinObject.transform.position = spring.initialPosition + transform.up * .5f;

        var rb2d = coinObject.GetComponent<Rigidbody2D>();
        if(rb2d == null) {
            return;
        }

        // Without random directions the impulse has x between -1 and 1 and y between 0.5 and 1.5,
        // so coins fly upward.
        if (!spring.randomDirections) {
            rb2d.AddForce(new Vector2((UnityEngine.Random.value - .5f) * 2, UnityEngine.Random.value + .5f) * spring.repelForce, ForceMode2D.Impulse);
        }
        else {
            rb2d.AddForce(UnityEngine.Random.insideUnitCircle * 2 * spring.repelForce, ForceMode2D.Impulse);
        }
        coinObject.OnMoneyThrown();
    }

    /// <summary>
    /// Nothing is thrown here; the first coin leaves once Update's timer passes the interval.
    /// </summary>
    public void SpawnMoney(int amount, Vector3 from, float repelForce, bool randomDirections) {
        MoneySpring currentSpring = new MoneySpring(amount, from, repelForce, randomDirections);
        currentSprings.Add(currentSpring);
    }


    /// <summary>
    /// Needs an exact amount match; the coin records its amount and the prefab it was pooled from.
    /// </summary>
    protected MoneyItem CoinForAmount(int amount) {
        CoinToPrefab coinPrefab = null;
        for (int i = 0; i < coinsToPrefabs.Count; i++) {
            var coin = coinsToPrefabs[i];
            if (coin.amount == amount) {
                coinPrefab = coin;
                break;
            }
        }

        if (coinPrefab == null) {
            return null;
        }

        var coinObject = coinPrefab.GetCoinObject();
        if (coinObject != null) {
            coinObject.amount = amount;
            coinObject.moneyPrefabForPool = coinPrefab.prefab;
        }
        return coinObject;
    }

    protected void OnTroopDead(Troop troop) {
        LootObject(troop.transform.position, troop.level, UnityEngine.Random.value);
    }

    [Serializable]
    public struct ProbabilityToPrefab {
        public int minTroopLevel;
        public float probability;
        public GameObject itemPrefab;
    }

    protected GameObject[] itemPrefabs = new GameObject[0];
    public void LootObject(Vector3 position, int troopLevel, float itemProbability = .5f) {
        if (itemProbabilities.Count == 0 || troopLevel == 0) {
            return;
        }

        int prefabCount = 0;
        for (int i = 0; i < itemProbabilities.Count; i++) {
            var itemProb = itemProbabilities[i];
            if (itemProb.minTroopLevel > troopLevel) {
                continue;
            }
            // Threshold falls as the troop outlevels the entry; e.g. roll 0.8, level 3, minimum 1
            // gives 0.8 / 3 ≈ 0.27, so probability 0.3 qualifies, while minimum 3 would need 0.8.
            float prob = itemProbability / ((troopLevel - itemProb.minTroopLevel) + 1);
            if (itemProb.probability < prob) {
                continue;
            }

            itemPrefabs[prefabCount] = itemProb.itemPrefab;
            prefabCount++;
        }

        if (prefabCount == 0) {
            return;
        }


        // One qualifying prefab is picked uniformly.
        var prefab = itemPrefabs[UnityEngine.Random.Range(0, prefabCount)];

        // Prefabs without a PickableItem are wrapped in a container built from
        // itemContainerPrefab; others are placed directly.
        if (prefab.GetComponent<PickableItem>() == null) {
            var itemContainer = GameObjectUtils.Instantiate<PickableItem>(itemContainerPrefab);
            if (itemContainer == null) {
                return;
            }

            itemContainer.transform.position = position;
            itemContainer.AssignItemPrefab(prefab);
        }
        else {
            var containerObject = GameObjectUtils.Instantiate(prefab);
            containerObject.transform.position = position;
        }
    }
}
