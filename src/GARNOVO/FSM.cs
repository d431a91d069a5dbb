using System.Collections.Generic;

namespace GARNOVO
{
    /// <summary>
    /// A state machine over int states. Each Update calls the current state's handler.
    /// </summary>
    public class FSM
    {
        /// <summary>
        /// changedState is true on the first call in a state; a negative timeInState marks the
        /// call made on leaving a state added with loadingState.
        /// </summary>
        public delegate void StateHandler(bool changedState, float timeInState, float deltaTime);

        protected Dictionary<int, StateHandler> handlers = new Dictionary<int, StateHandler>();
        protected HashSet<int> statesNotifiedOnExit = new HashSet<int>();
        protected int mState;
        protected float mTimeInState;
        protected bool mChanged;

        /// <summary>
        /// The current state.
        /// </summary>
        public int state
        {
            get { return mState; }
        }

        /// <summary>
        /// Registers a state. With loadingState, its handler is also called once when the state
        /// is left, with a negative time and state already set to the next one.
        /// </summary>
        public void AddState(int id, StateHandler handler = null, bool loadingState = false)
        {
            handlers[id] = handler;
            if (loadingState)
            {
                statesNotifiedOnExit.Add(id);
            }
        }

        /// <summary>
        /// Starts in the given state; its handler gets changedState on the next Update.
        /// </summary>
        public void Setup(int initialState)
        {
            mState = initialState;
            mTimeInState = 0f;
            mChanged = true;
        }

        /// <summary>
        /// Advances the time in state by deltaTime (not on the first call) and calls its handler.
        /// </summary>
        public void Update(float deltaTime)
        {
            bool changed = mChanged;
            mChanged = false;
            if (!changed)
            {
                mTimeInState += deltaTime;
            }
            StateHandler handler;
            if (handlers.TryGetValue(mState, out handler) && handler != null)
            {
                handler(changed, mTimeInState, deltaTime);
            }
        }

        /// <summary>
        /// Moves to newState; nothing happens when it is the current state.
        /// </summary>
        public void TransitionTo(int newState)
        {
            if (newState == mState)
            {
                return;
            }
            int oldState = mState;
            mState = newState;
            mTimeInState = 0f;
            mChanged = true;
            StateHandler handler;
            if (statesNotifiedOnExit.Contains(oldState) && handlers.TryGetValue(oldState, out handler) && handler != null)
            {
                handler(false, -1f, 0f);
            }
        }

        /// <summary>
        /// Seconds spent in the current state.
        /// </summary>
        public float TimeInState()
        {
            return mTimeInState;
        }

        /// <summary>
        /// Restarts the count of time in the current state.
        /// </summary>
        public void ResetTimeInState()
        {
            mTimeInState = 0f;
        }
    }
}
