/*
 * Raises a BuildingStructureCreator's floor count before a level is built, by additionalFloors per
 * difficulty level, capped at maximumFloors when that is positive.
 */
using UnityEngine;

public class BuildingStructureRulesDelegate : LevelRulesDelegate
{
    [Tooltip("How many rooms should be added with the difficult increments")]
    [SerializeField]
    protected int additionalFloors = 2;

    [Tooltip("Maximun number of floors. If non positive, this is ignored")]
    [SerializeField]
    protected int maximumFloors = 18;

    #region Level creation

    public override void OnLevelWasCreated (LevelRules rules)
    {
    }

    public override void OnLevelWillBeCreated (LevelRules rules, int difficultyLevel)
    {
        BuildingStructureCreator creator = rules.levelBuilder as BuildingStructureCreator;
        if (creator == null)
            return;

        // Adds to the current value: base 6, additionalFloors 2 and difficulty 3 give 12, and a
        // cap of 18 turns 20 into 18.
        creator.numberOfFloors += Mathf.FloorToInt(additionalFloors * difficultyLevel);
        if (maximumFloors > 0)
            creator.numberOfFloors = Mathf.Min(creator.numberOfFloors, maximumFloors);
    }

    #endregion
}
