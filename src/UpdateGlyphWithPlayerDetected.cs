/*
 * Keeps an InputGlyphUI showing the glyph for the player a PlayerDetector last detected. Start
 * subscribes to the detector, pushes the serialized axis, direction and action settings through
 * SetupGlyph, and applies any detection that happened earlier; OnDestroy unsubscribes. When a
 * nested prefab is instantiated, glyphUI is taken from the new object and configured again.
 */
using UnityEngine;
using GARNOVO;

public class UpdateGlyphWithPlayerDetected : MonoBehaviour , NestedPrefabProxyInterface
{
    public PlayerDetector detector;

    public InputGlyphUI glyphUI;

    [SerializeField]
    protected bool isAxis;

    [Tooltip("This is passed to the glyphUI in case it is set from a NestedPrefab")]
    [SerializeField]
    protected Directions direction;

    [Header("Nested prefab interface only")]
    [Tooltip("This is passed to the glyphUI in case it is set from a NestedPrefab")]
    [SerializeField]
    protected ActionKey actionKey = ActionKey.Use;

    private void Start()
    {
        // Read while subscribing, so players detected before Start still update the glyph below.
        bool arePlayersDetected = false;
        if (detector != null)
        {
            detector.listeners += OnPlayerDetected;
            arePlayersDetected = detector.arePlayersDetected;
        }

        SetupGlyph();

        if (arePlayersDetected)
        {
            OnPlayerDetected(detector);
        }
    }

    /// <summary>
    /// Unity calls Reset in the editor. It fills in only references that are still unset.
    /// </summary>
    private void Reset()
    {
        if (glyphUI == null)
        {
            glyphUI = GetComponentInChildren<InputGlyphUI>(true);
        }
        if (detector == null)
        {
            detector = GetComponentInChildren<PlayerDetector>();
        }
    }

    private void OnDestroy()
    {
        if (detector != null)
        {
            detector.listeners -= OnPlayerDetected;
        }
    }

    public void OnPlayerDetected(PlayerDetector detector_)
    {
        if (glyphUI == null)
        {
            return;
        }

        PlayerActionManager playerActionManager = detector_.lastPlayerDetected;
        if (playerActionManager != null)
        {
            // The player is set first, so the refresh uses that player's bindings and input
            // category.
            glyphUI.playerID = playerActionManager.playerID;

            glyphUI.UpdateUI(InputMappings.GetInputCategoryForPlayerID(playerActionManager.playerID));
        }
    }

    public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
    {
        glyphUI = gameObject.GetComponent<InputGlyphUI>();

        SetupGlyph();
    }

    protected void SetupGlyph()
    {
        if (glyphUI != null)
        {
            glyphUI.isAxis = isAxis;
            glyphUI.direction = direction;
            glyphUI.actionKey = actionKey;
            glyphUI.UpdatePlayerDetector(detector);
        }
    }
}
