/*
 * Keeps a settings screen of toggles, sliders and option selectors in step with a CRT image effect
 * found on a camera, and stores the chosen values through CustomPlayerPrefs. On enable it loads
 * saved values into currentPreset, keeps a copy as startingPreset, fills every assigned widget
 * from currentPreset and subscribes one handler per widget. Each handler writes its widget's value
 * into currentPreset and reapplies the whole preset to the effect. Slider positions and real
 * values are converted through the matching NumericPair range, and the same range table backs
 * SliderValueRange for outside callers. On disable the handlers are removed and currentPreset is
 * written back. The static methods save or load these settings without the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using GARNOVO;

/// <summary>
/// Both public instance methods, SliderValueRange and RestoreValueForWidget, take a widget and work
/// out which setting it controls by comparing it against the serialized slider fields one by one.
/// </summary>
public class CRTEffectSettingsController : MonoBehaviour, UISliderCountInterface
{
    /// <summary>
    /// Overwritten in every OnEnable by GetImageEffect, so any reference set in the Inspector is
    /// replaced. When no effect is found, OnEnable stops and no widget gets a listener.
    /// </summary>
    public CRTImageEffect crtImageEffect;
    /// <summary>
    /// Working values that every handler edits and ChangePreset overwrites.
    /// StaticLoadSettingsToPreset creates it on the first enable and reuses it on later ones, and
    /// OnDisable saves it.
    /// </summary>
    protected CRTImageEffectPreset currentPreset;
    /// <summary>
    /// Copy of the values loaded on enable, with presetID forced to -1 so GetPresetIndex maps it to
    /// option 0. OnPresetChanged falls back to it, and RestoreValueForWidget reads from it.
    /// </summary>
    protected CRTImageEffectPreset startingPreset;

    [Tooltip("To enable/disable the effect")]
    [SerializeField]
    protected UIToggle effectToggle;

    /// <summary>
    /// Option 0 stands for startingPreset and option i+1 for crtPresets[i], so the option count is
    /// crtPresets.Length + 1.
    /// </summary>
    [Tooltip("Different presets can be selected")]
    [SerializeField]
    protected UIOptionsSelector presetSelector;

    /// <summary>
    /// Shows the localized name of the preset passed to ChangePreset, or the text for the
    /// CRT_PRESET_INITIAL key when that preset maps to option 0.
    /// </summary>
    [SerializeField]
    protected UILabel presetLabel;

    [Header("Phosphor settings")]
    [SerializeField]
    protected UIToggle phosphorToggle;

    /// <summary>
    /// Option i selects phosphorTextures[i], and the option count equals the array length.
    /// </summary>
    [SerializeField]
    protected UIOptionsSelector phosphorTextureSelector;

    /// <summary>
    /// Preview that receives the selected phosphor texture, which is null when the selected index
    /// is past the end of the array.
    /// </summary>
    [SerializeField]
    protected UITexture phosphorTextureUI;

    [SerializeField]
    protected UISlider phosphorTextureScaleSlider;

    [SerializeField]
    protected UISlider phosphorGainSlider;

    [SerializeField]
    protected UISlider phosphorWeightSlider;

    [Header("Phosphor bloom settings")]
    [SerializeField]
    protected UIToggle phosphorBloomToggle;

    /// <summary>
    /// The X and Y sliders share one handler and one range, and each drives one component of
    /// phosphorBloomOffset.
    /// </summary>
    [SerializeField]
    protected UISlider phosphorBloomOffsetSliderX;

    [SerializeField]
    protected UISlider phosphorBloomOffsetSliderY;

    [SerializeField]
    protected UISlider phosphorBloomGainSlider;

    [Header("Bleeding settings")]
    [SerializeField]
    protected UIToggle bleedingToggle;

    [SerializeField]
    protected UISlider bleedingOffsetSlider;

    [SerializeField]
    protected UISlider bleedingGainSlider;

    /// <summary>
    /// The R, G and B sliders share OnBleedGainChanged_Channel and bleedingGainChannelRange, and
    /// map to the x, y and z of bleedGainRGB.
    /// </summary>
    [SerializeField]
    protected UISlider bleedingGainRSlider;

    [SerializeField]
    protected UISlider bleedingGainGSlider;

    [SerializeField]
    protected UISlider bleedingGainBSlider;

    [Header("Scanlines settings")]
    [SerializeField]
    protected UIToggle scanlinesToggle;

    /// <summary>
    /// Indexed like the phosphor selector, but over scanlinesTextures.
    /// </summary>
    [SerializeField]
    protected UIOptionsSelector scanlinesTextureSelector;

    [SerializeField]
    protected UITexture scanlinesTextureUI;

    [SerializeField]
    protected UISlider scanlinesScaleSlider;

    [SerializeField]
    protected UISlider scanlinesWeightSlider;

    // Presets
    [SerializeField]
    protected CRTImageEffectPreset[] crtPresets = new CRTImageEffectPreset[0];

    /// <summary>
    /// Array order defines the selector indices. GetTextureIndex reports a texture that is not in
    /// the array as index Length.
    /// </summary>
    [Tooltip("Theses textures should be in the proper Resources folder ('CRTEffect/...' ->Check CRTImageEffectPreset)")]
    [SerializeField]
    protected Texture2D[] phosphorTextures = new Texture2D[0];

    // Slider value ranges
    [SerializeField]
    protected NumericPair phosphorTextureScaleRange = new NumericPair(0.1f, 4f);

    /// <summary>
    /// Each range pairs with one or more sliders. Handlers turn a slider position into a value with
    /// Lerp, and setup code turns a stored value back into a position with InverseLerp. Editing a
    /// range therefore moves where a stored value sits on its slider, without changing the stored
    /// value.
    /// </summary>
    [SerializeField]
    protected NumericPair phosphorGainRange = new NumericPair(0f, 3f);

    [SerializeField]
    protected NumericPair phosphorWeightRange = new NumericPair(0f, 1f);

    [SerializeField]
    protected NumericPair phosphorBloomOffsetRange = new NumericPair(0f, 8f);

    [SerializeField]
    protected NumericPair phosphorBloomGainRange = new NumericPair(0f, 8f);

    [SerializeField]
    protected NumericPair bleedingOffsetRange = new NumericPair(0f, 8f);

    /// <summary>
    /// The only default range with a negative lower bound, so the global bleeding gain can be set
    /// below zero.
    /// </summary>
    [SerializeField]
    protected NumericPair bleedingGainRange = new NumericPair(-2f, 8f);

    /// <summary>
    /// Shared by the three per-channel bleeding sliders.
    /// </summary>
    [SerializeField]
    protected NumericPair bleedingGainChannelRange = new NumericPair(0f, 1f);

    /// <summary>
    /// Indexed the same way as phosphorTextures, but for the scanlines selector and preview.
    /// </summary>
    [Tooltip("Theses textures should be in the proper Resources folder ('CRTEffect/...' ->Check CRTImageEffectPreset)")]
    [SerializeField]
    protected Texture2D[] scanlinesTextures = new Texture2D[0];

    /// <summary>
    /// As with the phosphor scale, OnScanlinesScaleChanged rounds values taken from this range down
    /// to one decimal.
    /// </summary>
    [SerializeField]
    protected NumericPair scanlinesScaleRange = new NumericPair(0.1f, 4f);

    [SerializeField]
    protected NumericPair scanlinesWeightRange = new NumericPair(0f, 1f);

    /// <summary>
    /// The order matters. The effect must be found and the preset loaded and copied before any
    /// widget is filled, because every widget reads from currentPreset. An early return here leaves
    /// all widgets without handlers.
    /// </summary>
    protected void OnEnable()
    {
        // When no effect is found, currentPreset is never loaded on a first enable, so it stays
        // null.
        crtImageEffect = GetImageEffect();
        if (crtImageEffect == null) return;

        // Load settings
        StaticLoadSettingsToPreset(crtImageEffect, ref currentPreset);
        // A clone rather than a second reference, so later edits to currentPreset leave this copy
        // intact for option 0 and for restoring single sliders.
        startingPreset = CRTImageEffectPreset.CloneFromPreset(currentPreset);
        startingPreset.presetID = -1; // Make sure id is set to -1

        // Initialize UI
        if (effectToggle != null)
        {
            // The value is assigned before the listener is added, so this assignment cannot reach
            // OnEffectToggleChanged through the subscription made here. The other toggles and
            // sliders follow the same order.
            effectToggle.value = currentPreset.crtEnabled;
            EventDelegate.Add(effectToggle.onChange, OnEffectToggleChanged);
        }

        if (presetSelector != null)
        {
            // Example: with three presets the selector offers options 0 to 3. A loaded presetID
            // matching crtPresets[2] gives 3, and an ID of -1 or an unmatched ID gives 0.
            int presetIndex = GetPresetIndex(currentPreset);
            // Unlike the toggles, this listener is attached before numberOfOptions and
            // currentIndex are set, so OnPresetChanged can run during setup if the selector
            // notifies on these assignments.
            presetSelector.selectedListeners += OnPresetChanged;
            presetSelector.numberOfOptions = crtPresets.Length + 1; // Add 1 for the 'no preset' option
            presetSelector.currentIndex = presetIndex;
        }

        if (phosphorToggle != null)
        {
            phosphorToggle.value = currentPreset.phosphorEnabled;
            EventDelegate.Add(phosphorToggle.onChange, OnPhosphorToggleChanged);
        }

        if (phosphorTextureSelector != null)
        {
            // A saved texture missing from phosphorTextures yields phosphorTextures.Length, one
            // past the last option.
            int textureIndex = GetTextureIndex(currentPreset.phosphorTexture, phosphorTextures);
            phosphorTextureSelector.selectedListeners += OnPhosphorTextureChanged;
            phosphorTextureSelector.numberOfOptions = phosphorTextures.Length;
            phosphorTextureSelector.currentIndex = textureIndex;
        }

        if (phosphorTextureScaleSlider != null)
        {
            // The stored scale is converted back to a slider position through the same range the
            // handler uses, so moving the slider and reopening the screen agree.
            phosphorTextureScaleSlider.value = phosphorTextureScaleRange.InverseLerp(currentPreset.phosphorTextureScale);
            EventDelegate.Add(phosphorTextureScaleSlider.onChange, OnPhosphorTextureScaleChanged);
        }

        if (phosphorGainSlider != null)
        {
            phosphorGainSlider.value = phosphorGainRange.InverseLerp(currentPreset.phosphorGain);
            EventDelegate.Add(phosphorGainSlider.onChange, OnPhosphorGainChanged);
        }

        if (phosphorWeightSlider != null)
        {
            phosphorWeightSlider.value = phosphorWeightRange.InverseLerp(currentPreset.phosphorWeight);
            EventDelegate.Add(phosphorWeightSlider.onChange, OnPhosphorWeightChanged);
        }

        if (phosphorBloomToggle != null)
        {
            phosphorBloomToggle.value = currentPreset.phosphorBloomEnabled;
            EventDelegate.Add(phosphorBloomToggle.onChange, OnBloomToggleChanged);
        }

        if (phosphorBloomOffsetSliderX != null)
        {
            // Both bloom offset sliders are filled from one range, X from the x component and Y
            // from the y component.
            phosphorBloomOffsetSliderX.value = phosphorBloomOffsetRange.InverseLerp(currentPreset.phosphorBloomOffset.x);
            EventDelegate.Add(phosphorBloomOffsetSliderX.onChange, OnPhosphorBloomOffsetChanged);
        }

        if (phosphorBloomOffsetSliderY != null)
        {
            phosphorBloomOffsetSliderY.value = phosphorBloomOffsetRange.InverseLerp(currentPreset.phosphorBloomOffset.y);
            EventDelegate.Add(phosphorBloomOffsetSliderY.onChange, OnPhosphorBloomOffsetChanged);
        }

        if (phosphorBloomGainSlider != null)
        {
            phosphorBloomGainSlider.value = phosphorBloomGainRange.InverseLerp(currentPreset.phosphorBloomGain);
            EventDelegate.Add(phosphorBloomGainSlider.onChange, OnPhosphorBloomGainChanged);
        }

        if (bleedingToggle != null)
        {
            bleedingToggle.value = currentPreset.bleedingEnabled;
            EventDelegate.Add(bleedingToggle.onChange, OnBleedingToggleChanged);
        }

        if (bleedingOffsetSlider != null)
        {
            bleedingOffsetSlider.value = bleedingOffsetRange.InverseLerp(currentPreset.bleedOffset);
            EventDelegate.Add(bleedingOffsetSlider.onChange, OnBleedOffsetChanged);
        }

        if (bleedingGainSlider != null)
        {
            bleedingGainSlider.value = bleedingGainRange.InverseLerp(currentPreset.bleedGainGlobal);
            EventDelegate.Add(bleedingGainSlider.onChange, OnBleedGainChanged);
        }

        if (bleedingGainRSlider != null)
        {
            // The three channel sliders use bleedingGainChannelRange, not the wider
            // bleedingGainRange used by the global gain slider.
            bleedingGainRSlider.value = bleedingGainChannelRange.InverseLerp(currentPreset.bleedGainRGB.x);
            EventDelegate.Add(bleedingGainRSlider.onChange, OnBleedGainChanged_Channel);
        }

        if (bleedingGainGSlider != null)
        {
            bleedingGainGSlider.value = bleedingGainChannelRange.InverseLerp(currentPreset.bleedGainRGB.y);
            EventDelegate.Add(bleedingGainGSlider.onChange, OnBleedGainChanged_Channel);
        }

        if (bleedingGainBSlider != null)
        {
            bleedingGainBSlider.value = bleedingGainChannelRange.InverseLerp(currentPreset.bleedGainRGB.z);
            EventDelegate.Add(bleedingGainBSlider.onChange, OnBleedGainChanged_Channel);
        }

        if (scanlinesToggle != null)
        {
            scanlinesToggle.value = currentPreset.scanlinesEnabled;
            EventDelegate.Add(scanlinesToggle.onChange, OnScanlinesToggleChanged);
        }

        if (scanlinesTextureSelector != null)
        {
            // As with the phosphor selector, an unknown texture gives an index equal to
            // scanlinesTextures.Length.
            int textureIndex = GetTextureIndex(currentPreset.scanlinesTexture, scanlinesTextures);
            scanlinesTextureSelector.selectedListeners += OnScanlinesTextureChanged;
            scanlinesTextureSelector.numberOfOptions = scanlinesTextures.Length;
            scanlinesTextureSelector.currentIndex = textureIndex;
        }

        if (scanlinesScaleSlider != null)
        {
            scanlinesScaleSlider.value = scanlinesScaleRange.InverseLerp(currentPreset.scanlinesTextureScale);
            EventDelegate.Add(scanlinesScaleSlider.onChange, OnScanlinesScaleChanged);
        }

        if (scanlinesWeightSlider != null)
        {
            scanlinesWeightSlider.value = scanlinesWeightRange.InverseLerp(currentPreset.scanlinesWeight);
            EventDelegate.Add(scanlinesWeightSlider.onChange, OnScanlinesWeightChanged);
        }
    }

    /// <summary>
    /// Removes the handlers OnEnable added, passing the same method groups, and then saves
    /// currentPreset. If no preset was ever loaded, currentPreset is null and the save returns
    /// without writing.
    /// </summary>
    protected void OnDisable()
    {
        // Un-initialize UI
        if (effectToggle != null)
            EventDelegate.Remove(effectToggle.onChange, OnEffectToggleChanged);

        if (presetSelector != null)
            presetSelector.selectedListeners -= OnPresetChanged;

        if (phosphorToggle != null)
            EventDelegate.Remove(phosphorToggle.onChange, OnPhosphorToggleChanged);

        if (phosphorTextureSelector != null)
            phosphorTextureSelector.selectedListeners -= OnPhosphorTextureChanged;

        if (phosphorTextureScaleSlider != null)
            EventDelegate.Remove(phosphorTextureScaleSlider.onChange, OnPhosphorTextureScaleChanged);

        if (phosphorGainSlider != null)
            EventDelegate.Remove(phosphorGainSlider.onChange, OnPhosphorGainChanged);

        if (phosphorWeightSlider != null)
            EventDelegate.Remove(phosphorWeightSlider.onChange, OnPhosphorWeightChanged);

        if (phosphorBloomToggle != null)
            EventDelegate.Remove(phosphorBloomToggle.onChange, OnBloomToggleChanged);

        if (phosphorBloomOffsetSliderX != null)
            EventDelegate.Remove(phosphorBloomOffsetSliderX.onChange, OnPhosphorBloomOffsetChanged);

        if (phosphorBloomOffsetSliderY != null)
            EventDelegate.Remove(phosphorBloomOffsetSliderY.onChange, OnPhosphorBloomOffsetChanged);

        if (phosphorBloomGainSlider != null)
            EventDelegate.Remove(phosphorBloomGainSlider.onChange, OnPhosphorBloomGainChanged);

        if (bleedingToggle != null)
            EventDelegate.Remove(bleedingToggle.onChange, OnBleedingToggleChanged);

        if (bleedingOffsetSlider != null)
            EventDelegate.Remove(bleedingOffsetSlider.onChange, OnBleedOffsetChanged);

        if (bleedingGainSlider != null)
            EventDelegate.Remove(bleedingGainSlider.onChange, OnBleedGainChanged);

        if (bleedingGainRSlider != null)
            EventDelegate.Remove(bleedingGainRSlider.onChange, OnBleedGainChanged_Channel);

        if (bleedingGainGSlider != null)
            EventDelegate.Remove(bleedingGainGSlider.onChange, OnBleedGainChanged_Channel);

        if (bleedingGainBSlider != null)
            EventDelegate.Remove(bleedingGainBSlider.onChange, OnBleedGainChanged_Channel);

        if (scanlinesToggle != null)
            EventDelegate.Remove(scanlinesToggle.onChange, OnScanlinesToggleChanged);

        if (scanlinesTextureSelector != null)
            scanlinesTextureSelector.selectedListeners -= OnScanlinesTextureChanged;

        if (scanlinesScaleSlider != null)
            EventDelegate.Remove(scanlinesScaleSlider.onChange, OnScanlinesScaleChanged);

        if (scanlinesWeightSlider != null)
            EventDelegate.Remove(scanlinesWeightSlider.onChange, OnScanlinesWeightChanged);

        // Save custom settings
        StaticSaveSettingsFromPreset(currentPreset);
    }

    /// <summary>
    /// Checks the camera returned by Camera.main first, then the camera UICamera reports as
    /// current. It returns null when neither exists or neither carries a CRTImageEffect, and
    /// OnEnable and StaticSaveSettings then do nothing further.
    /// </summary>
    private static CRTImageEffect GetImageEffect()
    {
        CRTImageEffect crtEffect = Camera.main != null ? Camera.main.GetComponent<CRTImageEffect>() : null;

        if (crtEffect == null && UICamera.currentCamera != null)
            crtEffect = UICamera.currentCamera.GetComponent<CRTImageEffect>();

        return crtEffect;
    }

    /// <summary>
    /// Matches by presetID rather than by reference, so any preset object carrying a listed ID maps
    /// to that option. A null preset, an ID of -1 and an ID found in no crtPresets entry all give
    /// 0. If two entries share an ID, the first one wins.
    /// </summary>
    protected int GetPresetIndex(CRTImageEffectPreset preset)
    {
        if (preset == null) return 0;

        if (preset.presetID == -1)
            return 0; // Custom preset isn't accosiated with any prefabs
        else
        {
            int i = 0;
            foreach (CRTImageEffectPreset p in crtPresets)
            {
                if (p.presetID == preset.presetID)
                    return i + 1; // Since the 0-index is for the custom values

                ++i;
            }

            return 0;
        }
    }

    /// <summary>
    /// Linear search by reference. When the texture is absent the loop runs to the end, so the
    /// result is texturesArray.Length, for example 3 for a three-item array. A null texture matches
    /// only a null entry.
    /// </summary>
    protected int GetTextureIndex(Texture2D texture, Texture2D[] texturesArray)
    {
        int textureIndex = 0;
        foreach (Texture2D t in texturesArray)
        {
            if (t == texture) break;
            ++textureIndex;
        }

        return textureIndex;
    }

    /* Called when the effect should be toggled on or off */
    private void OnEffectToggleChanged()
    {
        // Every handler follows this pattern: write one field of currentPreset, then reapply the
        // whole preset. This keeps the effect matching currentPreset after each change.
        currentPreset.crtEnabled = effectToggle.value;
        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the preset has changed */
    private void OnPresetChanged(UIOptionsSelector selector, int current)
    {
        // Option 0, and any option when crtPresets is empty, goes back to the values copied on
        // enable. Example: current 2 picks crtPresets[1].
        CRTImageEffectPreset preset = startingPreset;

        if (current > 0 && crtPresets.Length > 0)
            preset = crtPresets[current - 1];

        ChangePreset(preset, true);
    }

    /// <summary>
    /// A null preset is ignored. The label is worked out from the incoming preset. Its values then
    /// go into currentPreset through CopyFrom instead of replacing the reference, so the handlers
    /// keep editing currentPreset rather than the preset passed in. UpdateFromPreset passes false
    /// for updateUI so that it is not called back.
    /// </summary>
    private void ChangePreset(CRTImageEffectPreset preset, bool updateUI = true)
    {
        if (preset == null) return;

        // Update preset label
        if (presetLabel != null)
        {
            int idx = GetPresetIndex(preset);
            string key = null;

            // Index 0 covers the enable-time copy and any unmatched ID, and uses the fixed key. A
            // positive index reads the key from the matched crtPresets entry.
            if (idx == 0)
                key = "CRT_PRESET_INITIAL"; // 'None'
            else if (idx > 0 && crtPresets.Length > 0)
                key = crtPresets[idx - 1].GetLocalizationNameKey();

            presetLabel.text = Localization.Get(key);
        }

        // Update preset
        currentPreset.CopyFrom(preset);
        // The preset is applied before the widgets are refreshed, so the effect changes even when
        // updateUI is false.
        currentPreset.ApplyToEffect(crtImageEffect);

        // Update UI if necessary
        if (updateUI) UpdateFromPreset(currentPreset);
    }

    /* Called when the phosphor effect needs to be toggled on or off */
    private void OnPhosphorToggleChanged()
    {
        currentPreset.phosphorEnabled = phosphorToggle.value;
        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the phosphor texture has changed */
    private void OnPhosphorTextureChanged(UIOptionsSelector selector, int current)
    {
        // Starts at null. LoadTexture leaves it null when current is past the array, so such an
        // index clears the phosphor texture in both the preview and the preset.
        Texture2D texture = null;

        // Only the selected index decides the result. The current phosphor texture passed along
        // does not change what LoadTexture assigns here.
        LoadTexture(ref texture, currentPreset.phosphorTexture, phosphorTextures, current);

        if (phosphorTextureUI != null)
            phosphorTextureUI.mainTexture = texture;

        currentPreset.phosphorTexture = texture;

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the phosphor texture's scale has changed */
    private void OnPhosphorTextureScaleChanged()
    {
        float scale = phosphorTextureScaleRange.Lerp(phosphorTextureScaleSlider.value);
        // Rounds down to one decimal. Example: 2.37 becomes floor(23.7) = 23, and 23 × 0.1 = 2.3.
        // Rounding down, not to nearest, means 2.39 also gives 2.3.
        scale = Mathf.Floor(scale * 10f) * 0.1f;
        currentPreset.phosphorTextureScale = scale;

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the phosphor weight has changed */
    private void OnPhosphorWeightChanged()
    {
        // Unlike the scale handler, weight and gain are stored without rounding.
        currentPreset.phosphorWeight = phosphorWeightRange.Lerp(phosphorWeightSlider.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the phosphor gain has changed */
    private void OnPhosphorGainChanged()
    {
        currentPreset.phosphorGain = phosphorGainRange.Lerp(phosphorGainSlider.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the bloom effect needs to be toggled on or off */
    private void OnBloomToggleChanged()
    {
        currentPreset.phosphorBloomEnabled = phosphorBloomToggle.value;
        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the bloom effect offsets have changed */
    private void OnPhosphorBloomOffsetChanged()
    {
        // Reads both sliders whichever one changed, so every event rewrites x and y together from
        // the current positions.
        currentPreset.phosphorBloomOffset.x = phosphorBloomOffsetRange.Lerp(phosphorBloomOffsetSliderX.value);
        currentPreset.phosphorBloomOffset.y = phosphorBloomOffsetRange.Lerp(phosphorBloomOffsetSliderY.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the bloom effect gain has changed */
    private void OnPhosphorBloomGainChanged()
    {
        currentPreset.phosphorBloomGain = phosphorBloomGainRange.Lerp(phosphorBloomGainSlider.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the bleeding effect needs to be toggled on or off */
    private void OnBleedingToggleChanged()
    {
        currentPreset.bleedingEnabled = bleedingToggle.value;
        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the bleeding effect offset has changed */
    private void OnBleedOffsetChanged()
    {
        currentPreset.bleedOffset = bleedingOffsetRange.Lerp(bleedingOffsetSlider.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the bleeding effect gain has changed */
    private void OnBleedGainChanged()
    {
        currentPreset.bleedGainGlobal = bleedingGainRange.Lerp(bleedingGainSlider.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the bleeding effect gain per channel has changed */
    private void OnBleedGainChanged_Channel()
    {
        // All three channels are re-read on any channel change, in the same way as the bloom
        // offset handler.
        currentPreset.bleedGainRGB.x = bleedingGainChannelRange.Lerp(bleedingGainRSlider.value);
        currentPreset.bleedGainRGB.y = bleedingGainChannelRange.Lerp(bleedingGainGSlider.value);
        currentPreset.bleedGainRGB.z = bleedingGainChannelRange.Lerp(bleedingGainBSlider.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the scanlines effect needs to be toggled on or off */
    private void OnScanlinesToggleChanged()
    {
        currentPreset.scanlinesEnabled = scanlinesToggle.value;
        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the scanlines texture has changed */
    private void OnScanlinesTextureChanged(UIOptionsSelector selector, int current)
    {
        Texture2D texture = null;

        // Same flow as the phosphor texture handler: an index past scanlinesTextures clears the
        // texture.
        LoadTexture(ref texture, currentPreset.scanlinesTexture, scanlinesTextures, current);

        if (scanlinesTextureUI != null)
            scanlinesTextureUI.mainTexture = texture;

        currentPreset.scanlinesTexture = texture;

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the scanlines scale has changed */
    private void OnScanlinesScaleChanged()
    {
        float scale = scanlinesScaleRange.Lerp(scanlinesScaleSlider.value);
        // Same one-decimal rounding down as the phosphor scale. For example 0.97 becomes
        // floor(9.7) × 0.1 = 0.9.
        scale = Mathf.Floor(scale * 10f) * 0.1f;
        currentPreset.scanlinesTextureScale = scale;

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    /* Called when the scanlines weight has changed */
    private void OnScanlinesWeightChanged()
    {
        currentPreset.scanlinesWeight = scanlinesWeightRange.Lerp(scanlinesWeightSlider.value);

        currentPreset.ApplyToEffect(crtImageEffect);
    }

    // Picks the texture at the given index, leaving it unchanged if the index is out of range
    protected void LoadTexture(ref Texture2D texture, Texture2D defaultTexture, Texture2D[] textureArray, int index)
    {
        // This branch is taken when a selector sits at the index GetTextureIndex gives for an
        // unknown texture, which equals the array length.
        if (index >= textureArray.Length)
        {
            return;
        }

        texture = textureArray[index];
    }

    // Updates the UI based on the passed preset
    public void UpdateFromPreset(CRTImageEffectPreset preset)
    {
        // The method itself never assigns the preview textures, and it moves the texture selectors
        // with SelectIndexWithoutNotifying.
        if (preset == null) return;

        if (effectToggle != null)
            effectToggle.value = preset.crtEnabled;

        if (presetSelector != null)
        {
            // When presetSelector is assigned, this also sends the given preset through
            // ChangePreset. Calling UpdateFromPreset from outside therefore relabels the preset,
            // copies it into currentPreset and applies it. Without that selector, only the widgets
            // are set.
            int idx = GetPresetIndex(preset);
            presetSelector.SelectIndexWithoutNotifying(idx);
            // updateUI must stay false here. ChangePreset with true calls UpdateFromPreset, which
            // would call ChangePreset again without end.
            ChangePreset(preset, false);
        }

        if (phosphorToggle != null)
            phosphorToggle.value = preset.phosphorEnabled;

        if (phosphorTextureSelector != null)
        {
            // An unknown texture gives the array length, so the selector is moved to an index one
            // past its last option.
            int textureIndex = GetTextureIndex(preset.phosphorTexture, phosphorTextures);
            phosphorTextureSelector.SelectIndexWithoutNotifying(textureIndex);
        }

        if (phosphorTextureScaleSlider != null)
            phosphorTextureScaleSlider.value = phosphorTextureScaleRange.InverseLerp(preset.phosphorTextureScale);

        if (phosphorGainSlider != null)
            phosphorGainSlider.value = phosphorGainRange.InverseLerp(preset.phosphorGain);

        if (phosphorWeightSlider != null)
            phosphorWeightSlider.value = phosphorWeightRange.InverseLerp(preset.phosphorWeight);

        if (phosphorBloomToggle != null)
            phosphorBloomToggle.value = preset.phosphorBloomEnabled;

        if (phosphorBloomOffsetSliderX != null)
            phosphorBloomOffsetSliderX.value = phosphorBloomOffsetRange.InverseLerp(preset.phosphorBloomOffset.x);

        if (phosphorBloomOffsetSliderY != null)
            phosphorBloomOffsetSliderY.value = phosphorBloomOffsetRange.InverseLerp(preset.phosphorBloomOffset.y);

        if (phosphorBloomGainSlider != null)
            phosphorBloomGainSlider.value = phosphorBloomGainRange.InverseLerp(preset.phosphorBloomGain);

        if (bleedingToggle != null)
            bleedingToggle.value = preset.bleedingEnabled;

        if (bleedingOffsetSlider != null)
            bleedingOffsetSlider.value = bleedingOffsetRange.InverseLerp(preset.bleedOffset);

        if (bleedingGainSlider != null)
            bleedingGainSlider.value = bleedingGainRange.InverseLerp(preset.bleedGainGlobal);

        if (bleedingGainRSlider != null)
            bleedingGainRSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.x);

        if (bleedingGainGSlider != null)
            bleedingGainGSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.y);

        if (bleedingGainBSlider != null)
            bleedingGainBSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.z);

        if (scanlinesToggle != null)
            scanlinesToggle.value = preset.scanlinesEnabled;

        if (scanlinesTextureSelector != null)
        {
            int textureIndex = GetTextureIndex(preset.scanlinesTexture, scanlinesTextures);
            scanlinesTextureSelector.SelectIndexWithoutNotifying(textureIndex);
        }

        if (scanlinesScaleSlider != null)
            scanlinesScaleSlider.value = scanlinesScaleRange.InverseLerp(preset.scanlinesTextureScale);

        if (scanlinesWeightSlider != null)
            scanlinesWeightSlider.value = scanlinesWeightRange.InverseLerp(preset.scanlinesWeight);
    }

    /* Static Save/Load methods */

    public static void StaticSaveSettings()
    {
        // Saves what the live effect currently holds, read into a new preset instance by
        // SaveFromEffect, so it works while this screen is closed. When no effect is found,
        // nothing is written.
        CRTImageEffect crtEffect = GetImageEffect();
        if (crtEffect == null) return;

        CRTImageEffectPreset customPreset = ScriptableObject.CreateInstance<CRTImageEffectPreset>();
        customPreset.SaveFromEffect(crtEffect);
        StaticSaveSettingsFromPreset(customPreset);
    }

    /// <summary>
    /// Stores each field under its own key. Every key string here must match the one read in
    /// StaticLoadSettingsToPreset exactly, or that field silently falls back to its default on
    /// load. Textures are stored as paths taken from the preset, not as assets.
    /// </summary>
    public static void StaticSaveSettingsFromPreset(CRTImageEffectPreset customPreset)
    {
        if (customPreset == null) return;

        CustomPlayerPrefs.SetBool("CRT_ENABLED", customPreset.crtEnabled);
        CustomPlayerPrefs.SetInt("CRT_PRESET_ID", customPreset.presetID);
        CustomPlayerPrefs.SetBool("CRT_PHOSPHOR_ENABLED", customPreset.phosphorEnabled);
        CustomPlayerPrefs.SetFloat("CRT_PHOSPHOR_GAIN", customPreset.phosphorGain);
        CustomPlayerPrefs.SetFloat("CRT_PHOSPHOR_WEIGHT", customPreset.phosphorWeight);
        CustomPlayerPrefs.SetFloat("CRT_PHOSPHOR_TEXTURE_SCALE", customPreset.phosphorTextureScale);
        // This key's exact spelling is repeated in the load method. Changing it on one side alone
        // loses saved phosphor textures.
        CustomPlayerPrefs.SetString("CRT_PHOSHOR_TEXTURE", customPreset.GetPhosphorTexturePath());
        CustomPlayerPrefs.SetBool("CRT_PHOSPHOR_BLOOM_ENABLED", customPreset.phosphorBloomEnabled);
        CustomPlayerPrefs.SetFloat("CRT_PHOSPHOR_BLOOM_GAIN", customPreset.phosphorBloomGain);
        CustomPlayerPrefs.SetFloat("CRT_PHOSPHOR_BLOOM_OFFSET_X", customPreset.phosphorBloomOffset.x);
        CustomPlayerPrefs.SetFloat("CRT_PHOSPHOR_BLOOM_OFFSET_Y", customPreset.phosphorBloomOffset.y);
        CustomPlayerPrefs.SetBool("CRT_BLEEDING_ENABLED", customPreset.bleedingEnabled);
        CustomPlayerPrefs.SetFloat("CRT_BLEEDING_GAIN_R", customPreset.bleedGainRGB.x);
        CustomPlayerPrefs.SetFloat("CRT_BLEEDING_GAIN_G", customPreset.bleedGainRGB.y);
        CustomPlayerPrefs.SetFloat("CRT_BLEEDING_GAIN_B", customPreset.bleedGainRGB.z);
        CustomPlayerPrefs.SetFloat("CRT_BLEEDING_GAIN", customPreset.bleedGainGlobal);
        CustomPlayerPrefs.SetFloat("CRT_BLEEDING_OFFSET", customPreset.bleedOffset);
        CustomPlayerPrefs.SetBool("CRT_SCANLINES_ENABLED", customPreset.scanlinesEnabled);
        CustomPlayerPrefs.SetFloat("CRT_SCANLINES_SCALE", customPreset.scanlinesTextureScale);
        CustomPlayerPrefs.SetFloat("CRT_SCANLINES_WEIGHT", customPreset.scanlinesWeight);
        CustomPlayerPrefs.SetString("CRT_SCANLINES_TEXTURE", customPreset.GetScanlinesTexturePath());

        // Make sure to save the preferences
        CustomPlayerPrefs.Save();
    }

    /// <summary>
    /// Passes on whatever GetImageEffect returns, including null when no camera carries the effect.
    /// </summary>
    public static void StaticLoadSettings()
    {
        StaticLoadSettingsToEffect(GetImageEffect());
    }

    public static void StaticLoadSettingsToEffect(CRTImageEffect crtEffect)
    {
        // Starting from null makes StaticLoadSettingsToPreset build a new preset from defaults.
        // Nothing keeps that preset afterwards; only what ApplyToEffect did to crtEffect remains.
        CRTImageEffectPreset preset = null;
        StaticLoadSettingsToPreset(crtEffect, ref preset);
    }

    /// <summary>
    /// With a null preset, a new one is created with presetID -1 and filled by LoadDefaults. With
    /// an existing preset, its own fields are the fallbacks. Each read passes the field's current
    /// value as the default, so keys that were never saved leave that field as it was.
    /// </summary>
    public static void StaticLoadSettingsToPreset(CRTImageEffect crtImageEffect, ref CRTImageEffectPreset customPreset)
    {
        if (customPreset == null)
        {
            customPreset = ScriptableObject.CreateInstance<CRTImageEffectPreset>();
            customPreset.presetID = -1; // Make sure id is set to -1
            customPreset.LoadDefaults();
        }

        // A saved presetID lets OnEnable select the matching option again, and an ID of -1 selects
        // option 0.
        customPreset.crtEnabled = CustomPlayerPrefs.GetBool("CRT_ENABLED", customPreset.crtEnabled);
        customPreset.presetID = CustomPlayerPrefs.GetInt("CRT_PRESET_ID", customPreset.presetID);
        customPreset.phosphorEnabled = CustomPlayerPrefs.GetBool("CRT_PHOSPHOR_ENABLED", customPreset.phosphorEnabled);
        customPreset.phosphorGain = CustomPlayerPrefs.GetFloat("CRT_PHOSPHOR_GAIN", customPreset.phosphorGain);
        customPreset.phosphorWeight = CustomPlayerPrefs.GetFloat("CRT_PHOSPHOR_WEIGHT", customPreset.phosphorWeight);
        customPreset.phosphorTextureScale = CustomPlayerPrefs.GetFloat("CRT_PHOSPHOR_TEXTURE_SCALE", customPreset.phosphorTextureScale);
        customPreset.phosphorBloomEnabled = CustomPlayerPrefs.GetBool("CRT_PHOSPHOR_BLOOM_ENABLED", customPreset.phosphorBloomEnabled);
        customPreset.phosphorBloomGain = CustomPlayerPrefs.GetFloat("CRT_PHOSPHOR_BLOOM_GAIN", customPreset.phosphorBloomGain);
        customPreset.phosphorBloomOffset.x = CustomPlayerPrefs.GetFloat("CRT_PHOSPHOR_BLOOM_OFFSET_X", customPreset.phosphorBloomOffset.x);
        customPreset.phosphorBloomOffset.y = CustomPlayerPrefs.GetFloat("CRT_PHOSPHOR_BLOOM_OFFSET_Y", customPreset.phosphorBloomOffset.y);
        customPreset.bleedingEnabled = CustomPlayerPrefs.GetBool("CRT_BLEEDING_ENABLED", customPreset.bleedingEnabled);
        customPreset.bleedGainRGB.x = CustomPlayerPrefs.GetFloat("CRT_BLEEDING_GAIN_R", customPreset.bleedGainRGB.x);
        customPreset.bleedGainRGB.y = CustomPlayerPrefs.GetFloat("CRT_BLEEDING_GAIN_G", customPreset.bleedGainRGB.y);
        customPreset.bleedGainRGB.z = CustomPlayerPrefs.GetFloat("CRT_BLEEDING_GAIN_B", customPreset.bleedGainRGB.z);
        customPreset.bleedGainGlobal = CustomPlayerPrefs.GetFloat("CRT_BLEEDING_GAIN", customPreset.bleedGainGlobal);
        customPreset.bleedOffset = CustomPlayerPrefs.GetFloat("CRT_BLEEDING_OFFSET", customPreset.bleedOffset);
        customPreset.scanlinesEnabled = CustomPlayerPrefs.GetBool("CRT_SCANLINES_ENABLED", customPreset.scanlinesEnabled);
        customPreset.scanlinesTextureScale = CustomPlayerPrefs.GetFloat("CRT_SCANLINES_SCALE", customPreset.scanlinesTextureScale);
        customPreset.scanlinesWeight = CustomPlayerPrefs.GetFloat("CRT_SCANLINES_WEIGHT", customPreset.scanlinesWeight);

        // Load custom textures
        customPreset.LoadPhosphorTexture(CustomPlayerPrefs.GetString("CRT_PHOSHOR_TEXTURE", null));
        // Both texture paths are read with a null default, so when no path was saved the preset's
        // Load methods decide what happens.
        customPreset.LoadScanlinesTexture(CustomPlayerPrefs.GetString("CRT_SCANLINES_TEXTURE", null));

        // Apply preset to shader
        customPreset.ApplyToEffect(crtImageEffect);
    }

    /// <summary>
    /// Gives outside code the same range the handlers use for a slider, for example -2 to 8 for
    /// bleedingGainSlider. Any slider not listed gets 0 to 1. The comparisons use Unity's equality,
    /// so a null argument matches the first unassigned slider field in this order and gets that
    /// field's range.
    /// </summary>
    public NumericPair SliderValueRange(UISlider slider)
    {
        if (slider == phosphorWeightSlider)
            return phosphorWeightRange;
        else if (slider == phosphorGainSlider)
            return phosphorGainRange;
        else if (slider == phosphorTextureScaleSlider)
            return phosphorTextureScaleRange;
        else if (slider == phosphorBloomGainSlider)
            return phosphorBloomGainRange;
        else if (slider == phosphorBloomOffsetSliderX)
            return phosphorBloomOffsetRange;
        else if (slider == phosphorBloomOffsetSliderY)
            return phosphorBloomOffsetRange;
        else if (slider == bleedingGainRSlider)
            return bleedingGainChannelRange;
        else if (slider == bleedingGainGSlider)
            return bleedingGainChannelRange;
        else if (slider == bleedingGainBSlider)
            return bleedingGainChannelRange;
        else if (slider == bleedingGainSlider)
            return bleedingGainRange;
        else if (slider == bleedingOffsetSlider)
            return bleedingOffsetRange;
        else if (slider == scanlinesScaleSlider)
            return scanlinesScaleRange;
        else if (slider == scanlinesWeightSlider)
            return scanlinesWeightRange;
        else return new NumericPair(0f, 1f);
    }

    // Restore the passed slider value from the starting preset
    public void RestoreValueForWidget(object widget)
    {
        // Resets one slider to the position it had on enable. This method does not itself touch
        // currentPreset or the effect.
        SetWidgetValueFromPreset(widget, startingPreset);
    }

    // Sets the passed widget to match that of the preset's values
    protected void SetWidgetValueFromPreset(object widget, CRTImageEffectPreset preset)
    {
        // Only the thirteen sliders are recognised. Toggles, selectors or any other object fall
        // through unchanged. Matching is by reference against each field in order, and the first
        // match wins.
        if (widget == null || preset == null) return;

        if (widget == phosphorWeightSlider)
            phosphorWeightSlider.value = phosphorWeightRange.InverseLerp(preset.phosphorWeight);
        else if (widget == phosphorGainSlider)
            phosphorGainSlider.value = phosphorGainRange.InverseLerp(preset.phosphorGain);
        else if (widget == phosphorTextureScaleSlider)
            phosphorTextureScaleSlider.value = phosphorTextureScaleRange.InverseLerp(preset.phosphorTextureScale);
        else if (widget == phosphorBloomGainSlider)
            phosphorBloomGainSlider.value = phosphorBloomGainRange.InverseLerp(preset.phosphorBloomGain);
        else if (widget == phosphorBloomOffsetSliderX)
            phosphorBloomOffsetSliderX.value = phosphorBloomOffsetRange.InverseLerp(preset.phosphorBloomOffset.x);
        else if (widget == phosphorBloomOffsetSliderY)
            phosphorBloomOffsetSliderY.value = phosphorBloomOffsetRange.InverseLerp(preset.phosphorBloomOffset.y);
        else if (widget == bleedingGainRSlider)
            bleedingGainRSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.x);
        else if (widget == bleedingGainGSlider)
            bleedingGainGSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.y);
        else if (widget == bleedingGainBSlider)
            bleedingGainBSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.z);
        else if (widget == bleedingGainSlider)
            bleedingGainSlider.value = bleedingGainRange.InverseLerp(preset.bleedGainGlobal);
        else if (widget == bleedingOffsetSlider)
            bleedingOffsetSlider.value = bleedingOffsetRange.InverseLerp(preset.bleedOffset);
        else if (widget == scanlinesScaleSlider)
            scanlinesScaleSlider.value = scanlinesScaleRange.InverseLerp(preset.scanlinesTextureScale);
        else if (widget == scanlinesWeightSlider)
            scanlinesWeightSlider.value = scanlinesWeightRange.InverseLerp(preset.scanlinesWeight);
    }

    // Restores the UI to match the values of the passed preset
    protected void RestoreUIToPreset(CRTImageEffectPreset preset)
    {
        // Sets the same thirteen sliders as SetWidgetValueFromPreset all at once, skipping
        // unassigned ones. Unlike UpdateFromPreset, it leaves toggles, selectors, the label,
        // currentPreset and the effect untouched.
        if (preset == null) return;

        if (null != phosphorWeightSlider)
            phosphorWeightSlider.value = phosphorWeightRange.InverseLerp(preset.phosphorWeight);

        if (null != phosphorGainSlider)
            phosphorGainSlider.value = phosphorGainRange.InverseLerp(preset.phosphorGain);

        if (null != phosphorTextureScaleSlider)
            phosphorTextureScaleSlider.value = phosphorTextureScaleRange.InverseLerp(preset.phosphorTextureScale);

        if (null != phosphorBloomGainSlider)
            phosphorBloomGainSlider.value = phosphorBloomGainRange.InverseLerp(preset.phosphorBloomGain);

        if (null != phosphorBloomOffsetSliderX)
            phosphorBloomOffsetSliderX.value = phosphorBloomOffsetRange.InverseLerp(preset.phosphorBloomOffset.x);

        if (null != phosphorBloomOffsetSliderY)
            phosphorBloomOffsetSliderY.value = phosphorBloomOffsetRange.InverseLerp(preset.phosphorBloomOffset.y);

        if (null != bleedingGainRSlider)
            bleedingGainRSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.x);

        if (null != bleedingGainGSlider)
            bleedingGainGSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.y);

        if (null != bleedingGainBSlider)
            bleedingGainBSlider.value = bleedingGainChannelRange.InverseLerp(preset.bleedGainRGB.z);

        if (null != bleedingGainSlider)
            bleedingGainSlider.value = bleedingGainRange.InverseLerp(preset.bleedGainGlobal);

        if (null != bleedingOffsetSlider)
            bleedingOffsetSlider.value = bleedingOffsetRange.InverseLerp(preset.bleedOffset);

        if (null != scanlinesScaleSlider)
            scanlinesScaleSlider.value = scanlinesScaleRange.InverseLerp(preset.scanlinesTextureScale);

        if (null != scanlinesWeightSlider)
            scanlinesWeightSlider.value = scanlinesWeightRange.InverseLerp(preset.scanlinesWeight);
    }
}
