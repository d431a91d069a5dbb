/*
 * Ends the active game session as soon as this object's scene starts.
 */
using UnityEngine;

public class EndCurrentSessionOnLoad : MonoBehaviour {
    void Start()
    {
        GameSessionManager.instance.EndCurrentSession();
    }
}
