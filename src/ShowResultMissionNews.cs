/*
 * Shows a breaking-news popup about how the last mission ended. ShowNews pushes the popup onto the
 * UI stack, then takes the type and state from MissionManager's lastMission when there is one, or
 * keeps the serialized defaults. It builds a localization key from the matching typesToLocKeys
 * entry plus a success or failure suffix. If no entry matches, or the state is neither Success nor
 * Failure, the popup it just created is destroyed at once through OnNewsHidden. Otherwise the
 * popup hands that same callback to ShowNews, which uses it to destroy the popup once hidden.
 */
using TellerexAnalytics;
using UnityEngine;
using UnityEngine.UI;

public class ShowResultMissionNews : MonoBehaviour
{
    [System.Serializable]
    public struct MissionTypesToKeys
    {
        public Mission.MissionType missionType;
        public string localizationKey;
    }

    [SerializeField]
    protected BreakingNewsUI newsUIPrefab;
    public const string SUCCESS_SUFIX = "_SUCCESS";
    public const string FAILURE_SUFIX = "_FAILURE";

    [SerializeField]
    protected Mission.MissionType missionType = Mission.MissionType.DefendSupplies;
    [SerializeField]
    protected Mission.State state = Mission.State.Failure;
    [SerializeField]
    protected MissionTypesToKeys[] typesToLocKeys = new MissionTypesToKeys[0];

    public void ShowNews()
    {
        if (newsUIPrefab == null)
        {
            return;
        }

        GameObject newsUIObject = UIStack.instance.PushFloatingUI(newsUIPrefab.gameObject, false);
        if (newsUIObject == null)
        {
            return;
        }

        BreakingNewsUI newsUI = newsUIObject.GetComponent<BreakingNewsUI>();
        if (newsUI == null)
        {
            return;
        }

        Mission lastMission = MissionManager.instance.lastMission;
        if (lastMission != null)
        {
            missionType = lastMission.missionType;
            state = lastMission.state;
        }

        string missionTypeKey = string.Empty;

        int i = 0;
        for (; i < typesToLocKeys.Length; i++)
        {
            MissionTypesToKeys mtk = typesToLocKeys[i];
            if (mtk.missionType == missionType)
            {
                missionTypeKey = mtk.localizationKey;
                break;
            }
        }

        // The index reaches the array length only when the loop ended without a match.
        if (i == typesToLocKeys.Length)
        {
            OnNewsHidden(newsUI);
            return;
        }

        // Example: a key DEFEND with a Success mission becomes DEFEND_SUCCESS.
        switch (state)
        {
            case Mission.State.Success:
                missionTypeKey += SUCCESS_SUFIX;
                break;
            case Mission.State.Failure:
                missionTypeKey += FAILURE_SUFIX;
                break;
            default:
                OnNewsHidden(newsUI);
                return;
        }

        newsUI.ShowNews(Localization.Get(missionTypeKey), OnNewsHidden);

    }

    protected void OnNewsHidden(BreakingNewsUI newsUI)
    {
        if (newsUI == null)
        {
            return;
        }

        Destroy(newsUI.gameObject);
    }
}
