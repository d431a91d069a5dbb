/*
 * Shows one on-screen input hint for an action: an Image plus optional legacy and TextMeshPro
 * labels. It gets the player's glyph collection from InputGlyphManager and passes itself to that
 * collection's Configure. Changing the category, axis flag, direction, action key or glyph reruns
 * UpdateUI. Every instance shares a static show-help flag, which the first Awake after each scene
 * load reads from player prefs, and a static instance list. An optional PlayerDetector makes the
 * hint follow the last detected player and toggles objectToShow.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class InputGlyphUI : MonoBehaviour
{
    [Tooltip("Category of the action (0 = In game, 1 = UI menus)")]
    [SerializeField]
    protected int mCategory = 0;

    [HideInInspector]
    [SerializeField]
    protected bool mIsAxis = false;

    [HideInInspector]
    [SerializeField]
    protected Directions mDirection;

    [HideInInspector]
    [SerializeField]
    protected ActionKey mActionKey;

    public Image sprite = null;
    public Text label = null;
    public TextMeshProUGUI labelTMP = null;

    protected InputGlyphCollection mGlyph = null;

    [Tooltip("Specify a player detector to show glyphs for the last detected player")]
    [SerializeField]
    protected PlayerDetector detector = null;

    [SerializeField]
    protected bool showAlways = false;

    public const string BUTTONTIPS_PREF = "BUTTONTIPS_PREF";
    public static int BUTTONTIPS_PREF_KEY = -1;

    [Tooltip("The object that will will be disabled/reenabled when showing")]
    [SerializeField]
    protected GameObject objectToShow = null;

    public int playerID = 1;

    public int category 
    { 
        get { return mCategory; }
        // Each setter returns early when the value is unchanged, so assigning the same value does
        // not refresh; FullUpdate or SetPlayerID with the current ID forces a redraw.
        set { if (mCategory == value) { return; } mCategory = value; UpdateUI(mCategory); }
    }

    public bool isAxis 
    { 
        get { return mIsAxis; }
        set { if (mIsAxis == value) { return; } mIsAxis = value; UpdateUI(category); }
    }

    public Directions direction 
    { 
        get { return mDirection; }
        set { if (mDirection == value) { return; } mDirection = value; UpdateUI(category); }
    }

    public ActionKey actionKey
    {
        get { return mActionKey; }
        set { if (mActionKey == value) { return; } mActionKey = value; UpdateUI(category); }
    }

    public InputGlyphCollection glyph
    {
        get { return mGlyph; }
        set { if (mGlyph == value) { return; } mGlyph = value; UpdateUI(category); }
    }

    /// <summary>
    /// Instances join this list in Awake and leave it in OnDestroy.
    /// </summary>
    protected static List<InputGlyphUI> glyphs = new List<InputGlyphUI>(20);

    protected static bool mShowHelp = true;
    public static bool showHelp
    {
        get { return mShowHelp; }
        set { mShowHelp = value; }
    }

    /// <summary>
    /// A hint without a detector ignores the global toggle and is always allowed to show.
    /// </summary>
    protected bool shouldShowHelp{
        get { return showHelp || detector == null; }
    }

    protected static bool initialized = false;
    private void Awake()
    {
        // The prefs read defaults to true when the key is absent; OnSceneLoaded clears initialized
        // so the next Awake reads it again.
        if (!initialized)
        {
            initialized = true;
            showHelp = BasePlayerPrefs<CustomPlayerPrefs>.GetBool(BUTTONTIPS_PREF, true);
        }

        if (!glyphs.Contains(this))
        {
            glyphs.Add(this);
        }

        if (objectToShow != null)
        {
            // Starts hidden unless showAlways is set; OnPlayerDetected shows it once a player is
            // detected.
            objectToShow.SetActive(showAlways);
        }

        // Each instance subscribes here and unsubscribes in OnDestroy.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

     private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        initialized = false;
    }

    private void OnEnable()
    {
        // Disabling here also runs OnDisable, so a hidden detector-driven hint holds no detector
        // subscription.
        if (!shouldShowHelp)
        {
            enabled = false;
            return;
        }

        if (detector != null)
        {
            detector.listeners += OnPlayerDetected;
            // Called at once so the hint matches the detector's current state instead of waiting
            // for its next event.
            OnPlayerDetected(detector);
        }

        UpdateGlyph(category);
    }

    private void OnDisable()
    {
        if (detector != null)
        {
            detector.listeners -= OnPlayerDetected;
        }
    }

    private void OnDestroy()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;

        if (glyphs.Contains(this))
        {
            glyphs.Remove(this);
        }
    }

    protected void UpdateGlyph(int category_, bool forceUpdateUI = true)
    {
        var m = InputGlyphManager.instance;
        if (m == null) return;

        // If the collection changed, the glyph setter already runs UpdateUI with the stored
        // category before the call below.
        glyph = m.GetGlyphCollection(playerID);

        // When category_ differs from the stored category, the UI is drawn for category_ without
        // storing it.
        if (forceUpdateUI || category_ != category)
        {
            UpdateUI(category_);
        }
    }

    public void UpdatePlayerDetector(PlayerDetector value)
    {
        if (detector != null)
        {
            detector.listeners -= OnPlayerDetected;
        }

        detector = value;

        // Subscribes only while enabled, because OnEnable subscribes otherwise; unlike OnEnable,
        // it does not poll the new detector immediately.
        if(detector != null && enabled)
            detector.listeners += OnPlayerDetected;
    }

    public void SetPlayerID(int playerID_)
    {
        // A new ID is only stored: the visuals change on the next UpdateUI or FullUpdate.
        if (playerID == playerID_)
        {
            UpdateUI(category);
            return;
        }

        playerID = playerID_;
    }

    public void FullUpdate(int category)
    {
        UpdateGlyph(category);
    }
    
    public virtual void UpdateUI(int category)
    {
        var manager = InputGlyphManager.instance;
        // A stale collection is swapped through the glyph setter, which reruns UpdateUI with the
        // stored category, not the argument. The return prevents configuring twice.
        if(manager != null && shouldShowHelp && manager.NeedsUpdate(playerID, glyph))
        {
            var newGlyph = manager.GetGlyphCollection(playerID);
            if (newGlyph != mGlyph)
            {
                glyph = newGlyph;
                return;
            }
        }

        // With no collection, or with help off, every visual is hidden rather than left showing an
        // old glyph.
        if (mGlyph == null || !shouldShowHelp)
        {
            if (sprite != null) sprite.enabled = false;
            if (label != null) label.enabled = false;
            if (labelTMP != null) labelTMP.enabled = false;
            return;
        }

        mGlyph.Configure(this, category);
    }

    public virtual void SetSprite(Sprite sprite_)
    {
        if(sprite == null)
        {
            return;
        }

        // A null sprite hides the Image but leaves its previous sprite assigned.
        if(sprite_ == null)
        {
            sprite.enabled = false;
        }
        else
        {
            sprite.enabled = true;
            sprite.sprite = sprite_;
        }
    }

    public virtual void SetText(string text)
    {
        // Null or empty text hides both labels and keeps their old text.
        bool empty = string.IsNullOrEmpty(text);

        if (label != null)
        {
            if (empty)
            {
                label.enabled = false;
            }
            else
            {
                label.enabled = true;
                label.text = text;
            }
        }

        if (labelTMP != null)
        {
            if (empty)
            {
                labelTMP.enabled = false;
            }
            else
            {
                labelTMP.enabled = true;
                labelTMP.text = text;
            }
        }
    }

    public void SetAction(ActionKey key)
    {
        actionKey = key;
    }

    protected void OnPlayerDetected(PlayerDetector detector)
    {
        // With no players detected, objectToShow goes back to its showAlways state.
        if (!detector.arePlayersDetected)
        {
            if (objectToShow != null)
            {
                objectToShow.SetActive(showAlways);
            }
            return;
        }

        var lastdetector = detector.lastPlayerDetected;
        if (lastdetector != null)
        {
            if (objectToShow != null)
            {
                objectToShow.SetActive(true);
            }
            // Only the ID is changed; UpdateUI fetches the matching collection only if the
            // manager's NeedsUpdate reports one.
            playerID = lastdetector.playerID;
            UpdateUI(category);
        }
    }

    protected void SetShowHelp(bool show)
    {
        // The static showHelp is left unchanged. Enabling reruns OnEnable, which checks the static
        // flag, so show = true does not keep a detector-driven hint enabled while showHelp is
        // false.
        enabled = show || detector == null;
        UpdateUI(category);
    }
}
