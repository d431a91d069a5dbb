/*
 * Draws a guide from the player to the selected mission as a line, and optionally hands the same
 * path to an instantiated indicator that animates along it. Start waits for LevelManager to report
 * that the level has started. OnLevelStarted then reads the player and mission from the
 * PlayerMissionSelector and subscribes to its selection changes. Setting mission resolves the
 * target point once and enables the component. Update then recomputes the path every
 * updateFrequency seconds through UpdateUI, which disables the component whenever the mission,
 * graph or player transform is missing.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionGuideUI : MonoBehaviour {

    #region Public properties

    public PlayerMissionSelector missionSelector;
    protected Transform playerTransform;
    public TopDownGraph levelGraph;

    /// <summary>
    /// The period in seconds between consecutive updates of the guide
    /// </summary>
    public float updateFrequency = 1.0f;

    public LineRenderer lineRenderer;

    #endregion

    #region State

    /// <summary>
    /// Assigning the same mission returns early without a refresh. The target is the entrance's
    /// position when a MissionEntrance exists for the mission, otherwise the mission's own
    /// transform position. It is cached in missionPosition at assignment and not recomputed, so a
    /// mission that moves later is still guided to where it was. When set to null, missionPosition
    /// keeps its old value, but UpdateUI clears the line and disables the component.
    /// </summary>
    public Mission mission 
    {
        get 
        {
            return mMission;
        }
        set 
        {
            if (mMission == value)
            {
                return;
            }

            mMission = value;

            if (mMission != null)
            {
                var  entrance = MissionEntrance.EntranceForMission(mMission);
                if (entrance != null)
                {
                    missionPosition = entrance.PositionForMission();
                }
                else
                {
                    missionPosition = mMission.transform.position;
                }
            }

            enabled = (mMission != null);
            UpdateUI();
        }
    }
    protected Mission mMission;

    #endregion

    #region Private

    protected Vector3       missionPosition;
    protected float         nextUpdate = 0.0f;


    #endregion

    #region Level animation

    public GameObject pathIndicatorPrefab;

    protected MissionPathIndicator   pathIndicator;

    #endregion
    void Start () {
        if (levelGraph == null)
        {
            levelGraph = TopDownGraph.instance;
        }

        if (pathIndicatorPrefab != null)
        {
            // Created once per guide; it stays null when no prefab is set, and UpdateUI then skips
            // it.
            pathIndicator = GARNOVO.GameObjectUtils.Instantiate<MissionPathIndicator>(pathIndicatorPrefab);
        }

        var lm = LevelManager.instance;
        if (lm != null)
        {
            // If the level has already started, the setup runs immediately rather than only on a
            // later start notification.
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
//------------------------------------------------------------------------
    void OnDestroy()
    {
        // Listeners are removed from both the level manager and the selector so neither keeps
        // calling into this destroyed component.
        if (LevelManager.instanceAvailable)
        {
            var lm = LevelManager.instance;
            lm.startListeners -= OnLevelStarted;
        }
        if (missionSelector != null)
        {
            missionSelector.selectionListeners -= OnMissionChanged;
        }
    }
//------------------------------------------------------------------------
    protected void OnLevelStarted()
    {
        if (missionSelector == null)
        {
            return;
        }

        if (missionSelector.player != null)
        {
            playerTransform = missionSelector.player.transform;
        }
        mission = missionSelector.selectedMission;

        // Removing before adding keeps exactly one subscription even if the level start callback
        // runs more than once.
        missionSelector.selectionListeners -= OnMissionChanged;
        missionSelector.selectionListeners += OnMissionChanged;

        // The mission setter may have returned early for an unchanged mission or disabled the
        // component. Enabling here and calling UpdateUI settles the state, since UpdateUI disables
        // it again if anything is still missing.
        enabled = true;

        UpdateUI();
    }
//------------------------------------------------------------------------
    protected void OnMissionChanged (PlayerMissionSelector selector)
    {
        if (selector.player != null)
        {
            playerTransform = selector.player.transform;
        }
        mission = selector.selectedMission;
    }
//------------------------------------------------------------------------
    void Update () {
        // With updateFrequency 1.0, a refresh at Time.time 5.0 sets nextUpdate to 6.0, and the
        // next refresh happens on the first frame after 6.0.
        if (nextUpdate < Time.time)
        {
            UpdateUI();
        }
    }

//------------------------------------------------------------------------
    public void UpdateUI()
    {
        if (mMission == null  
            ||  levelGraph == null
            || playerTransform == null )
        {
            CleanUp();
            enabled = false;
            return;
        }

        nextUpdate = Time.time + updateFrequency;

        Vector3 position = playerTransform.position;

        List<Vector3> path = levelGraph.GetPath(position, missionPosition);

        // Prepending the player's current position makes both the line and the indicator's cycle
        // start exactly at the player, whatever point the graph returns first. This modifies the
        // list returned by GetPath.
        path.Insert(0, position);

        // update the line
        if (lineRenderer != null)
        {
            // positionCount is set first so the renderer holds exactly the path's points before
            // they are copied in.
            lineRenderer.positionCount = path.Count;
            lineRenderer.SetPositions(path.ToArray());
        }

        // update the indicator
        if (pathIndicator != null)
        {
            pathIndicator.startingTransform = playerTransform;
            // The indicator receives the same list instance, and its path setter re-enables it.
            pathIndicator.path = path;
        }
    }

//------------------------------------------------------------------------
    public void CleanUp()
    {
        if (lineRenderer != null)
        {
            // Zero points hides the line; the indicator keeps its last path.
            lineRenderer.positionCount = 0;
        }
    }
}
