/*
 * Plays one sound event per troop state and switches events whenever the troop's state changes.
 * Start initializes every event on the troop's transform, sorts the entries by ascending state and
 * loads the event for the current state. Update then polls the state each frame through LoadEvent,
 * which stops the old event and starts the matching one. Enable, disable and destroy resume or
 * stop whichever event is current.
 */
using TheraBytes.BetterUi;
using System;

public class TroopStatesSounds : UnityEngine.MonoBehaviour {

    [UnityEngine.SerializeField]
    protected Troop troop;

    [UnityEngine.SerializeField]
    protected StateToEvent[] statesToEvents = new StateToEvent[0];

    /// <summary>
    /// -1 means that no state is loaded yet, so the first LoadEvent always does a lookup unless the
    /// troop's state is itself -1.
    /// </summary>
    protected int currentState = -1;
    protected GARNOVO.FMODExtensions.FMODEventWrapper currentEvent;
    protected bool updatePosition;
    private bool started;

    private void Start() {
        for (int i = 0; i < statesToEvents.Length; ++i) {
            GARNOVO.FMODExtensions.FMODEventWrapper e = statesToEvents[i].stateEvent;
            e.Initialize(troop.transform);
        }

        // The ascending order lets LoadEvent stop searching early. Array.Sort is not stable, so
        // among duplicate states the entry that wins is unspecified.
        Array.Sort(statesToEvents, (x, y) => {
            if (x.state < y.state) {
                return -1;
            }

            if (x.state > y.state) {
                return 1;
            }

            return 0;
        });

        LoadEvent(troop.troopState);
        started = true;
    }

    private void OnEnable() {
        // Before Start has run, the events are not initialized yet, so an enable that comes
        // earlier does nothing.
        if (!started) {
            return;
        }

        LoadEvent(troop.troopState);
        if (currentEvent != null) {
            currentEvent.Start(false);
        }
    }

    private void OnDisable() {
        if (currentEvent != null) {
            currentEvent.Stop();
        }
    }

    private void Reset() {
        if (troop == null) {
            troop = GetComponent<Troop>();
        }

        if (troop == null) {
            troop = GetComponentInParent<Troop>();
        }
    }

    void OnDestroy() {
        if (currentEvent != null) {
            currentEvent.Stop();
        }
    }

    private void LoadEvent(int troopState) {
        if (currentState == troopState) {
            return;
        }

        if (currentEvent != null) {
            currentEvent.Stop();
        }

        currentEvent = null;
        currentState = troopState;
        updatePosition = false;

        for (int i = 0; i < statesToEvents.Length; ++i) {
            StateToEvent b = statesToEvents[i];
            int state = b.state;
            if (state == troopState) {
                currentEvent = b.stateEvent;
                updatePosition = b.updatePosition;
                break;
            } else if (state > troopState) {
                break;
            }
        }

        if (currentEvent != null) {
            currentEvent.Start(false);
        }

        // Update relies on this flag to call UpdatePosition only when there is a non-null event.
        updatePosition = updatePosition && (currentEvent != null);
    }

    private void Update() {
        LoadEvent(troop.troopState);

        if (updatePosition) {
            currentEvent.UpdatePosition();
        }
    }

    [System.Serializable]
    public struct StateToEvent {
        public int state;
        public GARNOVO.FMODExtensions.FMODEventWrapper stateEvent;
        public bool updatePosition;
    }
}
