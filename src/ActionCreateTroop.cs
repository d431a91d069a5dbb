/*
 * When acted on, asks the configured troop spawner to create amountToCreate troops of one type and
 * discards the created troops; Reset fills in the spawner from the same object.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ActionCreateTroop : IAction {

    [FormerlySerializedAs("generator")] [SerializeField] protected TroopSpawner troopSpawner;
    [SerializeField] protected TroopType troopType;
    [SerializeField] protected int amountToCreate = 1;

    void Reset() {
        if (troopSpawner == null) {
            troopSpawner = GetComponent<TroopSpawner>();
        }
    }

    public override void Act() {
        for (int i = 0; i < amountToCreate; i++) {
            troopSpawner.CreateTroopNoReturn(troopType, true);
        }
    }

}
