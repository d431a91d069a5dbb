/// <summary>
/// Loading is different from story and random missions, but the base class remains the same at all scenes
/// </summary>
public class GenericLoadNotifier : LevelLoadNotifier
{
    public MallLevelRandomizer levelRandomizer;

    protected override void UpdateProgress()
    {
        if (levelRandomizer != null)
        {
            progress = levelRandomizer.progress;
        }
        else
        {
            // With no randomizer there is nothing to load, so loading reports complete.
            progress = 1f;
        }
    }
}
