using UnityEngine;

/// <summary>
/// A banner with the name and description of the city area just entered; it removes itself after
/// some seconds.
/// </summary>
public class AreaNotifierUI : MonoBehaviour
{
    [SerializeField]
    protected UILabel areaNameLabel;
    [SerializeField]
    protected UILabel areaDescriptionLabel;
    [SerializeField]
    protected float secondsShown = 4f;

    /// <summary>
    /// Shows the area's texts and destroys the banner after its seconds.
    /// </summary>
    public void ShowAreaInfo(string areaName, string areaDescription)
    {
        if (areaNameLabel != null)
        {
            areaNameLabel.text = areaName;
        }
        if (areaDescriptionLabel != null)
        {
            areaDescriptionLabel.text = areaDescription;
        }
        Destroy(gameObject, secondsShown);
    }
}
