using UnityEngine;

/// <summary>
/// Sorts the sprites under this object by where they stand on the XY plane, once, for sprites
/// that never move: the lower a sprite stands, the later it is drawn, so it covers the ones
/// behind it.
/// </summary>
public class StaticSpriteSortOrderOnXY : MonoBehaviour
{
    /// <summary>
    /// Sorting steps per world unit of height.
    /// </summary>
    public float precision = 10f;
    public int sortingOrderOffset = 0;

    /// <summary>
    /// Sets the sorting order of every sprite below this object, inactive ones included, from its
    /// current position. Sprites added later need another call.
    /// </summary>
    public void ForceOneTimeUpdate()
    {
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < sprites.Length; i++)
        {
            Vector3 position = sprites[i].transform.position;
            sprites[i].sortingOrder = sortingOrderOffset - Mathf.RoundToInt(position.y * precision);
        }
    }
}
