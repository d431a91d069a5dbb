/*
 * Extends AreaRangeDetector with a serialized layersToIgnore mask.
 */
using UnityEngine;

public class SelectiveAreaRangeDetector : AreaRangeDetector
{
    public LayerMask layersToIgnore;
}
