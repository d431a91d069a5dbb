/*
 * In Awake, sets the assigned object's active state to shouldActivate when an object is assigned,
 * then removes this component.
 */
using UnityEngine;

public class HelperActivateOnAwake : MonoBehaviour
{
    public GameObject objectToActivate;
    public bool shouldActivate = true;

    void Awake()
    {
        if(objectToActivate != null)
        {
            objectToActivate.SetActive(shouldActivate);
        }
        Destroy(this);
    }
}
