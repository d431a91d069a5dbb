/*
 * Attaches this object to a Damageable by parenting to it, and makes its rigidbody kinematic while
 * it holds on. It counts roughly quarter turns of its own right axis and lets go after a limit,
 * and it also lets go when the victim dies or the component is disabled. Every change of victim
 * goes through the grabbedVictim setter, which moves the death subscription and reports grab and
 * release to victimListeners. With no victim, Update turns the component off.
 */
using TheraBytes.BetterUi;

public class VictimGrabber : UnityEngine.MonoBehaviour {

    public VictimEvent victimListeners;

    [UnityEngine.SerializeField]
    protected UnityEngine.Rigidbody2D rigidbody;
    [UnityEngine.SerializeField]
    protected int turnsToReleaseVictim = 6;
    [UnityEngine.SerializeField]
    protected float releaseForce = 3f;
    [UnityEngine.SerializeField]
    protected bool releaseOnEnable = true;
    protected UnityEngine.Vector3 previousDirection = UnityEngine.Vector3.zero;
    protected Damageable mGrabbedVictim;
    public Damageable grabbedVictim {
        get {
            return mGrabbedVictim;
        }
        protected set {
            // Assigning the same victim again fires no events.
            if (mGrabbedVictim == value) {
                return;
            }

            Damageable lastVictim = mGrabbedVictim;
            mGrabbedVictim = value;

            if (lastVictim != null) {
                lastVictim.listeners -= OnVictimDead;

                if (victimListeners != null) {
                    // Reports the release with lastReleaseReason, which ReleaseVictim sets before
                    // it clears the victim.
                    victimListeners(this, lastVictim, true, lastReleaseReason);
                }
            }

            if (mGrabbedVictim != null) {
                mGrabbedVictim.listeners += OnVictimDead;

                if (victimListeners != null) {
                    victimListeners(this, mGrabbedVictim, false, ReleaseReason.None);
                }
            }
        }
    }
    protected int currentTurns;

    public ReleaseReason lastReleaseReason { get; protected set; }

    private bool isDisabling = false;

    public enum ReleaseReason {
        None = 0,
        VictimDead = 1,
        VictimEscaped = 2,
        GrabberDied = 3,
        Other = 4
    }

    private void OnEnable() {
        isDisabling = false;
        if (releaseOnEnable) {
            // Only unparents when the parent is active in the hierarchy.
            if (this.transform.parent != null && this.transform.parent.gameObject.activeInHierarchy) {
                this.transform.parent = null;
            }

            currentTurns = 0;
            // Writes the backing field directly, so no listener is notified here.
            mGrabbedVictim = null;
        }
    }

    private void OnDisable() {
        // Tells ReleaseVictim not to reparent, because Unity rejects hierarchy changes while a
        // parent is being activated or deactivated.
        isDisabling = true;
        ReleaseVictim(ReleaseReason.Other);
    }

    private void Update() {
        if (grabbedVictim == null) {
            this.enabled = false;
            return;
        }

        // A dot below 0.01 means the right axis has turned about 90° or more since the last count.
        // For example, going from (1,0) to (0,1) gives dot 0, one turn is counted and the new
        // direction is stored. With the default of 6, six such turns free the victim.
        if (UnityEngine.Vector3.Dot(previousDirection, transform.right) < 0.01f) {
            previousDirection = transform.right;
            ++currentTurns;

            if (currentTurns >= turnsToReleaseVictim) {
                ReleaseVictim(ReleaseReason.VictimEscaped);
            }
        }
    }

    public void GrabToVictim(Damageable candidateVictim) {
        if (grabbedVictim != null || candidateVictim == null) {
            return;
        }

        // Enabled so that Update starts counting turns.
        this.enabled = true;

        grabbedVictim = candidateVictim;
        transform.parent = grabbedVictim.transform;

        previousDirection = transform.right;

        if (rigidbody != null) {
            // Kinematic with zero velocity, so physics does not pull it off the victim it is
            // parented to.
            rigidbody.bodyType = UnityEngine.RigidbodyType2D.Kinematic;
            rigidbody.velocity = UnityEngine.Vector2.zero;
        }
    }

    public void ReleaseVictim(ReleaseReason reason = ReleaseReason.Other) {
        // Only a body that is not already dynamic gets the push, so a repeated release adds no
        // second impulse. With previousDirection (1,0,0) and releaseForce 3, the impulse is
        // (-3,1).
        if (rigidbody != null && rigidbody.bodyType != UnityEngine.RigidbodyType2D.Dynamic) {
            rigidbody.bodyType = UnityEngine.RigidbodyType2D.Dynamic;
            rigidbody.AddForce(-previousDirection * releaseForce + UnityEngine.Vector3.up, UnityEngine.ForceMode2D.Impulse);
        }

        if (transform.parent != null && transform.parent.gameObject.activeInHierarchy && !isDisabling) {
            transform.parent = null;
        }

        if (grabbedVictim != null) {
            // Set before the clear at the end of this method, so the setter reports this reason.
            lastReleaseReason = reason;
        }

        currentTurns = 0;
        grabbedVictim = null;
        this.enabled = false;
    }

    protected void OnVictimDead(Damageable damageable) {
        ReleaseVictim(ReleaseReason.VictimDead);
    }

    /// <summary>
    /// released is false with reason None on a grab, and true with lastReleaseReason on a release.
    /// </summary>
    public delegate void VictimEvent(VictimGrabber grabber, Damageable victimGrabbed, bool released, ReleaseReason reason);
}
