/*
 * Writes a room's branch depth into a UI Text label, a TextMeshPro label, or both, once at Start
 * using textFormat, and then removes this component. Reset fills in missing label references from
 * children when the component is added or reset in the editor. Example: depth 3 with the default
 * format shows "-3-".
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShowRoomDeepness : MonoBehaviour
{
    [SerializeField]
    protected Text text;
    [SerializeField]
    protected TextMeshProUGUI textPro;
    [SerializeField]
    protected Room room;

    [SerializeField]
    protected string textFormat = "-{0}-";

    void Start()
    {
        UpdateTextWithRoom(room, text);
        UpdateTextProWithRoom(room, textPro);
        // Only the component is destroyed, so the labels keep the text written here.
        Destroy(this);
    }

    void Reset()
    {
        if(text == null)
        {
            text = GetComponentInChildren<Text>();
        }
        if(textPro == null)
        {
            textPro = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    public void UpdateTextWithRoom(Room room, Text text)
    {
        if(room == null || text == null)
        {
            return;
        }
        text.text = string.Format(textFormat, GetDeepness(room));
    }

    public void UpdateTextProWithRoom(Room room, TextMeshProUGUI text)
    {
        if (room == null || text == null)
        {
            return;
        }
        text.text = string.Format(textFormat, GetDeepness(room));
    }

    protected int GetDeepness(Room room)
    {
        return room.branchDeepness;
    }
}
