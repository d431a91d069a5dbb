/// <summary>
/// Holds the integer ids of the in-game and UI movement axes and of the two input categories. It
/// maps a direction to its axis id, and an input's useUIControls flag to a category. The player-id
/// lookup falls back to CategoryInGame when there is no manager or no input for that id.
/// </summary>
public static class InputMappings
{
    public const int Horizontal = 0;
    public const int Vertical = 1;

    public const int Horizontal_UI = 10;
    public const int Vertical_UI = 11;

    public const int CategoryInGame = 0;
    public const int CategoryUI = 1;


    /// <summary>
    /// Up and Down give Vertical, Left and Right give Horizontal, and any other value also gives
    /// Horizontal; the _UI ids are never returned.
    /// </summary>
    public static int CodeForInGameDirection(Directions direction)
    {
        switch (direction)
        {
            case Directions.Down:
                return InputMappings.Vertical;
            case Directions.Up:
                return InputMappings.Vertical;
            case Directions.Left:
                return InputMappings.Horizontal;
            case Directions.Right:
                return InputMappings.Horizontal;
            default:
                return InputMappings.Horizontal;
        }
    }

    public static int GetInputCategoryForUserInput(UserInput userInput)
    {
        // The input must not be null; GetInputCategoryForPlayerID checks for null before calling
        // this.
        if (userInput.useUIControls) return CategoryUI;
        else return CategoryInGame;
    }

    public static int GetInputCategoryForPlayerID(int playerID)
    {
        if (!UserInputManager.instanceAvailable) return CategoryInGame;

        var input = UserInputManager.instance.UserInputForID(playerID, false);
        if (input == null) return CategoryInGame;
        return GetInputCategoryForUserInput(input);
    }

    public static bool IsHorizontalAxis(int actionId)
    {
        // True for both 0 and 10, so one test covers the horizontal axis of either category.
        return actionId == Horizontal || actionId == Horizontal_UI;
    }
}
