/*
 * Reports city loading progress in halves: structure creation fills 0 to 0.5 and decoration 0.5 to
 * 1, so structure at 0.4 reports 0.2 and decoration at 0.4 reports 0.7.
 */
using UnityEngine;

public class CityLoadNotifier : LevelLoadNotifier
{
    public CityDecorator decorator;
    protected CityStructureCreator structureCreator;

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
        else if (decorator != null)
            progress = decorator.progress * 0.5f + 0.5f;
        else
            progress = 1f;
    }
}
