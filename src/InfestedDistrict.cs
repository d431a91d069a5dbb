/*
 * Holds one zip code's infestation state: a countdown, the hives inside it and a threat level
 * derived from their troop counts. Hives join through OnHiveSpawned and leave through their finish
 * event, and each such change, like each new secondsLeft value, recomputes the threat.
 * endListeners receives false when the countdown reaches zero and true when no hives remain. The
 * static infestedListeners is raised when a district gets its first hive.
 */
using System.Collections.Generic;

public class InfestedDistrict
{
    #region Delegate
    public delegate void DistrictEndEvent(InfestedDistrict district , bool savedFromEnemies);
    public delegate void DistrictEvent(InfestedDistrict district);

    public DistrictEndEvent endListeners;
    public static DistrictEvent infestedListeners;
    #endregion

    #region Properties

    public float secondsLeft
    {
        get
        {
            return mSecondsLeft;
        }
        // Any value of zero or less ends the district; OnDistrictControlled then stores -1, and
        // the guard below ignores every later assignment.
        set
        {
            // Already controlled, so no need to process anything.
            if (mSecondsLeft < 0f)
                return;

            mSecondsLeft = value;

            if (mSecondsLeft <= 0f)
            {
                OnDistrictControlled();
            }
            else
            {
                UpdateThreat();
            }
        }
    }

    public bool isBeingInfested
    {
        get
        {
            return hives.Count > 0;
        }
    }

    public float threatLevel
    {
        get
        {
            return mThreatLevel;
        }
        protected set
        {
            mThreatLevel = value;
        }
    }
    #endregion
    #region Fields
    
    protected float mSecondsLeft;
    protected float mThreatLevel;
    
    public float initialSeconds = 5;
    public float threatPerEnemy = 1;
    public float threatFactorPerHive = 0.5f;

    public int zipCode;
    public bool isLost;
    public List<EnemyHive> hives = new List<EnemyHive>();
    #endregion

    #region Unit loop
    private void OnDestroy()
    {
        for (int i = 0; i <hives.Count; i++)
        {
            EnemyHive hive = hives[i];
            if (hive != null)
            {
                hive.finishListeners -= OnHiveFinished;
            }
        }
    }
    #endregion

    protected void Initialize()
    {
        secondsLeft = initialSeconds;
    }
    

    protected void OnDistrictControlled()
    {
        mSecondsLeft = -1;

        // Each hive is told that the district is controlled; if that removes hives from the list,
        // i moves back by the number removed so no hive is skipped.
        int totalHives = hives.Count;
        for (int i = 0; i < hives.Count; i++)
        {
            var hive = hives[i];
            if (hive != null)
            { 
                hive.OnDistrictControlled();
            }
            i -= totalHives - hives.Count;
            totalHives = hives.Count;
        }

        if (endListeners != null)
        {
            endListeners(this , false );
        }
    }

    public void OnHiveSpawned(EnemyHive hive)
    {
        if (isLost)
            return;

        if (hive.zipCode != zipCode)
            return;

        if (hives.Contains(hive))
            return;

        hives.Add(hive);
        hive.shouldSpawn = !isLost;

        hive.finishListeners += OnHiveFinished;


        // Raised only for the first hive, when the district turns from empty to infested.
        if (hives.Count == 1 && infestedListeners != null)
        {
            infestedListeners(this);
        }

        UpdateThreat();
    }
    protected void OnHiveFinished(EnemyHive hive)
    {
        if (hives.Contains(hive))
        {
            hives.Remove(hive);
        }

        UpdateThreat();
    }



    public void UpdateThreat()
    {
        int totalTroops = 0;
        // Fraction of time remaining passed to each hive; for example, 150 of 300 seconds gives
        // 0.5.
        float percentage = secondsLeft / initialSeconds;

        for (int i = 0; i < hives.Count; i++)
        {
            var hive = hives[i];
            if (hive != null)
            {
                totalTroops += hive.numberOfTroops;
                hive.UpdateThreat( percentage );
            }
        }



        // Example: 2 hives with 10 troops in total, threatPerEnemy 1 and threatFactorPerHive 0.5
        // give 10 * 1 * (1 + 2 * 0.5) = 20.
        threatLevel = totalTroops * threatPerEnemy * (1 + hives.Count * threatFactorPerHive);

        // When no hives remain the district counts as saved, and this fires on every call while
        // there are no hives, unless its time has already run out.
        if (isBeingInfested == false && mSecondsLeft >= 0f)
        {
            if (endListeners != null)
            {
                endListeners(this , true);
            }
        }
    }
}
