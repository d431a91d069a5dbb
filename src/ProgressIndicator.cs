/*
 * Holds an optional label reference; each frame it only checks whether that label is set.
 */
using UnityEngine;

public class ProgressIndicator : MonoBehaviour
{
    public UILabel label;

    void Update ()
    {
        if (label == null)
        {
            return;
        }
    }
}
