/*
 * Fits a mist sprite over the level and gives the mist material the area texture once the city
 * decorator finishes. It also fades the Beautify vignetting colour whenever the city area changes.
 * OnAreaChanged picks a target colour and enables the component. Update then blends from the
 * colour shown at that moment to the target over secondsToLerpColor and disables itself when done.
 */
using UnityEngine;

public class CityMistCreator : MonoBehaviour
{
    [SerializeField]
    protected CityDecorator decorator;

    [SerializeField]
    protected SpriteRenderer mistRenderer;

    [SerializeField]
    protected Material mistMaterial;

    [Header("Vignetting")]
    [SerializeField]
    protected BeautifyEffect.Beautify beautifyEffect;
    [SerializeField]
    protected Color outerAreaColor;
    [SerializeField]
    protected Color innerAreaColor;
    /// <summary>
    /// End points of the running blend; currentTime counts up from 0 at each area change.
    /// </summary>
    protected Color targetColor;
    protected Color currentColor;
    protected float currentTime = 0;
    [SerializeField]
    protected float secondsToLerpColor = 1;

    void Awake ()
    {
        if (decorator != null)
            decorator.decorationEndListeners += OnLevelDecorated;

        GameSessionManager.areaListeners += OnAreaChanged;
    }

    void OnDestroy ()
    {
        GameSessionManager.areaListeners -= OnAreaChanged;
        if (decorator != null)
            decorator.decorationEndListeners -= OnLevelDecorated;
    }

    void OnEnable ()
    {
        if (!GameSessionManager.instanceAvailable)
            return;

        OnAreaChanged(GameSessionManager.instance.currentCityArea);
        // Setting the timer to the full duration makes the next Update jump straight to the target
        // colour instead of fading.
        currentTime = secondsToLerpColor;
    }

    protected void OnLevelDecorated (CityDecorator decorator)
    {
        if (mistRenderer != null)
        {
            // Scale is reset first so the bounds measure the unscaled sprite; the ratio then
            // stretches it, e.g. a 40-unit wide level over a 10-unit sprite gives x scale 4.
            mistRenderer.transform.localScale = Vector3.one;
            Bounds spriteBounds = mistRenderer.bounds;

            Vector3 size = decorator.levelBounds.size;
            spriteBounds.size = new Vector3(size.x / spriteBounds.size.x, size.y / spriteBounds.size.y, 1);
            mistRenderer.transform.localScale = spriteBounds.size;

            mistRenderer.gameObject.SetActive(true);

            float zPosition = mistRenderer.transform.position.z;
            Vector3 position = decorator.levelBounds.center;
            position.z = zPosition;
            mistRenderer.transform.position = position;
        }

        if (mistMaterial != null)
        {
            CityStructureCreator structureCreator = decorator.structureCreator;
            if (structureCreator != null)
                mistMaterial.SetTexture(Shader.PropertyToID("_CityAlphaTex"), structureCreator.GetAreasTextureMap());
        }
    }

    private void OnAreaChanged (int newArea)
    {
        if (beautifyEffect == null)
            return;

        if (!GameSessionManager.instanceAvailable)
            return;

        int numberOfAreas = GameSessionManager.instance.numberOfAreas;
        if (numberOfAreas == 0)
            return;

        beautifyEffect.vignetting = true;
        currentColor = beautifyEffect.vignettingColor;
        // Area index over area count picks the blend point, e.g. area 2 of 4 lands halfway between
        // the inner and outer colours.
        Color targetColor = GARNOVO.Math.ColorMath.Lerp(innerAreaColor, outerAreaColor, (float)newArea / numberOfAreas);
        this.targetColor = targetColor;
        enabled = true;
        currentTime = 0;
    }

    protected void Update ()
    {
        currentTime += InGameTime.deltaTime;
        float progress = 0;

        if (currentTime >= secondsToLerpColor)
        {
            progress = 1.0f;
            enabled = false;
        }
        else if (secondsToLerpColor > 0)
            progress = currentTime / secondsToLerpColor;

        beautifyEffect.vignettingColor = GARNOVO.Math.ColorMath.Lerp(currentColor, targetColor, progress);
    }
}
