using UnityEngine;

/// <summary>
/// A set of values for <see cref="CRTImageEffect"/>, field for field: the presets offered by the
/// CRT settings screen, and the custom values it edits, saves and loads.
/// </summary>
public class CRTImageEffectPreset : ScriptableObject
{
    /// <summary>
    /// Folder under Resources that the effect's textures are loaded from.
    /// </summary>
    public const string TEXTURES_PATH = "CRTEffect/";

    /// <summary>
    /// Identifies the preset in the saved settings; -1 for custom values.
    /// </summary>
    public int presetID = -1;

    public bool crtEnabled = true;

    public bool phosphorEnabled = true;
    public float phosphorTextureScale = 1f;
    public float phosphorGain = 0.6f;
    public float phosphorWeight = 0.75f;
    public Texture2D phosphorTexture;

    public bool phosphorBloomEnabled = true;
    public Vector2 phosphorBloomOffset = new Vector2(2f, 1f);
    public float phosphorBloomGain = 2.5f;

    public bool bleedingEnabled = true;
    public float bleedOffset = 4f;
    public Vector3 bleedGainRGB = new Vector3(0.35f, 0.4f, 0.1f);
    public float bleedGainGlobal = 4f;

    public bool scanlinesEnabled = true;
    public float scanlinesTextureScale = 1f;
    public float scanlinesWeight = 1f;
    public Texture2D scanlinesTexture;

    /// <summary>
    /// A new preset with the values (and ID) of the given one.
    /// </summary>
    public static CRTImageEffectPreset CloneFromPreset(CRTImageEffectPreset preset)
    {
        CRTImageEffectPreset clone = CreateInstance<CRTImageEffectPreset>();
        clone.CopyFrom(preset);
        return clone;
    }

    /// <summary>
    /// Takes every value of the given preset, its ID included.
    /// </summary>
    public void CopyFrom(CRTImageEffectPreset preset)
    {
        if (preset == null) return;

        presetID = preset.presetID;
        crtEnabled = preset.crtEnabled;
        phosphorEnabled = preset.phosphorEnabled;
        phosphorTextureScale = preset.phosphorTextureScale;
        phosphorGain = preset.phosphorGain;
        phosphorWeight = preset.phosphorWeight;
        phosphorTexture = preset.phosphorTexture;
        phosphorBloomEnabled = preset.phosphorBloomEnabled;
        phosphorBloomOffset = preset.phosphorBloomOffset;
        phosphorBloomGain = preset.phosphorBloomGain;
        bleedingEnabled = preset.bleedingEnabled;
        bleedOffset = preset.bleedOffset;
        bleedGainRGB = preset.bleedGainRGB;
        bleedGainGlobal = preset.bleedGainGlobal;
        scanlinesEnabled = preset.scanlinesEnabled;
        scanlinesTextureScale = preset.scanlinesTextureScale;
        scanlinesWeight = preset.scanlinesWeight;
        scanlinesTexture = preset.scanlinesTexture;
    }

    /// <summary>
    /// Sets the effect's values to this preset's and updates it.
    /// </summary>
    public void ApplyToEffect(CRTImageEffect effect)
    {
        if (effect == null) return;

        effect.crtEnabled = crtEnabled;
        effect.phosphorEnabled = phosphorEnabled;
        effect.phosphorTextureScale = phosphorTextureScale;
        effect.phosphorGain = phosphorGain;
        effect.phosphorWeight = phosphorWeight;
        effect.phosphorTexture = phosphorTexture;
        effect.phosphorBloomEnabled = phosphorBloomEnabled;
        effect.phosphorBloomOffset = phosphorBloomOffset;
        effect.phosphorBloomGain = phosphorBloomGain;
        effect.bleedingEnabled = bleedingEnabled;
        effect.bleedOffset = bleedOffset;
        effect.bleedGainRGB = bleedGainRGB;
        effect.bleedGainGlobal = bleedGainGlobal;
        effect.scanlinesEnabled = scanlinesEnabled;
        effect.scanlinesTextureScale = scanlinesTextureScale;
        effect.scanlinesWeight = scanlinesWeight;
        effect.scanlinesTexture = scanlinesTexture;
        effect.UpdateValues();
    }

    /// <summary>
    /// Takes the effect's current values.
    /// </summary>
    public void SaveFromEffect(CRTImageEffect effect)
    {
        if (effect == null) return;

        crtEnabled = effect.crtEnabled;
        phosphorEnabled = effect.phosphorEnabled;
        phosphorTextureScale = effect.phosphorTextureScale;
        phosphorGain = effect.phosphorGain;
        phosphorWeight = effect.phosphorWeight;
        phosphorTexture = effect.phosphorTexture;
        phosphorBloomEnabled = effect.phosphorBloomEnabled;
        phosphorBloomOffset = effect.phosphorBloomOffset;
        phosphorBloomGain = effect.phosphorBloomGain;
        bleedingEnabled = effect.bleedingEnabled;
        bleedOffset = effect.bleedOffset;
        bleedGainRGB = effect.bleedGainRGB;
        bleedGainGlobal = effect.bleedGainGlobal;
        scanlinesEnabled = effect.scanlinesEnabled;
        scanlinesTextureScale = effect.scanlinesTextureScale;
        scanlinesWeight = effect.scanlinesWeight;
        scanlinesTexture = effect.scanlinesTexture;
    }

    /// <summary>
    /// Resets every value but the ID to the defaults, which are the effect's own.
    /// </summary>
    public void LoadDefaults()
    {
        int id = presetID;
        CRTImageEffectPreset defaults = CreateInstance<CRTImageEffectPreset>();
        CopyFrom(defaults);
        Destroy(defaults);
        presetID = id;
    }

    /// <summary>
    /// Localization key of the preset's name, e.g. "CRT_PRESET_2".
    /// </summary>
    public string GetLocalizationNameKey()
    {
        return "CRT_PRESET_" + presetID;
    }

    /// <summary>
    /// Resources path of the phosphor texture, or "" without one.
    /// </summary>
    public string GetPhosphorTexturePath()
    {
        return phosphorTexture != null ? TEXTURES_PATH + phosphorTexture.name : string.Empty;
    }

    /// <summary>
    /// Resources path of the scanlines texture, or "" without one.
    /// </summary>
    public string GetScanlinesTexturePath()
    {
        return scanlinesTexture != null ? TEXTURES_PATH + scanlinesTexture.name : string.Empty;
    }

    /// <summary>
    /// Loads the phosphor texture from its Resources path; an empty or unknown path keeps the
    /// current one.
    /// </summary>
    public void LoadPhosphorTexture(string path)
    {
        phosphorTexture = LoadTexture(path, phosphorTexture);
    }

    /// <summary>
    /// Loads the scanlines texture from its Resources path; an empty or unknown path keeps the
    /// current one.
    /// </summary>
    public void LoadScanlinesTexture(string path)
    {
        scanlinesTexture = LoadTexture(path, scanlinesTexture);
    }

    protected static Texture2D LoadTexture(string path, Texture2D current)
    {
        if (string.IsNullOrEmpty(path)) return current;

        Texture2D texture = Resources.Load<Texture2D>(path);
        return texture != null ? texture : current;
    }
}
