/*
 * Once per session, after the city decorator finishes, spawns a vehicle help prefab at the world
 * position of the starting cell.
 */
using GARNOVO;
using UnityEngine;

public class HelpVehicleTutorialInstantiator : MonoBehaviour {
    [SerializeField]
    protected CityDecorator cityDecorator;

    [SerializeField]
    protected GameObject helpUIPrefab;

    void Start() {
        if (cityDecorator != null) {
            cityDecorator.decorationEndListeners += OnCityDecorated;
        }
    }

    void OnDestroy() {
        if (cityDecorator != null) {
            cityDecorator.decorationEndListeners -= OnCityDecorated;
        }
    }

    void OnCityDecorated(CityDecorator decorator) {
        // The session flag is set only after an instance was created, so a decoration that
        // produced no instance lets a later one try again.
        bool hasShown = BasePlayerPrefs<SessionPlayerPrefs>.GetBool("HELP_VEHICLE_UI_SHOWN", false);
        if (hasShown) {
            return;
        }

        if (decorator.structureCreator != null) {
            GameObject helpUIInstance = GameObjectUtils.Instantiate(helpUIPrefab, true);
            if (helpUIInstance != null) {
                // place near start position
                CityStructureCreator.NodeInfo startingNode = decorator.structureCreator.startingNode;
                if (startingNode != null) {
                    // Without a starting node, the instance keeps the position it was spawned at.
                    helpUIInstance.transform.position = decorator.PositionForCell(startingNode.x, startingNode.y);
                }
                BasePlayerPrefs<SessionPlayerPrefs>.SetBool("HELP_VEHICLE_UI_SHOWN", true);
            }
        }
    }
}
