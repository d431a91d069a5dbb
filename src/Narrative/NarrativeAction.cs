/*
 * Defines the step types that a parsed narrative script is made of, and the completion protocol
 * they share. Parse binds an action to its provider's avatar from the character token and lets
 * each subclass read its own arguments. Execute clears hasEnded and then runs the subclass body.
 * Setting hasEnded to true notifies the delegate, which is how the provider knows to move on.
 * Instant steps end inside Execute, while timed steps end from Update or an outside callback.
 * Token positions are relative to startingIndex, which lets Async wrap another action.
 */
using UnityEngine;
using System.Globalization;
using GARNOVO;

namespace Narrative {

    /// <summary>
    /// Called once for each false-to-true change of an action's hasEnded.
    /// </summary>
    public interface NarrativeActionDelegate {

        void OnActionEnded(NarrativeAction action);

    }

    public abstract class NarrativeAction {

        protected bool mHasEnded = false;

        public NarrativeActionDelegate actionDelegate {
            get;
            set;
        }

        public IInGameNarrativeProvider narrativeProvider {
            get;
            protected set;
        }

        /// <summary>
        /// Only a change from false to true calls the delegate. Setting true twice reports once,
        /// and the reset to false in Execute lets the same action report again.
        /// </summary>
        public virtual bool hasEnded {
            get {
                return mHasEnded;
            }
            set {
                if(mHasEnded == value) {
                    return;
                }
                mHasEnded = value;
                if(mHasEnded && actionDelegate != null) {
                    actionDelegate.OnActionEnded(this);
                }
            }
        }

        public IInGameNarrativeAvatar avatar {
            get;
            protected set;
        }

        public void Initialize(IInGameNarrativeProvider narrativeProvider_) {
            this.narrativeProvider = narrativeProvider_;
        }

		public virtual void Update(float deltaTime) {

        }

		public void Parse(string[] tokens, int startingIndex = 0) {

            // Needs both the command and character tokens; otherwise the avatar stays null and no
            // attributes are parsed.
            if(tokens.Length < 2 + startingIndex || narrativeProvider == null) {
                return;
            }

            // tokens[startingIndex + 1] is looked up as a character ID among the provider's
            // avatars.
            this.avatar = narrativeProvider.AvatarForID(NarrativeHelper.StringToCharacterID(tokens[startingIndex + 1]));

            ParseAttributes(tokens, startingIndex);

        }

        public void Execute() {

            hasEnded = false;
            InternalExecute();

        }

        protected abstract void InternalExecute();

        protected abstract void ParseAttributes(string[] tokens, int startingIndex);

        public virtual void Cancel() {

        }

    }

    public class NarrativeActionAnimation : NarrativeAction {

        [SerializeField]
        protected Animator animator = null;

        protected string parameterName = null;

        protected override void InternalExecute() {

            if(avatar != null) {
                animator = avatar.GetAnimator();
            }

            if(animator != null) {
                animator.SetTrigger(parameterName);
            }

            // Ends at once; the triggered animation is not waited for.
            hasEnded = true;

        }

        protected override void ParseAttributes(string[] tokens, int startingIndex) {

            // Expects command, character and trigger name, which is three tokens from
            // startingIndex.
            int version = tokens.Length - startingIndex;
            if(version < 3) {
                return;
            }

            parameterName = tokens[startingIndex + 2];

        }

    }

    public class NarrativeActionAsync : NarrativeAction {

        protected NarrativeAction action = null;

        protected float timeOffset = 0.0f;
        protected float timeToWait = 0.0f;

		/// <summary>
		/// Runs the wrapped action and then ends after timeOffset seconds of Update, whether or not
		/// the wrapped action has finished.
		/// </summary>
		protected override void InternalExecute() {

            if(action == null) {
                hasEnded = true;
                return;
            }

            action.Execute();
        }

		/// <summary>
		/// Example: timeOffset 1.5 at deltaTime 0.5 ends on the third Update, when timeToWait
		/// reaches 0.
		/// </summary>
		public override void Update(float deltaTime) {

            timeToWait -= deltaTime;
            if(timeToWait <= 0.0f) {
                hasEnded = true;
            }

        }

		protected override void ParseAttributes(string[] tokens, int startingIndex) {

            int version = tokens.Length;
            if(version < startingIndex + 3) {
                return;
            }

            // tokens[startingIndex + 1] is the delay, and the wrapped action is parsed from
            // startingIndex + 2. When that action parses, its avatar replaces the one Parse looked
            // up from the delay token.
            this.timeOffset = float.Parse(tokens[startingIndex + 1], NumberFormatInfo.InvariantInfo);

            // Parse the rest of the arguments
            action = NarrativeActionsParser.ParseAction(tokens, narrativeProvider, startingIndex : startingIndex + 2); // Offset Async + Time
            timeToWait = timeOffset;

            if(action != null) {
                avatar = action.avatar;
            }

        }

    }

    public class NarrativeActionControlPause : NarrativeAction {

		/// <summary>
		/// Stays running until Signal is called from outside, so the sequence holds at this step.
		/// </summary>
		protected override void InternalExecute() {
            hasEnded = false;
        }
        
		protected override void ParseAttributes(string[] tokens, int startingIndex) {

        }

        public void Signal() {
            hasEnded = true;
        }

    }

    public class NarrativeActionFocus : NarrativeAction {
        
        protected IInGameNarrativeAvatar targetAvatar = null;
        protected FocusCamera focus = null;

        protected bool shouldRestoreCamera = false;

        /// <summary>
        /// Used unless the script supplies a speed token.
        /// </summary>
        protected float cameraSpeed = 40.0f;

		private void OnDestroy() {
			if(focus != null) {
				focus.reachedListeners -= OnFocusEnded;
			}
		}

		public override void Cancel() {
			if(focus != null) {
				focus.Cancel();
			}
		}

		protected override void InternalExecute() {

            if(shouldRestoreCamera) {
                FocusCamera.RestoreCamera();
                hasEnded = true;
                return;
            }
            
			if(avatar == null) {
				hasEnded = true;
				return;
			}

            // Ends only when the focus reports reaching its target through OnFocusEnded, or at
            // once if FocusCameraOn returns null.
            focus = FocusCamera.FocusCameraOn(avatar.GetPosition(), null, speed : cameraSpeed);
            if(focus == null) {
                hasEnded = true;
                return;
            }

            focus.reachedListeners += OnFocusEnded;

        }

        protected override void ParseAttributes(string[] tokens, int startingIndex) {

            int version = tokens.Length - startingIndex;
            if(version < 2) {
                return;
            }

            // Exactly two tokens, command and character, mean restore the camera. Three or more
            // set the camera speed from the third token.
            if(version == 2) {
                shouldRestoreCamera = true;
            } else {
                cameraSpeed = float.Parse(tokens[startingIndex + 2], NumberFormatInfo.InvariantInfo);
            }

        }

        protected void OnFocusEnded(FocusCamera focus) {
            hasEnded = true;
            this.focus = null;
        }

    }

    public class NarrativeActionGoTo : NarrativeAction {

        protected UnityEngine.Transform avatarTransform = null;
        protected UnityEngine.Transform targetTransform = null;
        protected float speed = 0.0f;

        public override bool hasEnded {
            get {
                return base.hasEnded;
            }
            set {
                if(mHasEnded == value) {
                    return;
                }
                // The base setter notifies the delegate before the snap below. The provider may
                // therefore already have started the next action by the time the avatar is placed
                // exactly on the target.
                base.hasEnded = value;
                if(hasEnded && avatarTransform != null && targetTransform != null) {
                    avatarTransform.position = targetTransform.position;
                }
            }
        }

        protected override void InternalExecute() {

            hasEnded = false;
        }

        public override void Update(float deltaTime) {

            // A missing transform on either side ends the step at once.
            if(avatarTransform == null || targetTransform == null) {
                hasEnded = true;
                return;
            }

            Vector3 avatarPosition = avatarTransform.position;
            Vector3 targetPosition = targetTransform.position;

            // Example: speed 2 at deltaTime 0.5 moves 1 unit per Update. The step ends once within
            // 0.01 units, that is, a squared distance under 0.0001.
            avatarPosition = Vector3.MoveTowards(avatarPosition, targetPosition, speed * deltaTime);
            avatarTransform.position = avatarPosition;
            if(Vector3.SqrMagnitude(avatarPosition - targetPosition) < 0.0001f) {
                hasEnded = true;
            }

        }

        protected override void ParseAttributes(string[] tokens, int startingIndex) {

            int version = tokens.Length - startingIndex;
            // Expects command, mover, target character and speed.
            if(version < 4) {
                return;
            }

            if(avatar != null) {
                avatarTransform = avatar.GetTransform();
            }
            IInGameNarrativeAvatar target = narrativeProvider.AvatarForID(NarrativeHelper.StringToCharacterID(tokens[startingIndex + 2]));
            if(target != null) {
                targetTransform = target.GetTransform();
            }
            speed = float.Parse(tokens[startingIndex + 3], NumberFormatInfo.InvariantInfo);

        }

    }

    public class NarrativeActionLook : NarrativeAction {

        protected UnityEngine.Transform targetTransform = null;

		protected override void InternalExecute() {

            if(avatar == null || targetTransform == null) {
                hasEnded = true;
                return;
            }

            Transform avatarTransform = avatar.GetTransform();
            if(avatarTransform == null) {
                // With no transform there is nothing to turn, so the action ends.
                hasEnded = true;
                return;
            }

            Vector3 targetPos = targetTransform.position;
            Vector3 currentPos = avatarTransform.position;
            // Flips the avatar around Y when the target lies on the opposite side along world X
            // from its right vector. Example: avatar at x 0, target at x 5 and right.x -1 give 5 ×
            // -1 < 0, so it turns 180 degrees. A right.x of 0 never flips.
            if((targetPos - currentPos).x * (avatarTransform.right).x < 0)
            {
				Vector3 newAngle = avatarTransform.eulerAngles;
                newAngle.y += 180.0f;
                avatarTransform.eulerAngles = newAngle;
            }

            hasEnded = true;

        }

        protected override void ParseAttributes(string[] tokens, int startingIndex) {

            int version = tokens.Length - startingIndex;
            if(version < 3) {
                return;
            }
            IInGameNarrativeAvatar target = narrativeProvider.AvatarForID(NarrativeHelper.StringToCharacterID(tokens[startingIndex + 2]));
            if(target != null) {
                targetTransform = target.GetTransform();
            }
        }

        /// <summary>
        /// Rotates point around pivot by the Euler rotation axis * angles.
        /// </summary>
        public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 axis, float angles) {
            Vector3 dir = (point) - pivot; // get point direction relative to pivot
            dir = UnityEngine.Quaternion.Euler(axis * angles) * dir; // rotate it
            point = dir + pivot; // calculate rotated point
            return point; // return it
        }

    }

    public class NarrativeActionMood : NarrativeAction {

        public Mood mood { get; protected set; }

		protected override void InternalExecute() {

            if(avatar != null) {
                avatar.ChangeMood(mood);
            }

            hasEnded = true;

        }

        protected override void ParseAttributes(string[] tokens, int startingIndex) {

            int version = tokens.Length;
            if(version < startingIndex + 3) {
                return;
            }

            // Quotes, tabs and line endings are trimmed before the lookup. An unknown name gives
            // Mood.Invalid.
            mood = NarrativeHelper.StringToMood(tokens[startingIndex + 2].Trim('"', '\t', '\r', '\n'));

        }

    }

    public class NarrativeActionMute : NarrativeActionTalk {

		protected override void InternalExecute()
        {

            if(avatar == null) {
                hasEnded = true;
                return;
            }

            // OnTalkEnded is passed as the callback that fires when the muted talk's timing runs
            // out.
            avatar.TalkMuted(textToSay, additionalTime, OnTalkEnded);

        }

		protected override void ParseAttributes(string[] tokens, int startingIndex)
        {

            int version = tokens.Length - startingIndex;
            // Exactly three tokens mean command, character and additional time. Any other count
            // uses the talk parsing.
            if(version == 3) {
                additionalTime = float.Parse(tokens[startingIndex + 2], NumberFormatInfo.InvariantInfo);
            } else {
                base.ParseAttributes(tokens, startingIndex);
            }

        }

    }

}
