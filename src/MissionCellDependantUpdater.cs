/*
 * Invokes completedEvents when the most recently played mission had the set type, took place in
 * the area containing this object, and succeeded. Start reads the area, and the check runs once:
 * right away if the level has already started, otherwise when LevelManager raises its start event.
 */
using UnityEngine;

public class MissionCellDependantUpdater : MonoBehaviour
{
    [Tooltip("When one mission of this type is done, the events are invoked")]
    [SerializeField]
    protected Mission.MissionType missionType;

    [Tooltip("These are invoked when the mission. Checked when the level starts")]
    public UnityEngine.Events.UnityEvent completedEvents;

    public int areaID
    {
        get;
        protected set;
    }

    private void Start()
    {
        if (GameSessionManager.instanceAvailable == false)
            return;

        GameSessionManager gsm = GameSessionManager.instance;

        areaID = gsm.AreaIDForPosition(transform.position);

        LevelManager lm = LevelManager.instance;

        if (lm != null)
        {
            if (lm.started)
            {
                OnLevelStarted();
            }
            else
            {
                lm.startListeners += OnLevelStarted;
            }
        }

    }
    private void OnDestroy()
    {
        if (LevelManager.instanceAvailable)
        {
            LevelManager lm = LevelManager.instance;
            lm.startListeners -= OnLevelStarted;
        }
    }

    protected void OnLevelStarted()
    {
        LevelManager lm = LevelManager.instance;
        if (lm != null)
        {
            // Unsubscribes itself so the check runs only once.
            lm.startListeners -= OnLevelStarted;
        }
        

        // Only lastMission is checked, so earlier successes in this area do not trigger the
        // events.
        Mission mission = MissionManager.instance.lastMission;
        if (mission == null )
            return;
            
        if (mission.areaId != areaID || mission.missionType != missionType )
            return;

        if (mission.state == Mission.State.Success)
        {
            if (completedEvents != null)
            {
                completedEvents.Invoke();
            }
        }
    }
}
