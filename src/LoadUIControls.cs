/*
 * Switches input to UI controls when enabled and, on destroy, hands LoadUIControls the current
 * pause flag so input follows whether play is paused.
 */
using UnityEngine;

public class LoadUIControls : MonoBehaviour {

    [SerializeField]
    protected bool loadOnEnable = true;

    [SerializeField]
    protected bool revertOnOnDestroy = true;

    void OnEnable() {
        if (loadOnEnable) {
            Load();
        }
    }

    void OnDestroy() {
        if (revertOnOnDestroy) {
            UserInputManager.instance.LoadUIControls(PauseInGame.isPaused);
        }
    }

    public void Load() {
        UserInputManager.instance.LoadUIControls(true);
    }

}
