// Stand-in for NGUI (UIGrid): lays its children out in rows or columns of fixed-size cells.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    /// <summary>Cells per row (or column); zero for a single line.</summary>
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive;
    /// <summary>Set to lay the children out again on the next Update.</summary>
    public bool repositionNow;

    /// <summary>The children to lay out, in order: inactive ones left out when hideInactive is set.</summary>
    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf)
                list.Add(t);
        }

        switch (sorting)
        {
            case Sorting.Alphabetic:
                list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
                break;
            case Sorting.Horizontal:
                list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
                break;
            case Sorting.Vertical:
                list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
                break;
        }
        return list;
    }

    /// <summary>Takes the child out of the layout and lays out the rest; the child stays parented.</summary>
    public bool RemoveChild(Transform t)
    {
        List<Transform> list = GetChildList();
        if (!list.Remove(t))
            return false;
        Arrange(list);
        return true;
    }

    public void Reposition()
    {
        repositionNow = false;
        Arrange(GetChildList());
    }

    protected void Arrange(List<Transform> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int along = maxPerLine > 0 ? i % maxPerLine : i;
            int across = maxPerLine > 0 ? i / maxPerLine : 0;
            float z = list[i].localPosition.z;
            list[i].localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * along, -cellHeight * across, z)
                : new Vector3(cellWidth * across, -cellHeight * along, z);
        }
    }

    protected void Start()
    {
        Reposition();
    }

    protected void Update()
    {
        if (repositionNow)
            Reposition();
    }
}
