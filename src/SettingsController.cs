/*
 * Drives a settings screen for resolution, quality, full screen and vertical sync, and stores them
 * through CustomPlayerPrefs. On enable it applies the saved settings, finds the matching entry in
 * Screen.resolutions and connects the resolution and quality selectors to their handlers. On
 * disable it disconnects them and saves. The static load and save pair can also be called without
 * an instance. Setting resolutionIndex sets currentResolution, which applies the mode to the
 * screen and updates the label.
 */
using UnityEngine;

public class SettingsController : MonoBehaviour 
{
    public UIOptionsSelector resolutionSelector;

    public UnityEngine.Resolution currentResolution
    {
        get {
            return mCurrentResolution;
        }
        set {
            mCurrentResolution = value;
            // Full-screen state comes from the screen's current setting, not from the stored
            // resolution.
            Screen.SetResolution(value.width, value.height, Screen.fullScreen, value.refreshRate);
            if (resolutionLabel != null)
            {
                resolutionLabel.text = value.ToString();
            }
        }
    }
    protected UnityEngine.Resolution mCurrentResolution;

    protected int mResolutionIndex;
    public int resolutionIndex
    {
        get {
            return mResolutionIndex;
        }
        set {
            // With no known resolutions, the index and the screen are left unchanged.
            if (resolutions.Length == 0)
            {
                return;
            }
            // The index wraps by the list length, so with 10 modes an index of 12 selects mode 2.
            mResolutionIndex = value % resolutions.Length;
            currentResolution = resolutions[mResolutionIndex];
        }
    }

    public UILabel resolutionLabel;
    public UILabel qualityLabel;

    protected UnityEngine.Resolution[] resolutions = new UnityEngine.Resolution[0];
    protected int numberOfQualityLevels = 1;

    public UIOptionsSelector qualitySelector;
    public UIToggle fullScreenToggle;
    public UIToggle vSyncToggle;

    void OnEnable()
    {
        // Saved settings are applied before the resolution is looked up, and the loaded mode is
        // matched rather than Screen.currentResolution, which changes only at the end of the frame.
        Resolution loaded = StaticLoadSettings();
        resolutions = Screen.resolutions;
        int r = 0;
        // Width, height and refresh rate must all match. On a match, the loop leaves r at the
        // found index.
        for (; r < resolutions.Length; r++)
        {
            if (ResolutionsAreEqual(loaded, resolutions[r]))
            {
                resolutionIndex = r;
                break;
            }
        }
        // r equals the length only when no mode matched, and then the first listed mode is
        // applied.
        if (r == resolutions.Length)
        {
            // could not find current
            resolutionIndex = 0;
        }
        if (fullScreenToggle != null)
        {
            fullScreenToggle.value = Screen.fullScreen;
        }
        if (vSyncToggle != null)
        {
            vSyncToggle.value = QualitySettings.vSyncCount != 0;
        }
        if (resolutionSelector != null)
        {
            // Handlers added here are removed in OnDisable, so repeated enables do not stack
            // subscriptions.
            resolutionSelector.selectedListeners += OnResolutionChanged;
            resolutionSelector.numberOfOptions = resolutions.Length;
            resolutionSelector.currentIndex = resolutionIndex;
        }
        numberOfQualityLevels = QualitySettings.names.Length;
        if (qualitySelector != null)
        {
            qualitySelector.selectedListeners += OnQualityChanged;
            qualitySelector.numberOfOptions = numberOfQualityLevels;
            // The selector starts at the quality level that StaticLoadSettings just applied.
            qualitySelector.currentIndex = QualitySettings.GetQualityLevel();
        }
        if (qualityLabel != null)
        {
            qualityLabel.text = QualitySettings.names[QualitySettings.GetQualityLevel()];
        }
    }

    void OnDisable()
    {
        if (resolutionSelector != null)
        {
            resolutionSelector.selectedListeners -= OnResolutionChanged;
        }
        if (qualitySelector != null)
        {
            qualitySelector.selectedListeners -= OnQualityChanged;
        }

        // Leaving the screen stores whatever settings are applied at that moment.
        SaveSettings();
    }

    protected void OnResolutionChanged(UIOptionsSelector selector, int optionSelected)
    {
        resolutionIndex = optionSelected;
    }

    protected void OnQualityChanged(UIOptionsSelector selector, int optionSelected)
    {
        // Out-of-range picks wrap, so option 7 with 6 levels selects level 1.
        if (optionSelected >= numberOfQualityLevels)
        {
            optionSelected = optionSelected % numberOfQualityLevels;
        }
        // Passing false leaves expensive changes unapplied, whereas loading passes true.
        QualitySettings.SetQualityLevel(optionSelected, false);
        if (qualityLabel != null)
        {
            qualityLabel.text = QualitySettings.names[optionSelected];
        }
    }

    public void OnVSyncChanged()
    {
        // When on, rendering syncs to every vertical blank (count 1); when off, it does not wait
        // (count 0).
        QualitySettings.vSyncCount = vSyncToggle.value ? 1: 0;
    }

    public void OnFullscreenChanged()
    {
        Screen.fullScreen = fullScreenToggle.value;
    }

    public void SaveSettings()
    {
        // Saves currentResolution rather than the mode the screen reports.
        StaticSaveSettings(currentResolution);
    }

    public void LoadSettings()
    {
        // The returned resolution is discarded; only the side effects on screen and quality
        // remain.
        StaticLoadSettings();
    }

    // static
    public static void StaticSaveSettings(Resolution resolution)
    {
        // These keys must match the ones read in StaticLoadSettings.
        CustomPlayerPrefs.SetBool("FULLSSCREEN", Screen.fullScreen);
        CustomPlayerPrefs.SetInt("VSYNC", QualitySettings.vSyncCount);
        CustomPlayerPrefs.SetInt("QUALITY", QualitySettings.GetQualityLevel());
        CustomPlayerPrefs.SetInt("SCREEN_H", resolution.width);
        CustomPlayerPrefs.SetInt("SCREEN_V", resolution.height);
        CustomPlayerPrefs.SetInt("SCREEN_REFRESH", resolution.refreshRate);

        CustomPlayerPrefs.Save();
    }

    public static Resolution StaticLoadSettings()
    {
        bool fullScreen = CustomPlayerPrefs.GetBool("FULLSSCREEN", true);
        Screen.fullScreen = fullScreen;
        QualitySettings.vSyncCount = CustomPlayerPrefs.GetInt("VSYNC", 1);
        // Missing values fall back to full screen, a vsync count of 1 and the default quality
        // index given here.
        QualitySettings.SetQualityLevel(CustomPlayerPrefs.GetInt("QUALITY", 8), true);
        Resolution preferedRes = new Resolution();
        preferedRes.width = CustomPlayerPrefs.GetInt("SCREEN_H", 0);
        preferedRes.height = CustomPlayerPrefs.GetInt("SCREEN_V", 0);
        int preferedRefreshRate = CustomPlayerPrefs.GetInt("SCREEN_REFRESH", 0);
        // A stored width or height of 0 means no resolution was saved, so the largest available
        // mode is chosen instead.
        if (preferedRes.width > 0 && preferedRes.height > 0)
        {
            // The refresh rate is set on the returned value so that OnEnable can match it against
            // Screen.resolutions.
            preferedRes.refreshRate = preferedRefreshRate;
            Screen.SetResolution(preferedRes.width, preferedRes.height, fullScreen, preferedRefreshRate);
            return preferedRes;
        }
        else
        {
            // make it full screen with the biggest resolution
            Resolution maxRes = Screen.resolutions[0];
            foreach (var res in Screen.resolutions)
            {
                // A resolution replaces the current pick when it has more pixels.
                if (res.width * res.height > maxRes.width * maxRes.height)
                {
                    // Ties keep the earlier listed mode, so 1920x1080 at 60 Hz stays ahead of a
                    // later 1920x1080 at 144 Hz.
                    maxRes = res;
                }
            }
            // The fallback forces full screen, whatever the saved flag says.
            Screen.SetResolution(maxRes.width, maxRes.height, true, maxRes.refreshRate);
            return maxRes;
        }
    }

    protected bool ResolutionsAreEqual(Resolution a, Resolution b)
    {
        // Two modes that differ only in refresh rate count as different.
        return a.width == b.width && a.height == b.height && a.refreshRate == b.refreshRate;
    }
}
