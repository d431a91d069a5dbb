/*
 * A loader with no limits or timers: the attack is ready from Awake on, the first Update reports
 * it once when notifyWhenLoaded is set and disables the component, each Use reports readiness
 * again and reloads add nothing.
 */
using UnityEngine;

public sealed class WeaponDummyClipLoader : WeaponClipLoader
{
    [SerializeField]
    protected bool notifyWhenLoaded = true;

    protected override void Awake()
    {
        //No base call!
        numberOfUses = INFINITE_USES;
        totalUsesLeft = INFINITE_USES;
        currentNumberOfUses = INFINITE_USES;

        // The setters above mark the attack unavailable, so the fields are reset directly, without
        // events.
        mBatchLoaded = true;
        mAttackLoaded = true;
        mAttackAvailable = true;
    }

    protected override void Update()
    {
        mBatchLoaded = true;
        mAttackLoaded = true;
        mAttackAvailable = true;

        if(notifyWhenLoaded) OnAttackLoaded();

        this.enabled = false;
    }

    public override void Use(int uses)
    {
        OnAttackLoaded();
    }

    public override int ReloadUses(int reloadedItems)
    {
        return 0;
    }
}
