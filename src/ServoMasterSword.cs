using UnityEngine;

/**
 *  This will be a sword which will be able to hover around and accompany the
 *  player for a while.
 *  For the moment, it is just here as a placeholder to be set in the future.
 */
public class ServoMasterSword : MonoBehaviour {
    /// <summary>
    /// Empty on purpose; the sword has no behaviour yet.
    /// </summary>
    void Start() { }

    void Update() { }
}
