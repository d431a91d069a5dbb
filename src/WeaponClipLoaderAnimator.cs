/*
 * Mirrors a WeaponClipLoader's state into three Animator bools, re-reading them whenever the
 * loader raises an availability, reload or batch event. Start subscribes to the serialized loader
 * and writes the bools once; assigning clipLoader moves the subscriptions to the new loader, and
 * OnDestroy clears them through that setter.
 */
using UnityEngine;

public class WeaponClipLoaderAnimator : MonoBehaviour
{
    [SerializeField]
    protected WeaponClipLoader weaponClipLoader;

    public WeaponClipLoader clipLoader
    {
        get
        {
            return weaponClipLoader;
        }
        set
        {
            // Returning on the same loader keeps a handler from being added to it twice.
            if(weaponClipLoader == value) return;

            // -- Unsubscribe
            if(weaponClipLoader != null)
            {
                weaponClipLoader.availabilityListeners  -= OnAttackAvailable;
                weaponClipLoader.reloadListeners        -= OnClipReloaded;
                weaponClipLoader.batchChangedListeners  -= OnBatchLoaded;
            }

            weaponClipLoader = value;

            // -- Subscribe
            if(weaponClipLoader != null) 
            {
                weaponClipLoader.availabilityListeners  += OnAttackAvailable;
                weaponClipLoader.reloadListeners        += OnClipReloaded;
                weaponClipLoader.batchChangedListeners  += OnBatchLoaded;
            }
        }
    }
    [SerializeField]
    protected Animator animator;

    /// <summary>
    /// Hashed once per type so UpdateAnimator passes ints; the strings must match bool parameters
    /// in the animator's controller.
    /// </summary>
    public static readonly int hashed_B_Empty      = Animator.StringToHash("B_Empty");
    public static readonly int hashed_B_Loaded     = Animator.StringToHash("B_Loaded");
    public static readonly int hashed_B_BatchLoaded  = Animator.StringToHash("B_BatchLoaded");

    void Start()
    {
        if(weaponClipLoader != null) 
        {
            weaponClipLoader.availabilityListeners  += OnAttackAvailable;
            weaponClipLoader.reloadListeners        += OnClipReloaded;
            weaponClipLoader.batchChangedListeners  += OnBatchLoaded;
        }

        UpdateAnimator();
    }
    void OnDestroy()
    {
        // The setter takes the handlers off the loader.
        clipLoader = null;
    }

    /// <summary>
    /// The event arguments are ignored; each handler re-reads all three values from the loader.
    /// </summary>
    void OnAttackAvailable(WeaponClipLoader clipLoader, bool available)
    {
        UpdateAnimator();
    }

    void OnBatchLoaded(WeaponClipLoader clipLoader, bool fullReload, int amountReloaded)
    {
        UpdateAnimator();
    }
    void OnClipReloaded(WeaponClipLoader clipLoader, bool fullReload, int amountReloaded)
    {
        UpdateAnimator();
    }


    /// <summary>
    /// Skipped while the animator or the clip loader is missing or the animator is inactive; the
    /// next clip event writes all three values again.
    /// </summary>
    public void UpdateAnimator()
    {
        if(animator == null || weaponClipLoader == null || !animator.isActiveAndEnabled) return;

        // B_Loaded follows attackAvailable, which is also false once a finite stock reaches 0.
        animator.SetBool(hashed_B_Loaded,       clipLoader.attackAvailable);
        animator.SetBool(hashed_B_BatchLoaded,  clipLoader.batchLoaded);
        // isEmpty checks for exactly 0, so an unlimited batch (-1) never shows as empty.
        animator.SetBool(hashed_B_Empty,        clipLoader.isEmpty);
    }
}
