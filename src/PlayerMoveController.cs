using UnityEngine;
using GARNOVO.FMODExtensions;

/// <summary>
/// Move a game object based on the directional and the action inputs.
/// Able to move, to jump and to fall with a rigidbody2D.
/// Controlled through an UserInput object. You should use a custom move controller if you want other ways to control the player.
/// </summary>
public class PlayerMoveController : MonoBehaviour {
	public enum JumpState {
		Available, 
		Restricted, 
		Rising, 
		Holding, 
		StartFalling, 
		Falling
	}

	public delegate void FlipEvent(PlayerMoveController moveController, bool isFlipping, bool wasFlipping);
	public delegate void HitFallEvent(PlayerMoveController moveController, bool justLanded);

	#region Basic movement
	[Header("Basic movement")]
	/// <summary>
	/// The acceleration when moving
	/// </summary>
	public float acceleration = 7.0f;
	/// <summary>
	/// The maximum speed when moving
	/// </summary>
	public float maxSpeed = 5.0f;
	/// <summary>
	/// The max amount of time the jump can last
	/// </summary>
	[SerializeField] protected float maxJumpTime = 0.3f;
	/// <summary>
	/// The time the player can hold the jump key and keep jumping.
	/// </summary>
	public float holdJumpTime = 0.1f;
	/// <summary>
	/// The impulse when jumping
	/// </summary>
	public Vector2 jumpImpulse = Vector2.one;
	/// <summary>
	/// How much gravity affects the rigidbody while jumping.
	/// </summary>
	public float gravityScaleWhenJumping = 0.2f;
	/// <summary>
	/// The gravity affecting the player.
	/// </summary>
	public float initialGravityScale = 1.0f;

	[HideInInspector] [SerializeField]
	protected int mPlayerID;
	/// <summary>
	/// ID of the player it is associated with. Used to find the UserInput to control
	/// </summary>
	/// <value>The player ID.</value>
	public int playerID {
		get { return mPlayerID; }
		set {
			mPlayerID = value;
			if(UserInputManager.instanceAvailable) {
				userInput = UserInputManager.instance.UserInputForID(mPlayerID, true);
			}
		}
	}

	/// <summary>
	/// The user input to listen to for the Jump and the direction
	/// </summary>
	protected UserInput mUserInput;
	public UserInput userInput {
		get {
			return mUserInput;
		}
		protected set {
			if(mUserInput == value) return;

			if(mUserInput != null) {
				mUserInput.keyListeners -= OnKeyEvent;
			}
			mUserInput = value;
			if(mUserInput != null) {
				mUserInput.keyListeners += OnKeyEvent;
			}
		}
	}

	protected float currentJumpTime;
	/// <summary>
	/// The current time jumping
	/// </summary>
	public float jumpTime {
		get { return currentJumpTime; }
	}
	/// <summary>
	/// The maxixmum time jump can last until the character starts to fall.
	/// </summary>
	public float maximumJumpTime {
		get { return maxJumpTime; }
	}

	protected float initialHeight = 1f;
	[SerializeField] protected float crouchingHeight = 0.2f;

	/// <summary>
	/// True when there is some ground beneath and it is possible to jump, climb or do basic movements.
	/// Note: Should be true when there is only a slight distance from the ground, so it can allow for a more responsive control while jumping.
	/// </summary>
	/// <value><c>true</c> if is landed; otherwise, <c>false</c>.</value>
	public virtual bool isLanded {
		get {
			return groundDetector.targetsDetected > 0;
		}
	}
	/// <summary>
	/// True if jumping is available at the moment
	/// </summary>
	/// <value><c>true</c> if can jump; otherwise, <c>false</c>.</value>
	public bool canJump {
		get {
			return isLanded || isClimbingLadder || currentWallJumpReactionTime < wallJumpReactionTime || isDragging;
		}
	}

	[HideInInspector]
	public Animator weaponAnimator;

	[SerializeField] protected Collider2D collider;
	[SerializeField] protected AreaRangeDetector groundDetector;

	[SerializeField] protected AreaRangeDetector leftDetector;
	[SerializeField] protected AreaRangeDetector rightDetector;
	[SerializeField] protected AreaRangeDetector ceilingDetector;

	protected JumpState jumpState;

	protected bool IsJumping() {
		return jumpState == JumpState.Rising;
	}

	protected bool IsInTheAir() {
		return jumpState != JumpState.Available && jumpState != JumpState.Restricted;
	}

	protected bool IsFalling() {
		return jumpState == JumpState.StartFalling || jumpState == JumpState.Falling;
	}
	protected bool IsJumpingAvailable() {
		return jumpState == JumpState.Available;
	}

	protected bool IsJumpingRestricted() {
		return jumpState == JumpState.Restricted;
	}

	/// <summary>
	/// These negative timer values mark a grounded state, which keeps them apart from the
	/// zero-or-more values used while a jump is running. Available and Restricted use different
	/// values so the two states stay distinct.
	/// </summary>
	protected const float JUMP_AVAILABLE_VALUE = -0.125f;
	protected const float JUMP_RESTRICTED_VALUE = -0.25f;
	protected const float JUMP_JUST_STARTED_VALUE = float.Epsilon;

	[SerializeField] protected FMODEventWrapper jumpEvent;
	[SerializeField] protected FMODEventWrapper landingEvent;

	#region Crouch
	public float thresholdForCrouching {
		get { return crouchThreshold; }
	}

	[Tooltip("Minimun threshold for the down direction to be considered as the player wanting to crouch")]
	[SerializeField] protected float crouchThreshold = -0.1f;

	public Vector2 lookDirection {
		get {
			if(!isDragging)
				return userInput.directionalInput;
			return new Vector2(-userInput.directionalInput.x, userInput.directionalInput.y);
		}
	}
	#endregion
	#endregion

	#region Wall jump and drag
	[Header("Wall jump and drag")]
	/// <summary>
	/// How long to wait until a character is allowed to jump after wall dragging
	/// </summary>
	public float wallJumpReactionTime = 0.1f;
	/// <summary>
	/// The velocity while dragging
	/// </summary>
	public float velocityWhenDragging = 3.0f;
	/// <summary>
	/// true if the player can drag when hitting the wall
	/// </summary>
	public bool canDragOnWalls = false;
	/// <summary>
	/// Current time waited so we can jump off the wall
	/// </summary>
	protected float currentWallJumpReactionTime;
	/// <summary>
	/// Was the player dragging in the last update
	/// </summary>
	protected bool wasDragging = false;
	/// <summary>
	/// This is the last direction the player was allowed to drag
	/// </summary>
	protected Vector2 lastDraggingDirection;
 
	/// <summary>
	/// The player is dragging on a wall due to a jump to that direction in the former frame
	/// </summary>
	public bool isDragging {
		get {
			// Dragging needs input toward the side whose detector touches something, while
			// airborne and not hit-falling.
			return canDragOnWalls && (!isLanded && !isHitFalling && ((userInput.directionalInput.x < 0f && leftDetector.GetCurrentEntities().Count > 0) ||
			                                                        (userInput.directionalInput.x > 0f && rightDetector.GetCurrentEntities().Count > 0)));
		}
	}
	#endregion

	#region Flip
	[Header("Flip")]
	/// <summary>
	/// Whether the character can flip with a button binding
	/// </summary>
	public bool canFlip = false;

	/// <summary>
	/// Whether the character can change the direction for flipping with the input from the user
	/// </summary>
	public bool canChangeDirectionFlipping = true;
	/// <summary>
	/// Whether the character can flip while jumping
	/// </summary>
	public bool canFlipOnAir = true;
	/// <summary>
	/// The impulse to use when flipping
	/// </summary>
	public float flipImpulse = 7.5f;
	/// <summary>
	/// How much flipping lasts
	/// </summary>
	public float flipRecoveryTime = 0.43f;
	/// <summary>
	/// Next time the flip recovery is over
	/// </summary>
	protected float flipNextTime;
	[SerializeField] protected FMODEventWrapper flipEvent;
	/// <summary>
	/// Whether the character can flip at the moment
	/// </summary>
	public bool canFlipNow {
		get {
			return canFlip && !isClimbingLadder && (!isFlipping || Mathf.Approximately(rigidbody.velocity.x, 0f)) && (canFlipOnAir || isLanded) && !isHitFalling;
		}
	}

	protected bool mIsFlipping = false;
	/// <summary>
	/// Whether the character is currently flipping
	/// </summary>
	public bool isFlipping {
		get { return mIsFlipping; }
		protected set {
			if(mIsFlipping == value) return;
			if(flipListeners != null) {
				flipListeners(this, value, mIsFlipping);
			}
			mIsFlipping = value;
			if(animator != null && animator.isActiveAndEnabled)
				animator.SetBool(HashedParameters.B_FLIPPING, value);

			SetColliderHeight(isCrouching || isFlipping ? crouchingHeight : initialHeight);
			// Ending a flip clears horizontal velocity so the roll's speed does not carry on as a
			// slide.
			if(!value) {
				Vector2 velocity = rigidbody.velocity;
				velocity.x = 0f;
				rigidbody.velocity = velocity;
			}
		}
	}

	/// <summary>
	/// Sets the collider height.
	/// </summary>
	/// <param name="newHeight">New height.</param>
	protected void SetColliderHeight(float newHeight) {
		if(collider == null) return;

		// Read before the size changes, because UpdateColliderOffset needs the world-space height
		// from before the resize.
		float previousHeight = collider.bounds.size.y;

		if(collider is CapsuleCollider2D) {
			CapsuleCollider2D capsuleCollider = collider as CapsuleCollider2D;
			Vector2 initialSize = capsuleCollider.size;
			initialSize.y = newHeight;
			capsuleCollider.size = initialSize;
			UpdateColliderOffset(previousHeight);
		} else if(collider is CircleCollider2D) {
			CircleCollider2D circleCollider = collider as CircleCollider2D;
			// A circle has no separate height, so half the new height is applied as the radius.
			circleCollider.radius = newHeight * 0.5f;
			UpdateColliderOffset(previousHeight);
		} else if(collider is BoxCollider2D) {
			BoxCollider2D boxCollider = collider as BoxCollider2D;
			Vector2 initialSize = boxCollider.size;
			initialSize.y = newHeight;
			boxCollider.size = initialSize;
			UpdateColliderOffset(previousHeight);
		}
	}

	/// <summary>
	/// Updates the height of the collider so the player always touches the ground.
	/// </summary>
	/// <param name="previousHeight">Previous height.</param>
	protected void UpdateColliderOffset(float previousHeight) {
		Vector2 offset = collider.offset;
		// Keeps the collider's bottom edge fixed: if the height goes from 1.0 to 0.2, the offset
		// drops by (1.0 - 0.2) * 0.5 = 0.4, so the shape shrinks toward the feet instead of toward
		// its center.
		offset.y -= (previousHeight - collider.bounds.size.y) * 0.5f;//when updating the height you should also update the position so the bottom stays the same
		collider.offset = offset;
	}

	/// <summary>
	/// Delegate OnFlip event. 
	/// </summary>
	public FlipEvent flipListeners;

	#endregion

	#region Ladder climbing
	[Header("Ladder climbing")]

	/// <summary>
	/// Whether the player can climb ladders
	/// </summary>
	public bool canClimbLadders = false;

	/// <summary>
	/// The speed when climbing ladders
	/// </summary>
	public float climbSpeed = 4f;
	/// <summary>
	/// Time after jumping to freely climb through ladders
	/// </summary>
	public float timeAfterJumpToClimb = 0.15f;
	[Tooltip("Used to drop from a ladder when the player moves in a horizontal direction and there is ground just below")]
	[SerializeField] protected float ladderSideDropThreshold = 0.2f;

	/// <summary>
	/// Next time climbing is available
	/// </summary>
	protected float nextClimbTime = 0f;

	protected bool mIsClimbingLadder = false;
	protected bool couldClimbLadder = false;
	/// <summary>
	/// True when the character is climbing a ladder
	/// </summary>
	/// <value><c>true</c> if this instance is climbing ladder; otherwise, <c>false</c>.</value>
	public bool isClimbingLadder {
		get { return mIsClimbingLadder; }
		protected set {
			if(mIsClimbingLadder == value) return;

			mIsClimbingLadder = value;

			if(animator != null) {
				animator.SetBool(HashedParameters.B_CLIMBING, value);
			}

			if(!mIsClimbingLadder) {
				transform.up = Vector2.up;
				// Letting go in mid-air blocks jumping until the character lands, which stops a
				// free double jump off the ladder.
				if(groundDetector != null && groundDetector.targetsDetected > 0) {
					animator.SetBool(HashedParameters.B_FLYING, false);
				} else {
					jumpState = JumpState.Restricted;
					currentJumpTime = JUMP_RESTRICTED_VALUE;
				}
			} else {
				jumpState = JumpState.Available;
				currentJumpTime = JUMP_AVAILABLE_VALUE;
			}

			if(rigidbody != null) {
				// The body is Kinematic while climbing, so gravity does not pull it off. Climb
				// moves the transform directly.
				rigidbody.bodyType = mIsClimbingLadder ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
				if(mIsClimbingLadder) {
					rigidbody.velocity = Vector2.zero;
				}
			}
		}
	}

	[SerializeField] protected AreaRangeDetector ladderDetector;
	protected Collider2D currentLadder;
	protected Vector3 ladderOffset = Vector3.zero;
	#endregion

	protected float colliderBottomExtent;

	private void Awake() {
		rigidbody = GetComponent<Rigidbody2D>();
		childrenColliders = GetComponentsInChildren<Collider2D>();
		if(collider != null) {
			initialHeight = collider.bounds.size.y;
		}
		if(animator == null) {
			animator = GetComponentInChildren<Animator>();
		}
		if(rigidbody != null) {
			initialGravityScale = rigidbody.gravityScale;
		}
		canCrouch = true;
	}
	
	protected virtual void Start() {
		if(groundDetector != null) {
			groundDetector.listeners += OnGroundDetected;
		}
		if(collider != null) {
			colliderBottomExtent = collider.bounds.extents.y;
		}
		flipEvent.Initialize(transform);
		jumpEvent.Initialize(transform);
		landingEvent.Initialize(transform);
		currentWallJumpReactionTime = wallJumpReactionTime;
	}

	protected virtual void OnEnable() {
		if(userInput != null) {
			// Setting the property to null and back runs the setter twice, which removes the
			// OnKeyEvent listener that OnDisable took off and then adds it once again.
			UserInput aux = userInput;
			userInput = null;
			userInput = aux;
		} else {
			userInput = UserInputManager.instance.UserInputForID(playerID, true);
		}
		flipNextTime = InGameTime.time;
		isFlipping = false;
		isClimbingLadder = false;
		isHitFalling = false;
		if(hitFallingListeners != null) {
			hitFallingListeners(this, false);
		}
	}

	private void OnDisable() {
		isFlipping = false;
		isClimbingLadder = false;
		isHitFalling = false;
		if(hitFallingListeners != null) {
			hitFallingListeners(this, false);
		}
		if(userInput != null) {
			userInput.keyListeners -= OnKeyEvent;
		}
		if(rigidbody != null) {
			rigidbody.gravityScale = initialGravityScale;
		}
	}

	private void OnDestroy() {
		if(groundDetector != null) {
			groundDetector.listeners -= OnGroundDetected;
		}
		userInput = null;
	}

	protected virtual void Update() {
		if(userInput == null) {
			return;
		}

		if(!userInput.useUIControls) {
			Move(userInput.directionalInput);
		} else if(isClimbingLadder) {
			couldClimbLadder = TryToClimbLadders(userInput.directionalInput);
		}
	}

	protected virtual void OnKeyEvent(ActionKey actionKey, KeyState keyState) {
		if(actionKey == ActionKey.Jump) {
			if(!HitFallAction(keyState)) {
				JumpAction(keyState);
			}
		} else if(actionKey == ActionKey.Flip) {
			FlipAction(keyState);
		} else if(actionKey == ActionKey.Shot && keyState == KeyState.Up) {
			isClimbingLadder = false;
		}
	}

	protected void JumpAction(KeyState keyState) {
		// Pressed is the held-key repeat and is ignored here, because holding the key is checked
		// in FixedUpdate through GetButton. A key-up that comes while already falling is also
		// ignored, so StartFalling is not set a second time.
		if(keyState == KeyState.Pressed || IsFalling() || (!canJump && keyState == KeyState.Down)) {
			return;
		}

		// Releasing jump moves the timer past maxJumpTime + holdJumpTime, so the Rising and
		// Holding checks cannot hold the jump up any longer. FixedUpdate then turns StartFalling
		// into Falling.
		if(keyState == KeyState.Up) {
			currentJumpTime = maxJumpTime + holdJumpTime;
			jumpState = JumpState.StartFalling;
			return;
		}

		if(!IsJumpingAvailable())
			return;

		Vector2 impulse = Vector2.up;

		if(!isClimbingLadder) {
			// Holding down hard (below -0.85) while pressing jump on a JumpDownArea drops through
			// the floor and does not jump. Only the first JumpDownArea found among the ground hits
			// is used.
			if(userInput.directionalInput.y < -0.85f && keyState == KeyState.Down && groundDetector.targetsDetected > 0) {
				JumpDownArea jumpDownArea = null;
				for(int i = 0; i < groundDetector.entities.Count; i++) {
					jumpDownArea = groundDetector.entities[i].GetComponent<JumpDownArea>();
					if(jumpDownArea != null) {
						break;
					}
				}
				if(jumpDownArea != null && jumpDownArea.canBeCrossed) {
					// Every child collider is passed on so no part of the body stays caught on the
					// thin floor.
					for(int i = 0; i < childrenColliders.Length; i++) {
						jumpDownArea.JumpDown(childrenColliders[i]);
					}
					return;
				}
			}
		}

		if(!isClimbingLadder && !isLanded) {
			if(currentWallJumpReactionTime < wallJumpReactionTime || isDragging) {
				// A wall jump pushes away from the wall. The direction is the opposite of the last
				// input pressed into the wall, and it is normalized together with the up
				// component, giving a 45-degree impulse when the inputs are (±1, 1).
				impulse.x = -lastDraggingDirection.x;
				impulse.Normalize();
			}
		}

		// The character leaves the ladder before the impulse is applied, because the setter makes
		// the body Dynamic again. A Kinematic body would ignore AddForce.
		isClimbingLadder = false;

		// Nothing happens if something is overhead. The ladder has already been let go at this
		// point.
		if(ceilingDetector == null || ceilingDetector.GetCurrentEntities().Count == 0) {
			rigidbody.AddForce(Vector2.Scale(impulse, jumpImpulse), ForceMode2D.Impulse);
			jumpState = JumpState.Rising;
			// A jump timer of float.Epsilon is above zero but below maxJumpTime, so the jump is
			// already counted as running and the timer starts from almost zero.
			currentJumpTime = JUMP_JUST_STARTED_VALUE;//so the input is not checked this update and it waits for key up next update
			nextClimbTime = InGameTime.time + timeAfterJumpToClimb;
			ShowJump(impulse);
		}
	}

	protected void FlipAction(KeyState keyState) {
		if(!canFlipNow || keyState != KeyState.Down)
			return;

		Flip();
	}

	protected bool HitFallAction(KeyState keyState) {
		if(!canHitFallNow || keyState != KeyState.Down)
			return false;

		// Needs the stick held strongly down. Otherwise the jump key falls through to JumpAction.
		if(userInput.directionalInput.y > -0.85f) {
			return false;
		}

		Vector2 vel = rigidbody.velocity;
		vel.x = 0f;
		rigidbody.velocity = vel;
		//impulsing to the opposite direction of the up is always downwards
		rigidbody.AddForce(-transform.up * hitFallImpulse, ForceMode2D.Impulse);
		isHitFalling = true;
		if(hitFallingListeners != null) {
			hitFallingListeners(this, false);
		}
		return true;
	}
		
	public virtual void Move(Vector2 direction) {
		if(isHitFalling) {
			return;
		}
		if(canClimbLadders && direction.y != 0) {
			couldClimbLadder = TryToClimbLadders(direction);
		}
		if(isClimbingLadder) {
			Climb(direction);
			return;
		}
		Vector2 impulse = direction;
		impulse.y = 0;
		Vector3 euler = transform.eulerAngles;
		float impulseX = impulse.x;
		if(Mathf.Approximately(impulseX, 0f)) {
			impulse.x = 0f;
		} else if(impulseX < 0f) {
			impulse.x = -1f;
			euler.y = 180f;
		} else {
			impulse.x = 1f;
			euler.y = 0f;
		}

		if(isDragging) {
			lastDraggingDirection = direction;
			impulse.x = 0f;
			jumpState = JumpState.Available;
			currentJumpTime = JUMP_AVAILABLE_VALUE;
			euler.y += 180f;
			// The body keeps facing the wall: the side detectors turn with it, so turning away
			// would lose the wall every other frame. lookDirection mirrors the aim instead.
			return;
		} else {
			// Leaving the wall starts the grace period. canJump stays true until
			// currentWallJumpReactionTime grows back to wallJumpReactionTime in LateUpdate.
			if(wasDragging) {
				currentWallJumpReactionTime = 0f;
			}

			//while in the air the character did not look at another direction
			if(!(jumpState == JumpState.Rising || jumpState == JumpState.Holding)) {
				animator.SetBool(HashedParameters.B_RUNNING, !Mathf.Approximately(impulseX, 0f));
			}
		}

		transform.eulerAngles = euler;
			
		if(!isFlipping) {
			// Crouching is not re-evaluated during a flip, so a roll keeps whatever collider
			// height it began with.
			isCrouching = canCrouch && isLanded && direction.y < crouchThreshold;

			animator.SetBool(HashedParameters.B_CROUCH, isCrouching);
		} 

		bool hasWeaponAnimator = weaponAnimator != null && weaponAnimator.gameObject.activeSelf;
		if(hasWeaponAnimator)
			weaponAnimator.SetBool(HashedParameters.B_CROUCH, isCrouching);
		// A crouching character gets no horizontal force and slides only with the velocity it
		// already has.
		if(isCrouching) return;

		Vector2 velocity = rigidbody.velocity;
		//Adding acceleration if there is room left to move
		if(Mathf.Abs(velocity.x) < maxSpeed || velocity.x * impulse.x < 0f) {
			rigidbody.AddForce(impulse * acceleration * InGameTime.deltaTime, ForceMode2D.Force);	
		}
	}

	public bool canCrouch { get; set; }

	protected bool mIsCrouching;
	public bool isCrouching {
		get { return mIsCrouching; }
		set {
			if(mIsCrouching == value) return;
			mIsCrouching = value;
			SetColliderHeight(isCrouching || isFlipping ? crouchingHeight : initialHeight);
		}
	}
	public Rigidbody2D rigidbody { get; protected set; }
	[SerializeField] protected Animator mAnimator;
	public Animator animator { get {
			return mAnimator;
		}
		protected set {
			mAnimator = value;
		}
	}

	[Header("Hit fall")]
	public bool canHitFall;
	public float hitFallImpulse = 4f;
	protected float startHitFallTime;

	public bool canHitFallNow {
		get {
			return canHitFall && !isLanded && !isFlipping && !isClimbingLadder && !isHitFalling;
		}
	}
	protected bool mIsHitFalling = false;
	public bool isHitFalling {
		get { return mIsHitFalling; }
		protected set {
			if(mIsHitFalling == value) return;
			mIsHitFalling = value;
			if(animator != null) {
				animator.SetBool(HashedParameters.B_HITFALLING, value);
			}
			if(value) {
				startHitFallTime = InGameTime.time;
			}
		}
	}
	public float hitFallTime {
		get {
			if(!isHitFalling)
				return 0f;
			return InGameTime.time - startHitFallTime;
		}
	}

	public HitFallEvent hitFallingListeners;

	/// <summary>
	/// Turns the player into a ladder climber when colliding with a ladder area detector
	/// </summary>
	protected bool TryToClimbLadders(Vector3 direction) {
		if(ladderDetector == null) {
			isClimbingLadder = false;
			return false;
		}
		if(InGameTime.time < nextClimbTime) {
			isClimbingLadder = false;
			return false;
		}
		Vector3 previousPosition = ladderDetector.transform.position;
		direction.Normalize();
		// Strong sideways input while standing on a low base does not grab the ladder. The base
		// must rise above the collider's bottom edge to count as part of it.
		if(Mathf.Abs(direction.x) > ladderSideDropThreshold && isLanded && groundDetector.entities.Count > 0) {
			Collider2D ladderBase = groundDetector.entities[0];
			if(ladderBase == null || ladderBase.bounds.max.y <= collider.bounds.min.y) {
				isClimbingLadder = false;
				return false;
			}
		}
		// The detector is moved for a moment to probe a detector's length ahead: just below the
		// feet when pressing down from the ground, otherwise one detector length up or down along
		// the character's up. It is always moved back before anything else reads it.
		if(direction.y < 0f && isLanded) {
			Vector3 pos = previousPosition;
			pos.y = transform.position.y - colliderBottomExtent;
			ladderDetector.transform.position = pos - ladderDetector.GetSize() * 0.5f;
		} else {
			ladderDetector.transform.position += Vector3.Scale(transform.up * direction.y, ladderDetector.GetSize());
		}
		var list = ladderDetector.GetCurrentEntities();
		ladderDetector.transform.position = previousPosition;
		if(ladderDetector.targetsDetected == 0) {
			// With no ladder found, climbing goes on only while still in the air.
			isClimbingLadder = isClimbingLadder && !isLanded;
			return false;
		}
		currentLadder = list[0];
		if(currentLadder != null) {
			Vector3 dir = currentLadder.transform.up;
			transform.up = dir;
			float ang = Mathf.Atan2(dir.y, dir.x);
			float sin = Mathf.Sin(ang);
			float cos = Mathf.Cos(ang);
			var bounds = currentLadder.bounds;
			Vector3 size = bounds.max - bounds.min;
			// This is the ladder's length along its own up direction, taken from its axis-aligned
			// bounds. For an upright ladder (angle 90°) it is simply size.y.
			float height = Mathf.Abs(size.x * cos) + Mathf.Abs(size.y * sin);
			Vector3 center = bounds.center - dir * height * 0.5f;
			var pos = transform.position;
			// Snaps the character onto the ladder's axis and keeps its position along that axis.
			pos = Vector3.Project(pos - center, dir) + center;
			pos.z = transform.position.z;
			transform.position = pos;
			// The position is stored relative to the ladder, so a ladder that moves carries the
			// idle climber along with it (see Climb).
			ladderOffset = currentLadder.transform.InverseTransformPoint(transform.position);
		}

		isClimbingLadder = true;
		return true;
	}

	/// <summary>
	/// Joins to a ladder
	/// </summary>
	protected void Climb(Vector3 direction) {
		if(!isClimbingLadder) {
			return;
		}
		if(!couldClimbLadder) {
			if(direction.y < 0f) {
				isClimbingLadder = false;//dropped from the ladder
			}
			if(animator != null) {
				animator.SetInteger(HashedParameters.I_CLIMBDIRECTION, 0);
			}
			return;
		}
		int climbDirection = 0;
		if(direction.y < 0f) {
			climbDirection = -1;
		} else if(direction.y > 0f) {
			climbDirection = 1;
		}
		if(animator != null) {
			animator.SetInteger(HashedParameters.I_CLIMBDIRECTION, climbDirection);
		}
		if(climbDirection != 0) {
			Vector3 dir = currentLadder.transform.up;
			transform.Translate(climbSpeed * climbDirection * dir * InGameTime.deltaTime, Space.World);
			transform.up = dir;
			ladderOffset = currentLadder.transform.InverseTransformPoint(transform.position);
		} else {
			Vector3 newPosition = transform.position;
			newPosition = currentLadder.transform.TransformPoint(ladderOffset);
			newPosition.z = transform.position.z;
			transform.position = newPosition;
		}
	}

	public void Flip() {
		// The flip impulse is skipped when already faster than 1.5 × maxSpeed, so repeated flips
		// do not stack speed.
		if(Mathf.Abs(rigidbody.velocity.x) < 1.5f * maxSpeed) {
			rigidbody.AddForce(transform.right * flipImpulse, ForceMode2D.Impulse);
		}
		isFlipping = true;
		flipNextTime = InGameTime.time + flipRecoveryTime;
		if(flipEvent != null) {
			flipEvent.Start(false);
		}
	}
	protected void KeepFlipping() {
		//keep the player running or the flip will be stacked
		Vector2 velocity = rigidbody.velocity;
		float currentVelocityX = velocity.x;
		if(canChangeDirectionFlipping && !userInput.useUIControls) {
			float directionalInputX = userInput.directionalInput.x;
			// Input against the current motion reverses the roll. The speed is then clamped up to
			// maxSpeed in the direction of the motion.
			if(directionalInputX * currentVelocityX < 0f) {
				currentVelocityX *= -1f;
			}
		}
		if(Mathf.Abs(currentVelocityX) < maxSpeed) {
			if(Mathf.Approximately(currentVelocityX, 0f)) {
				velocity.x = 0f;
			} else if(currentVelocityX < 0f) {
				velocity.x = -maxSpeed;
			} else {
				velocity.x = maxSpeed;
			}
		}
		rigidbody.velocity = velocity;
	}

	protected virtual void FixedUpdate() {
		Vector2 velocity = rigidbody.velocity;

		// Gravity is reset every physics step, and each state below then changes it for that step
		// only.
		rigidbody.gravityScale = initialGravityScale;

		bool falling = false;

		switch (jumpState) {
		case JumpState.Rising:
			rigidbody.gravityScale = gravityScaleWhenJumping;
			//finished rising
			if(currentJumpTime >= maxJumpTime) {
				jumpState = JumpState.Holding;
			}
			break;
		
		case JumpState.StartFalling:
			jumpState = JumpState.Falling;
			break;
		
		case JumpState.Holding:
			if(userInput.GetButton(ActionKey.Jump)) {
				// Holding the key after rising removes gravity for the hold window (maxJumpTime to
				// maxJumpTime + holdJumpTime).
				rigidbody.gravityScale = 0f;
			}
			break;
				
		default:
			falling = true;
			break;
		}

		//wants to drag
		if(falling && isDragging) {
			// The slow slide down a wall happens only when almost still horizontally. Faster
			// contact keeps the lighter jump gravity instead.
			if(Mathf.Abs(velocity.x) < 0.5f) {
				rigidbody.gravityScale = 0f;
				velocity.y = -velocityWhenDragging;
			} else {
				rigidbody.gravityScale = gravityScaleWhenJumping;
			}
		}

		rigidbody.velocity = velocity;

		//extra validations for flipping
		if(isFlipping) {
			bool inRecovery = flipNextTime > InGameTime.time;

			if(!inRecovery) {
				// After recovery the flip goes on only while there is both ceiling and ground,
				// meaning there is no room to stand. Standing up there would put the full-height
				// collider into the ceiling.
				if(ceilingDetector == null || ceilingDetector.GetCurrentEntities().Count == 0 || groundDetector.GetCurrentEntities().Count == 0) {
					isFlipping = false;
				} else {
					KeepFlipping();
				}
			} else {
				KeepFlipping();
			}
		}
	}

	protected virtual void LateUpdate() {
		wasDragging = isDragging;

		if(currentWallJumpReactionTime < wallJumpReactionTime) {
			currentWallJumpReactionTime += InGameTime.deltaTime;
		}

		// Ground, ladder or wall contact gives the jump back only once the upward motion has
		// stopped, so a rising jump is not reset while it is still in the grace range.
		if(canJump && (IsJumpingRestricted() || (IsFalling() && rigidbody.velocity.y <= 0))) {
			jumpState = JumpState.Available;
			currentJumpTime = JUMP_AVAILABLE_VALUE;
		} else if(IsInTheAir() && !isClimbingLadder) {
			currentJumpTime += InGameTime.deltaTime;
			if(jumpState == JumpState.Holding && currentJumpTime >= maxJumpTime + holdJumpTime) {
				jumpState = JumpState.StartFalling;
			}			
		}
	}

	protected void OnGroundDetected(AreaRangeDetector detector) {
		bool isLanded = detector.targetsDetected > 0;

		if(isLanded) {
			if(IsJumpingAvailable() == false) {
				animator.SetBool(HashedParameters.B_FLYING, false);
				// Touching ground while still moving up, such as passing through a floor, does not
				// count as landing.
				if(rigidbody.velocity.y <= 0f) {
					jumpState = JumpState.Available;
					currentJumpTime = JUMP_AVAILABLE_VALUE;
					if(landingEvent != null) {
						landingEvent.Start(false);
					}
					if(isHitFalling && canHitFall && hitFallingListeners != null) {
						hitFallingListeners(this, true);
					}
					isHitFalling = false;
					animator.ResetTrigger(HashedParameters.TR_JUMP);
					animator.SetTrigger(HashedParameters.TR_GROUNDED);
				}
			}
		}
		else {
			if(IsJumpingAvailable() && !isClimbingLadder) {
				jumpState = JumpState.Restricted;
				currentJumpTime = JUMP_RESTRICTED_VALUE;
			}
			animator.SetBool(HashedParameters.B_FLYING, true);
			animator.ResetTrigger(HashedParameters.TR_GROUNDED);
		}
	}

	protected void ShowJump(Vector2 impulse) {
		animator.SetTrigger(HashedParameters.TR_JUMP);
		if(jumpEvent != null) {
			jumpEvent.Start(false);
		}
	}

	protected Collider2D[] childrenColliders = new Collider2D[0];
}
