/*
 * Pops up a notification with the current area's localized name and description when the level
 * starts and on each later area change. Start either handles a level that has already started at
 * once, or waits for the level's start event. OnLevelStarted then subscribes to area changes and
 * shows the current area straight away.
 */
using UnityEngine;

public class ShowAreaNotificationUI : MonoBehaviour
{
    [SerializeField]
    protected AreaNotifierUI areaNotifierUIPrefab;

    void Start()
    {
        if(LevelManager.instanceAvailable)
        {
            LevelManager levelManager = LevelManager.instance;
            if (levelManager.started)
            {
                OnLevelStarted();
            }
            else
            {
                levelManager.startListeners += OnLevelStarted;
            }
        }
    }

    void OnDestroy()
    {
        if (LevelManager.instanceAvailable)
        {
            LevelManager.instance.startListeners -= OnLevelStarted;
        }
        // Removing a handler that was never added has no effect, so the area unsubscription runs
        // even if the level never started.
        GameSessionManager.areaListeners -= OnAreaChanged;
    }

    protected void OnLevelStarted()
    {
        GameSessionManager.areaListeners += OnAreaChanged;
        if (GameSessionManager.instanceAvailable)
        {
            // OnAreaChanged does not read this argument; the text comes from the current area's
            // keys.
            OnAreaChanged(GameSessionManager.instance.numberOfAreas);
        }
    }

    protected void OnAreaChanged(int newArea)
    {
        // Nothing is shown without a prefab or while there are no players.
        if (areaNotifierUIPrefab == null || PlayerActionManager.GetPlayers().Length == 0)
        {
            return;
        }
        AreaNotifierUI someUI = GARNOVO.GameObjectUtils.Instantiate<AreaNotifierUI>(areaNotifierUIPrefab.gameObject, true, null);
        if (someUI == null)
        {
            return;
        }
        string areaName = Localization.Get(GameSessionManager.CurrentCityAreaNameKey());
        string areaDescription = Localization.Get(GameSessionManager.CurrentCityAreaDescriptionKey());
        someUI.ShowAreaInfo(areaName, areaDescription);
    }
}
