/*
 * Reports demolition loading progress: structure creation fills 0 to 0.5 and decoration 0.499 to
 * just under 0.999. Once both are done, progress is held at 0.999 for at least one update before 1
 * is reported.
 */
using UnityEngine;

public class DemolitionLoadNotifier : LevelLoadNotifier
{
    public BuildingDecorator decorator;
    protected BuildingStructureCreator structureCreator;

    protected override void Awake ()
    {
        base.Awake();

        if (decorator != null)
            structureCreator = decorator.structureCreator;
    }

    protected override void UpdateProgress ()
    {
        if (structureCreator != null && structureCreator.progress < 1f)
            progress = structureCreator.progress * 0.5f;
        else if (decorator != null && decorator.progress < 1f)
            progress = decorator.progress * 0.5f + 0.499f;
        else if (progress >= 0.999f)
            progress = 1f;
        else
            progress = 0.999f;
    }
}
