/*
 * Shows one character's dialogue in a UI bubble and drives its Animator for the narrative system.
 * Awake builds a four-state FSM, decides which Transform represents the character and turns the
 * serialized mood array into a lookup, and Update advances the FSM every frame. Talk writes the
 * text, sets the timings and enters the Talking state. That state's handler stops the talk
 * animation, clears the bubble and calls the stored callback once the time runs out. While the
 * linked player is dead, moods are forced to astonished and spoken text is shown as an ellipsis.
 */
using UnityEngine;
using TMPro;
using GARNOVO;
using GARNOVO.Math;

namespace Narrative {

    public class InGameUINarrativeAvatar : MonoBehaviour, IInGameNarrativeAvatar {

        #region Variables

        [SerializeField]
        protected CharacterID id = default(CharacterID);

        [SerializeField]
        protected Animator animator = null;

        [SerializeField]
        protected bool useTransformPositionInsteadOfBounds = false;

        [Tooltip("Here is displayed the text that the characters say")]
        [SerializeField]
        protected UILabel labelBubble = null;

        [SerializeField]
        protected TextMeshProUGUI textBubble = null;

        protected float actionTime = 0.0f;
        protected float additionalActionTime = 0.0f;
        protected Transform avatarTransform = null;
        protected PlayerActionManager player = null;
        protected System.Action callOnEnd = null;

        /// <summary>
        /// Only Talking has behaviour. The other states leave the avatar untouched until Talk is
        /// called.
        /// </summary>
        protected FSM fsm = null;
        public const int State_NoAction = 0;
        public const int State_Idle = 1;
        public const int State_Talking = 2;
        public const int State_Waiting = 3;

        [System.Serializable]
        public class MoodToOverrideController {
            public Mood mood;
            public AnimatorOverrideController controller;

            public MoodToOverrideController(Mood mood_, AnimatorOverrideController controller_) {
                this.mood = mood_;
                this.controller = controller_;
            }

        }

        /// <summary>
        /// Editable in the Inspector. Awake skips null entries when it builds the dictionary, and a
        /// null controller leaves the current one in place.
        /// </summary>
        [SerializeField]
        protected MoodToOverrideController[] moodsToControllers_ = new MoodToOverrideController[] {
            new MoodToOverrideController(Mood.Neutral, null),
            new MoodToOverrideController(Mood.Fun, null),
            new MoodToOverrideController(Mood.Sarcasm, null),
            new MoodToOverrideController(Mood.Happy, null),
            new MoodToOverrideController(Mood.Sad, null),
            new MoodToOverrideController(Mood.Anger, null),
            new MoodToOverrideController(Mood.Doubt, null),
            new MoodToOverrideController(Mood.Aroused, null),
            new MoodToOverrideController(Mood.Astonished, null),
        };

        protected System.Collections.Generic.Dictionary<Mood, AnimatorOverrideController> moodsToControllers = new System.Collections.Generic.Dictionary<Mood, AnimatorOverrideController>();

        /// <summary>
        /// Animator parameter hashes are computed once and shared by every avatar.
        /// </summary>
        public static int hashed_B_Talk = UnityEngine.Animator.StringToHash("B_Talk");
        public static int hashed_BT_Talk = UnityEngine.Animator.StringToHash("BT_Talk");

        /// <summary>
        /// Seconds of talk animation per character of text.
        /// </summary>
        public float timePerCharacterTalking = 0.1f;
        #endregion
        #region CallbacksAndSetup

        private void Awake() {

            fsm = new FSM();
            fsm.AddState(State_NoAction, NoAction);
            fsm.AddState(State_Idle, Idle);
            fsm.AddState(State_Talking, Talking);
            fsm.AddState(State_Waiting, Waiting);
            fsm.Setup(State_Idle);

            AssignTransformFromCharacter();

            moodsToControllers = new System.Collections.Generic.Dictionary<Mood, AnimatorOverrideController>(moodsToControllers_.Length);
            for(int i = 0; i < moodsToControllers_.Length; ++i) {

                // Entries are copied in array order into the dictionary used by ChangeMood.
                MoodToOverrideController mtoc = moodsToControllers_[i];
                if(mtoc == null) {
                    continue;
                }

                moodsToControllers.AddOrReplace(mtoc.mood, mtoc.controller);

            }

        }

        void Start() {

            ChangeMood(Mood.Neutral);

        }

        void Update() {

            fsm.Update(Time.deltaTime);

        }
        #endregion
        #region FSMState

        protected void NoAction(bool changedState, float timeInState, float deltaTime) {

        }

        protected void Idle(bool changedState, float timeInState, float deltaTime) {

        }

        protected void Talking(bool changedState, float timeInState, float deltaTime) {
            // Example: a 20-character line at 0.1 gives actionTime 2. With additionalTime 1, the
            // talk bool goes off after 2 seconds. After 3 seconds the bubble clears, Idle is
            // entered and the callback runs.
            if(timeInState > actionTime) {

                if(animator != null) {
                    animator.SetBool(hashed_B_Talk, false);
                }

                if(timeInState > (actionTime + additionalActionTime)) {

                    ShowText(string.Empty);
                    fsm.TransitionTo(State_Idle);

                    if(callOnEnd != null) {
                        callOnEnd();
                    }

                }

            } else {

                // The talk bool is set only when the FSM reports a state change, not on every
                // tick.
                if(changedState && animator != null) {
                    animator.SetBool(hashed_B_Talk, true);
                }

            }

        }

        protected void Waiting(bool changedState, float timeInState, float deltaTime) {

        }

        #endregion
        #region IInGameNarrativeAvatar

        public bool SetTransform(Transform newTransform) {

            avatarTransform = newTransform;
            return true;

        }

        public Transform GetTransform() {

            return avatarTransform;

        }

        public Animator GetAnimator() {

            return animator;

        }

        public Vector3 GetPosition() {

            if(avatarTransform == null) {
                return Constants.V3_ZERO;
            }

            if(useTransformPositionInsteadOfBounds) {
                return avatarTransform.position;
            }

            // Otherwise it uses the centre of the bounds that BoundsOfGameObject computes for the
            // transform's object.
            return avatarTransform.gameObject.BoundsOfGameObject().center;

        }

        public CharacterID ID() {

            return id;

        }

        public void ChangeMood(Mood mood) {
            // Ignored while the Animator is missing or disabled, so the neutral mood set in Start
            // has no effect on an inactive avatar.
            if(animator == null || !animator.isActiveAndEnabled) {
                return;
            }

            // A dead linked player overrides whatever mood was requested.
            if(player != null && player.damageable.isDead) {
                mood = Mood.Astonished;
            }

            AnimatorOverrideController controller;
            if(moodsToControllers.TryGetValue(mood, out controller) && controller != null) {
                animator.OverrideRuntimeController(controller);
            }

        }

        public void Talk(string textToSay, float additionalTime = 0.0f, System.Action callOnEnd_ = null) {

            // When the player is dead, the bubble shows an ellipsis and the talk bool is switched
            // off, but the timing still follows the real text length.
            bool changedMood = player != null && player.damageable.isDead;

            callOnEnd = callOnEnd_;

            // With no bubble to write to, the callback is invoked right away.
            if(textBubble == null && labelBubble == null && callOnEnd != null) {
                callOnEnd();
            }

            ShowText(changedMood ? "..." : textToSay);

            actionTime = textToSay.Length * timePerCharacterTalking;
            additionalActionTime = additionalTime;

            fsm.TransitionTo(State_Talking);

            if(changedMood && animator != null) {
                animator.SetBool(hashed_B_Talk, false);
            }

        }

        /// <summary>
        /// Uses the same text, timing and callback as Talk, then clears the talk bool immediately
        /// after Talk has entered the Talking state.
        /// </summary>
        public void TalkMuted(string textToSay, float additionalTime = 0.0f, System.Action callOnEnd_ = null) {

            Talk(textToSay, additionalTime, callOnEnd_);

            if(animator != null) {
                animator.SetBool(hashed_B_Talk, false);
            }

        }

        protected void ShowText(string text) {

            if(textBubble != null) {
                textBubble.text = text;
            }

            if(labelBubble != null) {
                labelBubble.text = text;
            }

        }

        /// <summary>
        /// Danny and Kurt use the matching player's transform and keep that player for the dead
        /// checks. Any other ID, or a missing player, keeps this component's own transform.
        /// </summary>
        protected void AssignTransformFromCharacter() {

            avatarTransform = transform;

            switch(id) {

                case CharacterID.Danny:
                case CharacterID.Kurt: {
                    player = PlayerActionManager.GetPlayerForID((int)id);
                    if(player != null) {
                        avatarTransform = player.transform;
                    }
                    break;
                }

            }

        }

        #endregion
    }

}
