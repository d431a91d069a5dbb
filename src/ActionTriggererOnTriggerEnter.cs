/*
 * On trigger entry, sends the entering collider to ColliderDetected receivers in this hierarchy,
 * then acts.
 */
using UnityEngine;

public class ActionTriggererOnTriggerEnter : ActionTriggerer
{
    void OnTriggerEnter(Collider other)
    {
        BroadcastMessage("ColliderDetected", other, SendMessageOptions.DontRequireReceiver);
        
        Act();
    }    
}
