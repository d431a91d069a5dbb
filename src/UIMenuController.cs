using UnityEngine;

/// <summary>
/// A menu inside another menu: while enabled it takes over the selection and interaction of its
/// parent controller (see <see cref="UIControllerNavigable.OnMenuControllerAcquiredControl"/>),
/// so the parent's input navigates this menu, and gives them back when disabled or detached.
/// </summary>
public class UIMenuController : UIControllerNavigable
{
    [Tooltip("Controller whose input drives this menu while it is enabled. Optional")]
    [SerializeField]
    protected UIControllerNavigable mParentControllerNavigable;

    /// <summary>
    /// The controller this menu takes control of; null detaches the menu, so it is driven by its
    /// own player's input only.
    /// </summary>
    public UIControllerNavigable parentControllerNavigable
    {
        get
        {
            return mParentControllerNavigable;
        }
        set
        {
            if (mParentControllerNavigable == value) return;

            if (mParentControllerNavigable != null)
            {
                mParentControllerNavigable.OnMenuControllerReleasedControl(this);
            }

            mParentControllerNavigable = value;

            if (mParentControllerNavigable != null && isActiveAndEnabled)
            {
                mParentControllerNavigable.OnMenuControllerAcquiredControl(this, selected);
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (mParentControllerNavigable != null)
        {
            mParentControllerNavigable.OnMenuControllerAcquiredControl(this, selected);
        }
    }

    protected override void OnDisable()
    {
        if (mParentControllerNavigable != null)
        {
            mParentControllerNavigable.OnMenuControllerReleasedControl(this);
        }
        base.OnDisable();
    }
}
