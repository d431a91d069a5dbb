/*
 * Opens and closes a door from range detectors and keeps its blocking colliders and animator in
 * step with the open state. The open detector's event opens the door when a target of
 * teamToOpenTheDoor is in range, or any target when that team is INVALID, and otherwise tries to
 * close it. Closing waits, through the close detector, until no target outside the door's own
 * hierarchy remains. Every change of state goes through the isOpen setter, which notifies
 * listeners, starts the sound event and updates colliders.
 */
using UnityEngine;
using GARNOVO;

public class Door : MonoBehaviour {
	protected bool mIsOpen;
	[SerializeField] protected Animator doorAnimator;
	[SerializeField] protected Animator openAnimator;
	public Collider2D movementCollider;
	public Damageable damageable;
	protected Collider2D damageableCollider;
	public TargetsRangeDetector openDetector;
	public TargetsRangeDetector closeDetector;
	[SerializeField] protected GARNOVO.FMODExtensions.FMODEventWrapper openEvent;
	[SerializeField] protected GARNOVO.FMODExtensions.FMODEventWrapper closeEvent;
	public TeamID teamToOpenTheDoor = TeamID.Player1;
	protected TargetsRangeDetector.EntitiesAvailableEvent openDetectorEvent;
	protected TargetsRangeDetector.EntitiesAvailableEvent closeDetectedEvent;
	protected bool mCanBeOpened = true;

	public delegate void DoorEvent(Door door);
    //This event is just triggered on change, and for the first call the door may be open, or close.
    public DoorEvent openListeners;
	
	public bool canBeOpened {
		get {
			return mCanBeOpened;
		}
		
		set {
			if (mCanBeOpened == value) {
				return;
			}
			
			mCanBeOpened = value;
			
			// Re-enabling while the flag says open flips mIsOpen and assigns it back through the
			// setter, so the open notifications and collider updates run again. Disabling forces
			// the door shut.
			if (mCanBeOpened && mIsOpen) {
				mIsOpen = !mIsOpen;
				isOpen = !mIsOpen;
			} else if (!mCanBeOpened) {
				isOpen = false;
			}

            if (openAnimator != null) {
                openAnimator.SetBool(HashedParameters.B_ACTIVE, mCanBeOpened);
            }

        }
	}
	
	public bool isOpen {
		get {
			return mIsOpen;
		}
		
		protected set {
			if (mIsOpen == value) {
				return;			
			}
			
			mIsOpen = value;
			
			if (openListeners != null) {
				openListeners(this);
			}

            if (mIsOpen && openEvent != null) {
                openEvent.Start();
            } else if (!mIsOpen && closeEvent != null) {
                closeEvent.Start();
            }

            UpdateDoorState();
		}
		
	}
	
	// Use this for initialization
	void Awake () {
		// The delegates are cached once so that the same instances can later be removed from
		// detector listeners.
		openDetectorEvent = OnEntitiesDetected;
		closeDetectedEvent = OnCloseDetectorEvent;
	}
	
	protected virtual void Start() {
        openEvent.Initialize(transform);
        closeEvent.Initialize(transform);

		if (doorAnimator == null) {
			doorAnimator = GetComponentInChildren<Animator>();
		}
		
		//Connect to the damageable
		if (damageable == null) {
			damageable = GetComponentInChildren<Damageable>();
		}
		if (damageable != null) {
			damageable.listeners += OnDoorDestroyed;
			damageableCollider = damageable.GetComponent<Collider2D>();
		}
		
		UpdateOpenDetector(openDetector);
		
		// Inverting the field and assigning its inverse through the property gets past the
		// equality guard, so the setter's full body runs once at start.
		mCanBeOpened = !mCanBeOpened;
		canBeOpened = !mCanBeOpened;
	}
	
	void OnDestroy() {
		if (damageable != null) {
			damageable.listeners -= OnDoorDestroyed;
		}
		
		if (openDetector != null) {
			openDetector.listeners -= openDetectorEvent;
		}
		
		if (closeDetector != null) {
			closeDetector.listeners -= closeDetectedEvent;
		}
		
		// The door's colliders are destroyed together with the component, so nothing blocks the
		// passage afterwards.
		Destroy(movementCollider);
		Destroy(GetComponent<Collider2D>());
	}
	
	public void UpdateOpenDetector(TargetsRangeDetector newDetector) {
		//Dettach the previous, if it exists
		if (openDetector != null) {
			openDetector.listeners -= openDetectorEvent;
		}
		
		//Attach the new, if it exists
		openDetector = newDetector;
		
		if (openDetector != null) {
			openDetector.listeners += openDetectorEvent;
		}		
	}
	
	public void OpenDoor() {
		if (!canBeOpened) {
			return;	
		}
		
		isOpen = true;
		
		// Once the door is open, the close detector stops calling back, unless it is also the open
		// detector, whose subscription must stay.
		if (closeDetector != null && closeDetector != openDetector) {
			closeDetector.listeners -= closeDetectedEvent;
		}
	}
	
	public void CloseDoor() {
		
		if (closeDetector == null) {
			isOpen = false;
			
			return;	
		}
		
		//If both detectors are the same, then we must ensure the open detector is disabled before asking the list
		if (openDetector == closeDetector) {
			openDetector.listeners -= openDetectorEvent;
		}
		
		var detected = closeDetector.GetCurrentTargets();
		
		//Restore the detectors
		if (openDetector == closeDetector) {
			openDetector.listeners += openDetectorEvent;
		}
		
		//But, only if they are not from parent
		for (int i = 0; i < closeDetector.targetsDetected; ++i) {
			var damageable_ = detected[i];
			
			// An outside target keeps the door open and registers the close callback; removing
			// before adding keeps it from being subscribed twice.
			if (damageable_ != null && damageable_.transform.root != transform.root) {
				closeDetector.listeners -= closeDetectedEvent;
				closeDetector.listeners += closeDetectedEvent;
				
				return;
			}
		}
		
		isOpen = false;
	}
	
	protected void UpdateDoorState() {
		if (movementCollider != null) {
			// An open door disables both the movement and the damageable colliders, so it neither
			// blocks movement nor takes hits.
			movementCollider.enabled = !isOpen;
		}
		
		if (damageableCollider != null) {
			damageableCollider.enabled = !isOpen;
		}
		
		if (doorAnimator != null) {
			doorAnimator.SetBool(HashedParameters.B_OPEN, isOpen);
		}
	}
	
	/// <summary>
	/// Opens the door if allowed, plays the break trigger, then removes this component, which
	/// destroys its colliders.
	/// </summary>
	protected void OnDoorDestroyed(Damageable damageable_) {
		OpenDoor();
		
		if (doorAnimator != null) {
			doorAnimator.SetTrigger(HashedParameters.TR_BRAKE);
		}
		
		Destroy(this);
	}
	
	public void OnEntitiesDetected(TargetsRangeDetector detector) {
		bool shouldOpen = false;
		
		if (teamToOpenTheDoor == TeamID.INVALID && detector.targetsDetected > 0) {
			shouldOpen = true;
		} else {
			for (int i = 0; i < detector.targetsDetected; ++i) {
				Damageable entity = detector.targets[i];
				
				if (entity.teamID == teamToOpenTheDoor) {
					shouldOpen = true;
					break;
				}
			}
		}
		
		if (shouldOpen) {
			OpenDoor();
		} else {
			CloseDoor();
		}
	}
	
	public void OnCloseDetectorEvent(TargetsRangeDetector detector) {
		
		// The door closes only when the close detector is empty and the open detector also reports
		// no targets.
		if (detector.targetsDetected != 0) {
			return;
		}
		
		if (openDetector != null) {
            openDetector.GetCurrentTargets();
            if (openDetector.targetsDetected > 0) {
				return;
			}
		}
		
		isOpen = false;
	}
}
