/*
 * Counts a weapon's uses as a total stock and a current batch, and gates attacks behind two
 * timers: a cooldown after every use and a reload delay once the batch reaches zero. The batch
 * setter draws from the stock and clears attackLoaded and, on zero, batchLoaded. Update runs only
 * while the attack is unavailable, feeding time into setters that restore those flags; each flag
 * change recomputes attackAvailable, which notifies listeners, tells the Weapon and switches the
 * component off once ready. The value -1 (INFINITE_USES) stands for unlimited.
 */
using UnityEngine;

/// <summary>
/// Attach to a weapon to handle its uses, loading process, etc.
/// </summary>
public class WeaponClipLoader : MonoBehaviour
{
    [Header("Clip size")]
    public int                numberOfUses;
    protected int             mCurrentNumberOfUses;
    /// <summary>
    /// Uses left in the whole stock, capped at numberOfUses; INFINITE_USES here means the stock
    /// never runs down.
    /// </summary>
    protected int             mTotalUsesLeft;
    [Tooltip("Set to <= 0 to make it match numberOfUses")]
    public int                usesPerBatch;
    public const int INFINITE_USES = -1;


    public ClipEvent          availabilityListeners;
    public WillReloadEvent    willReloadListeners;
    public ReloadEvent        reloadListeners;
    public ReloadEvent        batchChangedListeners;

    public delegate void ClipEvent(WeaponClipLoader clipLoader, bool ready);
    public delegate void ReloadEvent(WeaponClipLoader clipLoader, bool fullReload, int amountReloaded);
    public delegate void WillReloadEvent(WeaponClipLoader clipLoader, bool fullReload, ref int amount);
    protected bool            mAttackAvailable = true;

    [Header("Loading times")]
    public float              timeBetweenAttacks = 0.1f;
    protected float           mCurrentTimeBetweenAttacks = 0.1f;
    public float              batchReloadTime = 3f;
    protected float           mCurrentReloadTime = 1f;

    protected bool            mAttackLoaded = true;
    protected bool            mBatchLoaded = true;


    public Weapon weapon { get; set; }
    public bool attackAvailable
    {
        get
        {
            // A stock of 0 blocks attacks whatever the flag says, while -1 (unlimited) does not.
            return mAttackAvailable && totalUsesLeft != 0;
        }
        protected set
        {
            if(mAttackAvailable == value) return;

            mAttackAvailable = value;
            if(mAttackAvailable)
            {
                OnAttackLoaded();
            }
            else
            {
                // Keeps Update running so the timers advance, unless the stock is used up;
                // PostReload turns the component back on after a reload.
                this.enabled = !(totalUsesLeft == 0);
            }

            if(availabilityListeners != null) availabilityListeners(this, mAttackAvailable);
        }
    }
    public int currentNumberOfUses
    {
        get
        {
            return mCurrentNumberOfUses;
        }
        set
        {
            if(mCurrentNumberOfUses == value) return;

            // Negative for a use: going from 5 to 4 gives -1, which is taken from a finite stock;
            // a positive change, as in a reload, leaves the stock alone.
            int consumedUses = value - mCurrentNumberOfUses;

            if(totalUsesLeft >= 0 && consumedUses < 0) totalUsesLeft += consumedUses;
            
            // With the batch at INFINITE_USES the new value is dropped, so an unlimited batch
            // never counts down, yet it still goes through the cooldown below.
            if(mCurrentNumberOfUses != INFINITE_USES) mCurrentNumberOfUses = value;

            int usesPerBatch = this.usesPerBatch;

            if(mCurrentNumberOfUses >= usesPerBatch) mCurrentNumberOfUses = usesPerBatch;

            // Any change, a refill included, makes the attack unavailable and restarts the
            // cooldown; at 0, batchLoaded also goes false so Update starts the reload timer.
            attackAvailable = false;

            if(mCurrentNumberOfUses == 0) batchLoaded = false;

            attackLoaded = false;
            currentTimeBetweenAttacks = 0f;
        }
    }
    public int totalUsesLeft
    {
        get
        {
            return mTotalUsesLeft;
        }
        protected set
        {
            if(mTotalUsesLeft == value) return;
            // An unlimited stock is locked: this setter never changes it, so ReloadUses leaves it
            // at -1 and reports 0. SetTotalUsesLeft writes the field directly and can change it.
            if(totalUsesLeft < 0) return;

            mTotalUsesLeft = value;
            int numberOfUses = this.numberOfUses;

            if(mTotalUsesLeft >= numberOfUses) mTotalUsesLeft = numberOfUses;
            else if(mTotalUsesLeft < 0 && this.numberOfUses >= 0) mTotalUsesLeft = 0;
        }
    }

    public int usesPerReload
    {
        get
        {
            return Mathf.Min(usesPerBatch, numberOfUses);
        }
    }
    public float currentTimeBetweenAttacks
    {
        get
        {
            return mCurrentTimeBetweenAttacks;
        }
        protected set
        {
            mCurrentTimeBetweenAttacks = value;
            // A timeBetweenAttacks of 0 or less makes the reset to 0 count as already loaded, so
            // there is no cooldown.
            if(mCurrentTimeBetweenAttacks >= timeBetweenAttacks) attackLoaded = true;
        }
    }
    public float currentReloadTime
    {
        get
        {
            return mCurrentReloadTime;
        }
        protected set
        {
            mCurrentReloadTime = value;
            if(mCurrentReloadTime >= batchReloadTime)
            {
                // Reload time reached: refill the batch from the stock, e.g. stock 3 and
                // usesPerBatch 5 give 3. The refill restarts the cooldown, so the attack is ready
                // only after both timers have run.
                mCurrentReloadTime = 0f;

                if(totalUsesLeft < 0)
                    currentNumberOfUses = usesPerBatch;
                else if(totalUsesLeft > 0)
                    currentNumberOfUses = Mathf.Min(totalUsesLeft, usesPerBatch);
                else
                    currentNumberOfUses = 0;

                batchLoaded = true;
            }
        }
    }
    public bool attackLoaded
    {
        get
        {
            return mAttackLoaded;
        }
        protected set
        {
            mAttackLoaded = value;
            attackAvailable = value && batchLoaded;
        }
    }
    public bool batchLoaded
    {
        get
        {
            return mBatchLoaded;
        }
        protected set
        {
            mBatchLoaded = value;
            if(batchChangedListeners != null) batchChangedListeners(this, currentNumberOfUses == numberOfUses, currentNumberOfUses);
            attackAvailable = value && attackLoaded;
        }
    }

    public bool isEmpty
    {
        get
        {
            return currentNumberOfUses == 0;
        }
    }
    public bool isDepleted
    {
        get
        {
            return numberOfUses > 0 && totalUsesLeft == 0;
        }
    }
    public bool isReloadFull
    {
        get
        {
            return currentNumberOfUses >= usesPerReload;
        }
    }

    protected virtual void Awake()
    {
        if(numberOfUses <= 0) numberOfUses = INFINITE_USES;

        if(totalUsesLeft == 0)
        {
            totalUsesLeft = numberOfUses;
            if(totalUsesLeft <= 0) totalUsesLeft = INFINITE_USES;
        }


        InitializeLoad();
    }
    protected virtual void Start()
    {
        // Makes the weapon ready at scene start although filling the batch in InitializeLoad
        // started a cooldown; the setter also calls OnAttackLoaded.
        attackAvailable = currentNumberOfUses != 0;
    }
    public virtual void InitializeLoad()
    {
        batchLoaded = true;
        attackLoaded = true;

        if(usesPerBatch <= 0) usesPerBatch = numberOfUses;

        if(currentNumberOfUses <= 0)
        {
            if(totalUsesLeft < 0)
                currentNumberOfUses = usesPerBatch;
            else if(totalUsesLeft > 0)
                currentNumberOfUses = Mathf.Min(totalUsesLeft, usesPerBatch);

            // With a stock of 0 neither branch above runs, so the batch is set to INFINITE_USES.
            if(currentNumberOfUses <= 0) currentNumberOfUses = INFINITE_USES;
        }
    }

    protected virtual void Update()
    {
        if(!attackAvailable)
        {
            float deltaTime = InGameTime.deltaTime;

            if(!attackLoaded) currentTimeBetweenAttacks += deltaTime;
            if(!batchLoaded) currentReloadTime += deltaTime;
        }
    }

    protected void OnAttackLoaded()
    {
        this.enabled =  !mAttackAvailable && totalUsesLeft != 0;

        if(weapon != null) weapon.OnAttackLoaded(this);
    }

    public virtual void ForceRestoreSingleUse()
    {
        mAttackAvailable = true;
    }
    public virtual void Use(int uses)
    {
        if(!isEmpty)
        {
            currentNumberOfUses -= uses;
        }
    }

    public int ReloadClip(int numberOfReloads)
    {
        return ReloadUses(numberOfReloads * usesPerReload);
    }
    public int FullReload()
    {
        return ReloadUses(numberOfUses);
    }
    public void FullReloadNoReturn()
    {
        ReloadUses(numberOfUses);
    }
    public void SkipReload()
    {
        currentTimeBetweenAttacks = timeBetweenAttacks;
        currentReloadTime = batchReloadTime;
    }

    /// <summary>
    /// Reloads the weapons clip using its own reload strategy
    /// </summary>
    /// <returns>amount of uses reloaded</returns>
    /// <param name="reloadedItems">reloaded items</param>
    public virtual int ReloadUses(int reloadedItems)
    {
        int supposedReload = reloadedItems;
        if(willReloadListeners != null) willReloadListeners(this, currentNumberOfUses == numberOfUses, ref supposedReload);

        int oldTotalUses = totalUsesLeft;
        // Both counts are clamped to 0..numberOfUses, then the batch setter caps at usesPerBatch.
        // Example: numberOfUses 20, usesPerBatch 5, batch 2, stock 8, reload 10: batch becomes 5,
        // stock 18, and 10 is returned.
        currentNumberOfUses = Mathf.Clamp(currentNumberOfUses + supposedReload, 0, numberOfUses);
        totalUsesLeft = Mathf.Clamp(totalUsesLeft + supposedReload, 0, numberOfUses);
        oldTotalUses = totalUsesLeft - oldTotalUses;
        PostReload(oldTotalUses);
        return oldTotalUses;
    }

    protected void PostReload(int usesReloaded)
    {
        if(!attackAvailable && totalUsesLeft != 0) this.enabled = true;
        if(reloadListeners != null) reloadListeners(this, currentNumberOfUses == numberOfUses, usesReloaded);
    }

    public void SetTotalUsesLeft(int newTotalUsesLeft)
    {
        mTotalUsesLeft = Mathf.Clamp(newTotalUsesLeft, INFINITE_USES, numberOfUses);
    }

    public void SetInitialUses(int newNumberOfUses)
    {
        numberOfUses = newNumberOfUses;
        // Only negative values mean unlimited here; 0 stays 0, unlike in Awake.
        if(numberOfUses < 0)
        {
            numberOfUses = INFINITE_USES;
            totalUsesLeft = INFINITE_USES;
        }
        else
        {
            numberOfUses = newNumberOfUses;
            // Shrinking the batch goes through its setter, which also takes the difference from a
            // finite stock and restarts the cooldown.
            if(currentNumberOfUses > numberOfUses)
                currentNumberOfUses = numberOfUses;

            if(mTotalUsesLeft > numberOfUses)
                mTotalUsesLeft = newNumberOfUses;
        }

    }
}
