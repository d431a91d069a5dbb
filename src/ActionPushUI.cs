using UnityEngine;

/// <summary>
/// Pushes a screen on the scene's UI stack, e.g. the loss UI that ActionLevelDeadResult shows when the players lose
/// the game.
/// </summary>
public class ActionPushUI : IAction
{
    [SerializeField]
    protected GameObject uiPrefab;

    public override void Act()
    {
        if (UIStack.instance != null)
        {
            UIStack.instance.PushUI(uiPrefab);
        }
    }
}
