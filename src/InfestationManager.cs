/*
 * Tracks enemy hives, the districts they infest and the monsters they spawn, grouped by city area
 * ID, and keeps all of it across scene loads in one persistent instance. Hives arrive through
 * HiveCreated and are queued until Initialize enables the manager on a vehicle level. Each hive is
 * then bound to a district, and the monsters it spawns are recorded per area. On an area change,
 * that area's monsters are rebuilt and its district list becomes currentDistricts, whose timers
 * Update counts down. District end events come back through OnDistrictControlled and are forwarded
 * to infestationEndListeners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InfestationManager : MonoBehaviour
{
    #region Delegates
    
    /// <summary>
    /// Raised for every district end that OnDistrictControlled handles: true when the district was
    /// saved, false when it was lost.
    /// </summary>
    public InfestedDistrict.DistrictEndEvent infestationEndListeners;
    #endregion

    #region Support classes

    /// <summary>
    /// Saved state of one spawned monster, used to rebuild it when its area is entered again;
    /// damageable points at the live instance so OnLevelLoaded can copy its health back.
    /// </summary>
    public class MonsterInfo
    {
        public Vector3 position;
        public TroopType troopType;
        public Damageable damageable;
        public int health;

        public MonsterInfo(Vector3 position_, TroopType troopType_, int health_)
        {
            position = position_;
            troopType = troopType_;
            health = health_;
        }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Returns the cached instance, otherwise the first one found in the scene, otherwise one
    /// instantiated from the InfestationManager resource; it can still return null if that resource
    /// is missing or lacks the component.
    /// </summary>
    public static InfestationManager instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType<InfestationManager>();
                if (mInstance == null)
                {
                    GameObject go = Instantiate(Resources.Load("InfestationManager")) as GameObject;
                    if (go != null)
                    {
                        mInstance = go.GetComponent<InfestationManager>();
                    }
                }
            }
            return mInstance;
        }
        protected set
        {
            mInstance = value;
        }
    }
    public static bool instanceAvailable
    {
        get
        {
            return (mInstance != null);
        }
    }

    #endregion

    #region Fields
    protected static InfestationManager mInstance;

    public List<EnemyHive> activeHives = new List<EnemyHive>(10); 
    /// <summary>
    /// Hives reported while the manager is disabled wait here until Initialize processes them in
    /// arrival order.
    /// </summary>
    protected Queue<EnemyHive> pendingHives = new Queue<EnemyHive>(10);

    public float minInitialSeconds = 200;
    public float maxInitialSeconds = 600;

    public float threatPerEnemy = 1f;
    public float threatFactorPerHive = 0.5f;

    /// <summary>
    /// Monster records per area ID; currentMonsters normally refers to one of these lists, so
    /// changes made through it change the stored record.
    /// </summary>
    protected Dictionary<int, List<MonsterInfo>> monstersPerArea = new Dictionary<int, List<MonsterInfo>>();

    protected List<MonsterInfo> currentMonsters = new List<MonsterInfo>(8);

    protected List<InfestedDistrict> currentDistricts = new List<InfestedDistrict>();
    /// <summary>
    /// Districts per area ID; currentDistricts is the same list object as the current area's entry,
    /// not a copy.
    /// </summary>
    protected Dictionary<int, List<InfestedDistrict>> districtsPerArea = new Dictionary<int, List<InfestedDistrict>>(5);
    #endregion

    #region Unity loop

    private void Awake()
    {
        if (mInstance == null)
        {
            // The first manager becomes the singleton and survives scene loads; any later copy
            // destroys itself and returns before subscribing, so events are handled only once.
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (mInstance != this)
        {
            Destroy(gameObject);
            return;
        }
        GameSessionManager.areaListeners += OnAreaChanged;
        UISceneLoader.willLoadListeners += OnLevelLoaded;
    }

    private void OnDestroy()
    {
        if (mInstance == this)
        {
            instance = null;
        }

        var enu = districtsPerArea.GetEnumerator();
        while (enu.MoveNext())
        {
            var districts = enu.Current.Value;
            for (int i = 0; i < districts.Count; i++)
            {
                var district = districts[i];
                if (district != null)
                {
                    district.endListeners -= OnDistrictControlled;
                }
            }
        }
        monstersPerArea.Clear();

        GameSessionManager.areaListeners -= OnAreaChanged;
        UISceneLoader.willLoadListeners -= OnLevelLoaded;
    }

    #endregion

    #region Session Management
    public void Initialize()
    {
        // Runs only on a vehicle level; elsewhere the manager stays disabled, Update stops, and
        // newly created hives keep being queued.
        enabled = MissionManager.instance.playingVehicleLevel;
        if (enabled == false)
            return;

        while (pendingHives.Count > 0)
        {
            HiveCreated(pendingHives.Dequeue());
        }

        OnAreaChanged(GameSessionManager.instance.currentCityArea);

        
    }
    #endregion
    #region Update
    private void Update()
    {
        float deltaTime = InGameTime.deltaTime;
        if (deltaTime <= 0f)
            return;

        int totalDistricts = currentDistricts.Count;
        // The end event fired from secondsLeft can remove districts during this loop. For example,
        // with 3 districts, if processing index 1 removes it, the count drops to 2, i goes back to
        // 0, and the increment lands on 1, where the next district now sits.
        for (int i = 0; i < currentDistricts.Count; i++)
        {
            var district = currentDistricts[i];
            if (district.isBeingInfested == false)
                continue;

            district.secondsLeft -= deltaTime;

            //checking if the distric list has changed!
            //this might happene if the lvl was completed
            i -= totalDistricts - currentDistricts.Count;
            totalDistricts = currentDistricts.Count;
        }
    }
    #endregion

    #region Persistence
    public void ResetData()
    {
        districtsPerArea.Clear();
        // A new list, as the current one is the area's list in monstersPerArea.
        currentMonsters = new List<MonsterInfo>(8);
        currentDistricts.Clear();
    }
    #endregion

    #region Infestation Management
    /// <summary>
    /// The handler unsubscribes itself first, so later end events from the same district, such as
    /// repeated saved calls from UpdateThreat, no longer reach this manager; a lost district stays
    /// recorded with isLost set so LostDistrictForZipCode can find it.
    /// </summary>
    protected void OnDistrictControlled(InfestedDistrict district , bool savedFromEnemies)
    {
        district.endListeners -= OnDistrictControlled;
        // currentDistricts is the same list stored in districtsPerArea, so this also removes a saved
        // district from its area's record.
        if (savedFromEnemies && currentDistricts.Contains(district))
        {
            currentDistricts.Remove(district);
        }
            

        if (savedFromEnemies == false)
        {
            district.isLost = true;
        }

        if (infestationEndListeners != null)
        {
            infestationEndListeners(district , savedFromEnemies);
        }
    }

    /// <summary>
    /// Binds the hive to its district, creating the district if needed; if the hive should spawn
    /// and is not yet active, its start listener is swapped for stop and monster listeners.
    /// Removing each handler before adding it keeps a hive from being subscribed twice.
    /// </summary>
    protected void OnHiveStartedSpawning(EnemyHive hive)
    {
        InfestedDistrict district = InfestedDistrictForZipCode(hive.zipCode, 
                                    GameSessionManager.instance.AreaIDForPosition(hive.transform.position),
                                    createIfNotFound:true);

        district.OnHiveSpawned(hive);
        if (hive.shouldSpawn && !activeHives.Contains(hive))
        {
            hive.startSpawnListeners -= OnHiveStartedSpawning;
            hive.stopSpawnListeners -= OnHiveStoppedSpawning;
            hive.stopSpawnListeners += OnHiveStoppedSpawning;
            hive.monsterListeners -= OnMonsterSpawned;
            hive.monsterListeners += OnMonsterSpawned;
            activeHives.Add(hive);
        }
            
    }
    /// <summary>
    /// Reverse of OnHiveStartedSpawning: once the hive should no longer spawn, it leaves
    /// activeHives and listens for a restart instead.
    /// </summary>
    protected void OnHiveStoppedSpawning(EnemyHive hive)
    {
        if (hive.shouldSpawn == false && activeHives.Contains(hive))
        {
            hive.stopSpawnListeners -= OnHiveStoppedSpawning;
            hive.startSpawnListeners -= OnHiveStartedSpawning;
            hive.startSpawnListeners += OnHiveStartedSpawning;
            activeHives.Remove(hive);
        }
    }
    /// <summary>
    /// Entry point for new hives; null is ignored, and while the manager is disabled the hive is
    /// queued instead of initialized.
    /// </summary>
    public void HiveCreated(EnemyHive hive)
    {
        if (hive == null)
            return;

        if (enabled == false)
        {
            pendingHives.Enqueue(hive);
            return;
        }

        hive.Initialize(ZipCodeController.instance);
        OnHiveStartedSpawning(hive);
    }

    /// <summary>
    /// Monsters without a Damageable are not recorded; the others are stored under their hive's
    /// area, with the hive's position, so a rebuilt monster reappears at the hive with
    /// initialHealth until a snapshot updates it.
    /// </summary>
    protected void OnMonsterSpawned(EnemyHive hive , Troop monster)
    {
        Damageable damageable = monster.damageable;
        if (damageable == null)
        {
            damageable = monster.GetComponent<Damageable>();
            if (damageable == null)
                return;
        }
        

        List<MonsterInfo> monsters = null;
        MonsterInfo info = null;

        Vector3 position = hive.transform.position;
        int areaID = GameSessionManager.instance.AreaIDForPosition(position);

        if (monstersPerArea.ContainsKey(areaID))
        {
            monsters = monstersPerArea[areaID];
        }
        else
        {
            monsters = new List<MonsterInfo>(8);
            monstersPerArea.Add(areaID , monsters);
            currentMonsters = monsters;
        }

        info = new MonsterInfo(position, monster.type, -1);
        info.health = damageable.initialHealth;
        info.damageable = damageable;
        monsters.Add(info);
    }

    /// <summary>
    /// Rebuilds one recorded monster unless its health is 0 or less, puts it on the army opposing
    /// Player1, and links the new Damageable back to the record so later health snapshots follow
    /// it.
    /// </summary>
    protected void LoadMonster(MonsterInfo monsterInfo)
    {
        if (monsterInfo.health > 0)
        {
            Troop monster;
            var result = TroopManager.instance.ConstructTroop(monsterInfo.troopType ,out monster );

            if (monster == null)
                return;

            monster.transform.position = monsterInfo.position;
            monster.army = Army.GetOpposingArmy(TeamID.Player1);
            monster.gameObject.SetActive(true);
            monster.Initialize();

            var damageable = monster.damageable;
            if (damageable != null)
            {
                damageable.SetCurrentHealth( monsterInfo.health );
                monsterInfo.damageable = damageable;
            }
        }
    }

    /// <summary>
    /// Searches the area's districts linearly by zip code. The area's list is created even when no
    /// district is. A new district gets a random countdown between minInitialSeconds and
    /// maxInitialSeconds, plus the manager's threat settings.
    /// </summary>
    public InfestedDistrict InfestedDistrictForZipCode(int zipCode , int areaIndex, bool createIfNotFound = true)
    {
        List<InfestedDistrict> districts = null;
        if (districtsPerArea.ContainsKey(areaIndex))
        {
            districts = districtsPerArea[areaIndex];
        }
        else
        {
            districts = new List<InfestedDistrict>(8);
            districtsPerArea.Add(areaIndex , districts);
        }

        
        InfestedDistrict district = null;
        for (int i = 0; i < districts.Count; i++)
        {
            district = districts[i];
            if (district.zipCode == zipCode)
            {
                return district;
            }
        }

        if (createIfNotFound == false)
            return null;

        district = new InfestedDistrict();
        district.initialSeconds = Random.Range(minInitialSeconds, maxInitialSeconds);
        district.secondsLeft = district.initialSeconds;
        district.threatFactorPerHive = threatFactorPerHive;
        district.threatPerEnemy = threatPerEnemy;
        district.zipCode = zipCode;

        // Subscribed only after secondsLeft is set, because that setter runs UpdateThreat, which
        // with no hives yet raises endListeners as saved; at that moment the list is still empty.
        district.endListeners += OnDistrictControlled;

        districts.Add(district);
        districtsPerArea[areaIndex] = districts;
        return district;
    }



    /// <summary>
    /// Looks only in the current area and never creates a district; a district that exists but is
    /// not lost also returns null.
    /// </summary>
    public InfestedDistrict LostDistrictForZipCode(int zipCode)
    {
        InfestedDistrict district = InfestedDistrictForZipCode(zipCode, 
                                        GameSessionManager.instance.currentCityArea, createIfNotFound : false);
        if (district != null && district.isLost)
        {
            return district;
        }
        return null;
        
    }

    #endregion

    #region Communication with other features

    /// <summary>
    /// Runs before a scene loads: copies each tracked monster's live health into its record and
    /// drops monsters that have died, so the area can be rebuilt later; records without a
    /// Damageable stay unchanged.
    /// </summary>
    protected void OnLevelLoaded()
    {
        enabled = MissionManager.instance.playingVehicleLevel;

        if (currentMonsters != null)
        {
            for (int i = 0; i < currentMonsters.Count; i++)
            {
                var monsterInfo = currentMonsters[i];
                var damageable = monsterInfo.damageable;
                if (damageable == null)
                    continue;

                if (damageable.health <= 0)
                {
                    currentMonsters.RemoveAt(i);
                    i--;
                }
                else
                {
                    monsterInfo.health = damageable.health;
                }
            }
        }
    }

    protected void OnAreaChanged(int currentArea)
    {
        // Skips only when a MissionManager exists and reports that this is not a vehicle level;
        // with no MissionManager, the area still loads.
        if (MissionManager.instanceAvailable && !MissionManager.instance.playingVehicleLevel)
            return;

        if (monstersPerArea.ContainsKey(currentArea))
        {
            currentMonsters = monstersPerArea[currentArea];
            for (int i = 0; i < currentMonsters.Count; i++)
            {
                var monsterInfo = currentMonsters[i];
                if (monsterInfo == null)
                    continue;
                LoadMonster(monsterInfo);
            }
        }

        // The area's list is used directly, so additions and removals through currentDistricts are
        // kept for the area; a missing entry is created so later lookups share it.
        if (districtsPerArea.ContainsKey(currentArea))
        {
            currentDistricts = districtsPerArea[currentArea];
        }
        else
        {
            currentDistricts = new List<InfestedDistrict>();
            districtsPerArea.Add(currentArea, currentDistricts);
        }
        
    }
    #endregion
}
