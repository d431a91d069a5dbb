/*
 * Plays scripted narrative sequences through UI avatars and queues any that arrive while one is
 * still running. Execute parses a script into a queue of actions. StartSequence starts the
 * intermission, loads UI controls, shows the avatars and runs the first action. Each action
 * reports back through OnActionEnded, which runs the next one until the queue is empty and End is
 * called. End either finishes at once or waits for the hide animation to call OnAnimationEnded.
 * InternalEnd then releases time, camera and controls, cancels leftovers, runs the callback and
 * starts the next queued sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Narrative {

	public class InGameUINarrativeProvider : MonoBehaviour, IInGameNarrativeProvider, NarrativeActionDelegate {

        [Tooltip("The narrative provider type")]
        [SerializeField]
        protected NarrativeProviderType providerType = NarrativeProviderType.UI;
        [Tooltip("Avatars used in this narrative provider to interact")]
        [SerializeField]
        protected InGameUINarrativeAvatar[] avatars = new InGameUINarrativeAvatar[0];

        [SerializeField]
        protected Animator animator = null;

		[Tooltip("Should wait for hte animation to signal at end?")]
        [SerializeField]
        protected bool waitForAnimation = false;

		[Tooltip("Load the UI controls during the sequence, or leave the user input as it is?")]
		[SerializeField]
		protected bool loadUIControls = false;

		protected Intermission currentIntermission = null;
		protected NarrativeAction mCurrentAction = null;
        /// <summary>
        /// Setting a new action makes this provider its delegate, so its completion comes back to
        /// OnActionEnded. Assigning the same action again does nothing.
        /// </summary>
        public NarrativeAction currentAction {
            get {
                return mCurrentAction;
            }
            protected set {
                if(mCurrentAction == value) {
                    return;
                }
                mCurrentAction = value;
                if(mCurrentAction != null) {
                    mCurrentAction.actionDelegate = this;
                }
            }
        }
        /// <summary>
        /// Each waiting script is kept with its own unstarted intermission until InternalEnd
        /// reaches it.
        /// </summary>
        protected Queue<Pair<Queue<NarrativeAction>, Intermission>> pendingSequences = new Queue<Pair<Queue<NarrativeAction>, Intermission>>();
        protected Queue<NarrativeAction> pendingActions = new Queue<NarrativeAction>();
        protected System.Action callOnEnd = null;
        /// <summary>
        /// End callbacks of the queued scripts, in the same order as pendingSequences.
        /// </summary>
        protected Queue<System.Action> pendingCallbacks = new Queue<System.Action>();
        /// <summary>
        /// Starts true, so HasEnded reports idle and End does nothing before the first sequence.
        /// </summary>
        protected bool ended = true;

        #region Callbacks

        void Awake()
        {
            NarrativeProviderHub.RegisterProvider(this);

            for(int i = 0; i < avatars.Length; ++i) {
				NarrativeAvatarHub.RegisterAvatar(avatars[i], GetProviderType());
			}

        }

		/// <summary>
		/// Tears down much as InternalEnd does, but pending actions are cleared without Cancel and
		/// no end callback runs.
		/// </summary>
		void OnDestroy() {

			for(int i = 0; i < avatars.Length; ++i) {
				NarrativeAvatarHub.UnregisterAvatar(avatars[i], GetProviderType());
			}

			NarrativeProviderHub.UnregisterProvider(this);

			if(UserInputManager.instanceAvailable) {
				UserInputManager.instance.LoadUIControls(false);
			}

			if(currentIntermission != null) {
				currentIntermission.Stop();
				currentIntermission = null;
				FocusCamera.RestoreCamera();
			}

			pendingActions.Clear();
			currentAction = null;
		}

		/// <summary>
		/// Only the current action receives frame time, so timed actions advance only while they
		/// are the one running.
		/// </summary>
		void Update() {

			if(currentAction != null) {
				currentAction.Update(Time.deltaTime);
			}
        }
        #endregion

        public NarrativeProviderType GetProviderType() {

            return providerType;

        }

		public bool HasEnded() {

			return ended;

		}

		public void Execute(TextAsset script, System.Action callOnEnd_ = null)
        {

            // A queued script keeps its own end callback until its turn comes.

            // Queue all commands
            NarrativeActionsParser parser = new NarrativeActionsParser();
            Queue<NarrativeAction> narrativeActions = parser.Parse(script, this);

            // A sequence is still playing, so the new script waits and its intermission
            // is created but not started.
            if(currentAction != null || pendingActions.Count > 0 || pendingSequences.Count > 0) {
                pendingSequences.Enqueue(new Pair<Queue<NarrativeAction>, Intermission>(narrativeActions, new Intermission()));
                pendingCallbacks.Enqueue(callOnEnd_);
            } else {
                ended = false;
                callOnEnd = callOnEnd_;
                // Set avatar config and start execution
                this.pendingActions = narrativeActions;
                // StartIntermission has already started this intermission, so the Start call
                // inside StartSequence returns immediately.
                StartSequence(Intermission.StartIntermission());
            }

        }

        public void Execute(string sequence, System.Action callOnEnd_ = null)
        {

            // Queue all commands
            NarrativeActionsParser parser = new NarrativeActionsParser();
            Queue<NarrativeAction> narrativeActions = parser.Parse(sequence, this);

            if(currentAction != null || pendingActions.Count > 0 || pendingSequences.Count > 0) {
                pendingSequences.Enqueue(new Pair<Queue<NarrativeAction>, Intermission>(narrativeActions, new Intermission()));
                pendingCallbacks.Enqueue(callOnEnd_);
            } else {
                ended = false;
                callOnEnd = callOnEnd_;
                // Set avatar config and start execution
                this.pendingActions = narrativeActions;
                // Unlike the TextAsset overload, this one passes loadUIControls to the new
                // intermission.
                StartSequence(Intermission.StartIntermission(null, loadUIControls));
            }

        }

        public IInGameNarrativeAvatar AvatarForID(CharacterID id) {
            return NarrativeAvatarHub.AvatarForID(id, GetProviderType());
        }

        public NarrativeAction CurrentAction() {
            return currentAction;
        }
        
        protected void StartSequence(Intermission intermission) {

            // An empty script goes straight to End without starting its intermission.
            if(pendingActions.Count == 0) {
                End();
                return;
            }

            // Set current intermission
            currentIntermission = intermission;
            if(currentIntermission != null) {
                currentIntermission.Start();
            }

			// Load UI controls
			if(UserInputManager.instanceAvailable) {
				UserInputManager.instance.LoadUIControls(true);
			}

            // Show Avatars
			if(animator != null) {
                animator.SetBool(HashedParameters.B_SHOW, true);
            }

            ended = false;

            // The action may finish inside Execute. In that case OnActionEnded runs before this
            // method returns and can chain through several instant actions in one call.
            currentAction = pendingActions.Dequeue();
            currentAction.Execute();

        }

        public void End() {

            if(ended) {
                return;
            }

            ended = true;

            // With waitForAnimation, only the hide animation starts here. The rest waits for
            // OnAnimationEnded.
            if(waitForAnimation && animator != null) {
                animator.SetBool(HashedParameters.B_SHOW, false);
            } else {
                InternalEnd();
            }

        }
		
		public void OnAnimationEnded() {

            // Animation events that arrive while a sequence is still running are ignored.
            if(ended) {
                InternalEnd();
            }

        }

		protected void InternalEnd() {

            if(currentIntermission != null) {
                currentIntermission.Stop();
                currentIntermission = null;
            }

			// The end callback runs after time is restored, controls are released and
			// the leftover actions are cancelled.
			FocusCamera.RestoreCamera();

			// Unload UI controls
			if(UserInputManager.instanceAvailable) {
				UserInputManager.instance.LoadUIControls(false);
			}

            if(currentAction != null) {// Cancel last action if still pending (not scheduled ones...)
                currentAction.Cancel();
                currentAction = null;
            }

            while(pendingActions.Count > 0) { // Cancel scheduled actions
				// Null entries in the queue are skipped.
				NarrativeAction actionToCancel = pendingActions.Dequeue();
				if(actionToCancel != null) {
					actionToCancel.Cancel();
				}
            }

            // Reset all avatars
            List<IInGameNarrativeAvatar> avatars = NarrativeAvatarHub.GetAvatars(GetProviderType());
            // Every avatar registered under this provider's type is reset, not only those in the
            // avatars array.
            for(int i = 0; i < avatars.Count; ++i) {
				IInGameNarrativeAvatar avatar = avatars[i];
				if(avatar != null) {
					avatar.ChangeMood(Mood.Neutral);
				}
            }

            if(callOnEnd != null) {
                callOnEnd();
            }

            // Start next sequence if necessary
            if(pendingSequences.Count > 0) {
                // The next script's callback replaces the current one only after the current one
                // has run, so each callback stays paired with its own sequence.
                Pair<Queue<NarrativeAction>, Intermission> sequencePair = pendingSequences.Dequeue();
                callOnEnd = pendingCallbacks.Dequeue();
                this.pendingActions = sequencePair.First;
                StartSequence(sequencePair.Second);
            }

        }

        public void OnActionEnded(NarrativeAction action) {

            // Reports from any action other than the current one are ignored.
            if(action != currentAction) {
                return;
            }

            if(pendingActions.Count == 0) {
                End();
                return;
            }

            currentAction = pendingActions.Dequeue();
            currentAction.Execute();

        }

	}

}
