/*
 * Spawns a single building at this beacon: the given prefab, or a random entry from
 * buildingPrefabs when none is given. The building takes the placeholder's position and rotation,
 * and the placeholder is then destroyed. Unlike ResourcesArea, this class keeps no counter and
 * does not call AddTargetToArmy.
 */
using System;
using GARNOVO;
using UnityEngine;

public class ResourcesBuildingBeacon : ResourceBeacon
{
	public GameObject placeholderObject;

	public GameObject[] buildingPrefabs = new GameObject[0];

	public override GameObject CreateResource(GameObject prefab)
	{
		if (!isFree)
		{
			return resourceCreated;
		}
		if (prefab == null)
		{
			if (buildingPrefabs.Length == 0)
			{
				return null;
			}
			prefab = buildingPrefabs[UnityEngine.Random.Range(0, buildingPrefabs.Length)];
			// A null entry in buildingPrefabs yields null, even when other entries are set.
			if (prefab == null)
			{
				return null;
			}
		}
		resourceCreated = GameObjectUtils.Instantiate(prefab, true);
		if (placeholderObject != null)
		{
			resourceCreated.transform.position = placeholderObject.transform.position;
			resourceCreated.transform.localRotation = placeholderObject.transform.localRotation;
			// After the placeholder is destroyed, later spawns fall back to this beacon's own
			// transform.
			UnityEngine.Object.Destroy(placeholderObject);
		}
		else
		{
			resourceCreated.transform.position = base.transform.position;
			resourceCreated.transform.localRotation = base.transform.localRotation;
		}
		return resourceCreated;
	}
}
