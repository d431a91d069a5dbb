/*
 * Extends the base belt's new-follower handling so a follower carrying a Carcass gets initialized
 * on the creator's railings.
 */
using UnityEngine;

public class CarcassConveyorBelt : ConveyorBelt
{
    protected override void OnFollowerCreated(RailingsFollowerCreator creator, RailingsFollower follower)
    {
        base.OnFollowerCreated(creator, follower);
        Carcass carcass = follower.GetComponent<Carcass>();
        if(carcass != null)
        {
            carcass.Initialize(creator.railings);
        }
    }
}
