using UnityEngine;

public class AssignLastJoystickToPlayer : IAction
{
    // The player to whom the joystick is assigned
    [SerializeField]
    protected int playerId = 1;

    // Assigns the last used joystick to this player
    public override void Act()
    {
        if (UserInputManager.instanceAvailable)
        {
            var input = UserInputManager.instance.UserInputForID(playerId, false);
            if (input != null) input.AssignLastJoystickUsed();
        }
    }
}
