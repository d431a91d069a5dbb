/*
 * Once the room builder finishes, places the configured number of trap prefabs on free resource
 * beacons. It walks the beacons in order from a random start, wrapping around, and picks a random
 * prefab for each placement.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlaughterhouseGameplayDecorator : MonoBehaviour
{

	[SerializeField]
	protected RoomRandomBuilder roomBuilder;

	protected ResourcesBuildingBeacon sawTrapBeacon;

	[TooltipAttribute("Traps prefabs to create")]
	[SerializeField]
	protected GameObject[] trapPrefabs = new GameObject[0];
	[TooltipAttribute("How many traps to create around the room")]
	[SerializeField]
	protected int trapsToCreate = 1;

	public int slaughterTrapsToCreate
	{
		get
		{
			return trapsToCreate;
		}
		set
		{
			trapsToCreate = value;
		}
	}

	private void Awake()
	{
		if (roomBuilder != null)
		{
			roomBuilder.endListeners += DecorateLevel;
		}
	}

	private void OnDestroy()
	{
		if (roomBuilder != null)
		{
			roomBuilder.endListeners -= DecorateLevel;
		}
	}

	private void DecorateLevel(RoomRandomBuilder builder)
	{
		PlaceSawTraps();
	}

	protected void PlaceSawTraps()
	{
		if (trapPrefabs.Length == 0) return;

		var resourcesBeacons = ResourceBeacon.beacons;
		if (resourcesBeacons.Count == 0) return;

		var beacons = new HashSet<ResourceBeacon>(resourcesBeacons);
		int beaconArrayIndex = UnityEngine.Random.Range(0, resourcesBeacons.Count);
		int busyBeacons = 0;
		// A busy beacon doesn't use up a trap because i is stepped back. With 3 free beacons, a
		// start at index 2 and 2 traps, it places at 2, wraps, then places at 0.
		for (int i = 0; i < slaughterTrapsToCreate; ++i)
		{
			if (beaconArrayIndex >= resourcesBeacons.Count)
			{
				beaconArrayIndex = 0;
			}

			var beacon = resourcesBeacons[beaconArrayIndex];
			if (!beacon.isFree)
			{
				// busyBeacons counts consecutive busy beacons and resets after each placement, so
				// more than a full lap of busy ones ends the loop.
				if (++busyBeacons > resourcesBeacons.Count)
				{
					break;
				}
				i--;
			}
			else
			{
				beacon.CreateResource(trapPrefabs[Random.Range(0, trapPrefabs.Length)]);
				busyBeacons = 0;
			}

			++beaconArrayIndex;
		}
	}
}
