/*
 * Runs a cutscene script as a queue of actions, one at a time. Execute registers the players, then
 * parses each tab-separated line into a Talk, Mute, GoTo or LookAt action instantiated under a
 * "CutScene" object. If a lookup during parsing asks for an unregistered P1 or P2, it parses the
 * single-player script instead, or drops every action. It starts the first action; ActionEnded,
 * when called with the current action, starts the next one or calls EndCutScene, which turns input
 * back on, notifies listeners and cancels what is left. conversationsInfo caches characters under
 * uppercase IDs for InfoForID lookups.
 */
using UnityEngine;

using System.Collections.Generic;
using System;
using GARNOVO;

using Rewired;

public class CutSceneManager  : MonoBehaviour
{
    public delegate void CutSceneEvent();

    protected CS_Action currentAction;

    public GameObject talkActionPrefab;
    public GameObject muteActionPrefab;
    public GameObject lookAtActionPrefab;
    public GameObject goToActionPrefab;

    protected Transform actionsParent;

    public CutSceneEvent startListeners;
    public CutSceneEvent endListeners;

    /// <summary>
    /// Set by InfoForID when P1 or P2 is asked for but not registered, and reset at the start of
    /// each non-null parse.
    /// </summary>
    protected bool cantFindPlayers;

    /// <summary>
    /// Makes EndCutScene run its body only once per Execute.
    /// </summary>
    protected bool ended;

    [System.Serializable]
    public struct PlayerConversationInfo
    {
        public string characterID;
        public Transform transform;
        public Animator animator;
    }

    protected List<PlayerConversationInfo> conversationsInfo = new List<PlayerConversationInfo>();
    protected List<CS_Action> pendingActions = new List<CS_Action>();

    public void ForceExecute(TextAsset cutSceneScript)
    {
        Execute(cutSceneScript, cutSceneScript);
    }

    public void Execute(TextAsset cutSceneScript, TextAsset cutSceneScript_Single = null)
    {
        // If no actions end up queued, the early exit below calls EndCutScene, which turns input
        // back on.
        UserInputManager.instance.DisableUserInputs(false);

        // Reset before any EndCutScene call so that call is not skipped as already ended.
        ended = false;
        FetchPlayers();
        // ParseCutScene returns early on null and leaves the previous actions in the list, so a
        // null script is tracked here and the list is cleared below.
        bool emptyPendingList = (cutSceneScript == null);
        ParseCutScene(cutSceneScript);
        if (cantFindPlayers)
        {
            // If the fallback script is null, ParseCutScene does not reset cantFindPlayers, so
            // everything is cleared below.
            emptyPendingList = (cutSceneScript_Single == null);
            ParseCutScene(cutSceneScript_Single);
        }
        if(cantFindPlayers || emptyPendingList)
        {
            if(actionsParent != null)
            {
                // Destroying the parent removes every instantiated action object; once Unity has
                // destroyed it the reference compares equal to null, so the next parse creates a
                // new parent.
                GameObject.Destroy(actionsParent.gameObject);
            }
            pendingActions.Clear();
        }
        if(pendingActions.Count == 0)
        {
            EndCutScene();
            return;
        }

        if (startListeners != null)
        {
            startListeners();
        }

        ended = false;
        // Actions are taken from the front, so they run in script order; each gets this manager
        // just before it runs.
        currentAction = pendingActions[0];
        pendingActions.RemoveAt(0);
        currentAction.cutSceneManager = this;
        currentAction.Execute();
    }

    protected void FetchPlayers()
    {
        foreach (PlayerActionManager player in PlayerActionManager.GetPlayers())
        {
            // The ID is "P" plus the player ID, so player 1 becomes "P1", the ID that CS_Talk and
            // InfoForID check for.
            RegisterInfoForID("P"+player.playerID, player.transform, player.animator);
        }
    }

    protected void ParseCutScene(TextAsset cutSceneScript)
    {
        if(cutSceneScript == null)
        {
            return;
        }
        cantFindPlayers = false;

        // Clears the queued references; the old action objects themselves are destroyed as
        // children below.
        pendingActions.Clear();

        //Separo por lineas
        string[] splittedScript = cutSceneScript.text.Split(new char[]{'\n'});

        if(actionsParent == null)
        {
            GameObject go = new GameObject("CutScene");
            actionsParent = go.transform;
        } 
        else
        {            
            // Unity defers Destroy to the end of the frame, so childCount does not shrink during
            // this loop and every old child is visited.
            for (int i = 0; i < actionsParent.childCount; i++)
            {
                GameObject.Destroy(actionsParent.GetChild(i).gameObject);
            }
        }

        for (int i = 0; i < splittedScript.Length; i++)
        {
            // Lines are split only on '\n', so a file with CRLF line endings leaves '\r' at the
            // end of each line's last token.
            string [] actionLine = splittedScript[i].Split(new char[]{'\t'});

            //parseo cada linea
            CS_Action action = ParseAction(actionLine);
            if (action != null)
            {
                pendingActions.Add(action);
            }
        }

        
    }

    protected CS_Action ParseAction(string[] tokens)
    {
        if (tokens.Length == 0)
        {
            return null;
        }

        string actionName = tokens [0].Trim();
        // Lines starting with "//" are skipped; blank lines and unknown names also give null
        // through the default case.
        if (actionName.StartsWith ("//"))
		{
			return null;
		}

        CS_Action action = null;

        switch (actionName.ToUpper())
        {
            case "TALK":
                // Parented under actionsParent so a later parse or a failed player lookup can
                // destroy it.
                action = GameObjectUtils.Instantiate<CS_Action>(talkActionPrefab, true, actionsParent);
                break;
            case "MUTE":
                action = GameObjectUtils.Instantiate<CS_Action>(muteActionPrefab, true, actionsParent);
                break;
            case "GOTO":
                action = GameObjectUtils.Instantiate<CS_Action>(goToActionPrefab, true, actionsParent);
                break;
            case "LOOKAT":
                action = GameObjectUtils.Instantiate<CS_Action>(lookAtActionPrefab, true, actionsParent);
                break;
            default:
                break;
        }

        if (action != null)
        {
            // The action is parsed before it is queued, so character lookups made during parsing
            // can set cantFindPlayers.
            action.Parse(this, tokens);
        }
        return action;
    }

    public void ActionEnded(CS_Action action)
    {
        // Reports from actions that are not current are ignored, so a stale or cancelled action
        // cannot advance the queue.
        if(action != currentAction)
        {
            return;
        }
        if (pendingActions.Count == 0)
        {
            EndCutScene();
        }
        else
        {
            currentAction = pendingActions[0];
            pendingActions.RemoveAt(0);
            currentAction.cutSceneManager = this;
            currentAction.Execute();
        }
    }

    public void EndCutScene()
    {
        if(ended)
        {
            return;
        }
        ended = true;
        UserInputManager.instance.EnableUserInputs(false);

        if (endListeners != null)
        {
            endListeners();
        }
        
        if (currentAction != null)
        {            
            CS_Action action = currentAction;
            // Cleared before Cancel, so an ActionEnded call caused by the cancel does not match
            // and does not start another action.
            currentAction = null;
            action.Cancel();
        }
        else
        {
            return;
        }

        for (int i = 0; i < pendingActions.Count; i++)
        {
            pendingActions[i].Cancel();
        }
    }

    public PlayerConversationInfo InfoForID(string ID)
    {
        PlayerConversationInfo info = new PlayerConversationInfo();

        // IDs are stored in uppercase, so "p1" finds "P1".
        string upperID = ID.ToUpper();

        for (int i = 0; i < conversationsInfo.Count; i++)
        {
            if (string.Equals(upperID, conversationsInfo[i].characterID))
            {
                return conversationsInfo[i];
            }
        }

        // Players are never searched by tag; an unregistered P1 or P2 sets the flag and returns an
        // info with null transform and animator.
        if (string.Equals(upperID, "P1") || string.Equals(upperID, "P2"))
        {
            cantFindPlayers = true;
            return info;
        }

        // Other IDs fall back to an object whose tag is the uppercase ID; Unity throws if no such
        // tag is defined.
        GameObject npcObj = GameObject.FindGameObjectWithTag(upperID);

        if (npcObj != null)
        {
            // Caching the found object lets later lookups skip the tag search.
            info = RegisterInfoForID(upperID, npcObj.transform, npcObj.GetComponentInChildren<Animator>());
        }

        return info;
    }

    public PlayerConversationInfo RegisterInfoForID(string ID, Transform transform_, Animator animator)
    {
        string upperID = ID.ToUpper();
        PlayerConversationInfo info = new PlayerConversationInfo();

        // The struct is copied out of the list, so it must be written back at index i for the
        // update to take effect.
        for (int i = 0; i < conversationsInfo.Count; i++)
        {
            info = conversationsInfo[i];
            if (string.Equals(upperID, info.characterID))
            {
                info.animator = animator;
                info.transform = transform_;
                conversationsInfo[i] = info;
                return info;
            }
        }
        info.characterID = upperID;
        info.animator = animator;
        info.transform = transform_;
        conversationsInfo.Add(info);
        return info;
    }

    public void SkipCurrentAction()
    {
        if (currentAction != null)
        {
            currentAction.Cancel();
        }
    }

}
