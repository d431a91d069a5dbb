/*
 * Mirrors the global PauseInGame.isPaused flag. Each frame, Update compares it with the last value
 * it saw, and on a change UpdateEffect records the new value and calls Pause or Resume. Pause
 * starts the FMOD snapshot, instantiates the image effect loader the first time, and enables it.
 * Resume stops the snapshot and disables the loader. Both copy wasPaused into the loader's enabled
 * flag, so wasPaused must be set before either is called.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;
using UnityEngine.UI;

public class PauseEffects : MonoBehaviour
{
    [SerializeField] protected ImageEffectLoader effectLoaderPrefab;
    protected ImageEffectLoader currentEffectLoader;
    [SerializeField] protected FMODEventWrapper pauseSnapshot;
    

    protected bool wasPaused = false;

    private void Awake()
    {
        // The object is kept across scene loads, so pause tracking carries on in later scenes.
        DontDestroyOnLoad(gameObject);
        pauseSnapshot.Initialize(transform);
    }

    private void OnEnable()
    {
        // Update only reacts when the flag differs from wasPaused, so the current state is applied
        // here as well.
        UpdateEffect(PauseInGame.isPaused);
    }

    private void OnDestroy()
    {
        if (pauseSnapshot != null)
        {
            pauseSnapshot.Stop();
        }

        Resume();
    }

    private void Update()
    {
        if (PauseInGame.isPaused != wasPaused)
        {
            UpdateEffect(!wasPaused);
        }
    }

    private void UpdateEffect(bool paused)
    {
        wasPaused = paused;

        if (wasPaused)
        {
            Pause();
        }
        else
        {
            Resume();
        }
    }

    public void Pause()
    {
        pauseSnapshot.Start(false);

        if (currentEffectLoader == null && effectLoaderPrefab != null)
        {
            currentEffectLoader = GARNOVO.GameObjectUtils.Instantiate<ImageEffectLoader>(effectLoaderPrefab.gameObject, true, null);
        }

        if (currentEffectLoader != null)
        {
            currentEffectLoader.enabled = wasPaused;
        }
    }

    public void Resume()
    {
        if (pauseSnapshot != null)
        {
            pauseSnapshot.Stop();
        }

        if (currentEffectLoader != null)
        {
            currentEffectLoader.enabled = wasPaused;
        }
    }
}
