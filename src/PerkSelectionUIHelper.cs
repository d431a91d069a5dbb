/*
 * Feeds the fixed perksToShow array into the linked PerkSelectionUI through ShowPerks when
 * LoadPerks is called.
 */
using UnityEngine;

public class PerkSelectionUIHelper: MonoBehaviour
{
    [HideInInspector]
    [SerializeField]
    public int currentLanguage;
    public PerkSelectionUI selectionUI;
    public GenericPerk[] perksToShow = new GenericPerk[0];

    public void LoadPerks()
    {
        selectionUI.ShowPerks(perksToShow);
    }
}
