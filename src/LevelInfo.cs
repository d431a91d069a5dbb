/*
 * Holds a level's id, names and unlocked troop types. LoadFromXml reads only the id.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class LevelInfo : MonoBehaviour
{
    public int id = 1;
    public string internalName = string.Empty;
    public string levelName = string.Empty;
    public List<TroopType> troopsUnlocked = new List<TroopType>();

    public void LoadFromXml(XmlNode node, bool readAllInfo = true)
    {
        if (node == null)
        {
            return;
        }

        // int.Parse throws if the id attribute's value is not a valid integer.
        id = int.Parse(node.Attributes["id"].Value);
    }

    public void SaveToXml(XmlElement root)
    {
        if (root == null)
        {
            return;
        }
    }
}
