using UnityEngine;

public class ShowWavesMessage : MonoBehaviour
{
    public string messageBody = "Wave {0} incoming";

    public string endMessageBody = "[CC2222FF]Kill all to end the level![-]";

    void Start()
    {
        WavesManager.instance.wavesListeners += OnWaveStarted;
    }

    void OnDestroy()
    {
        // The manager may already be gone during teardown.
        if (WavesManager.instance != null)
        {
            WavesManager.instance.wavesListeners -= OnWaveStarted;
        }
    }

    protected void OnWaveStarted(WavesManager manager)
    {
        int currentWave = manager.currentWave;
        int totalWaves = manager.totalWaves;
        if (currentWave < totalWaves)
        {
            // currentWave is zero-based when a wave starts, so wave 2 of 5 shows "2/5". Once
            // currentWave reaches totalWaves, the end message is shown instead.
            HelpWidgetUI.ShowHelpMessage(messageBody.Replace("{0}", (currentWave + 1) + "/" + totalWaves), 4.0f);
        }
        else
        {
            HelpWidgetUI.ShowHelpMessage(endMessageBody, 4.0f);
        }
    }
}
