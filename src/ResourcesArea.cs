/*
 * Resource spot that can hold up to maxResources spawned objects. Each object is placed at a
 * random point inside one randomly chosen local box and, with gravity on, dropped onto ground
 * below it. isFree compares the spawn counter with maxResources, and each successful spawn also
 * registers the resource with the army through AddTargetToArmy.
 */
using System;
using GARNOVO;
using UnityEngine;

public class ResourcesArea : ResourceBeacon
{
	[Serializable]
	public struct LocalBounds
	{
		public Vector3 topLeft;

		public Vector3 bottomRight;
	}

	/// <summary>
	/// Within this class only CreateResource changes this count, raising it by one per spawn.
	/// </summary>
	protected int currentResources;

	public int maxResources = 2;

	public LocalBounds[] localBounds = new LocalBounds[0];

	public override bool isFree
	{
		get
		{
			return currentResources < maxResources;
		}
	}

	public override GameObject CreateResource(GameObject prefab)
	{
		if (!isFree)
		{
			// When full, the last created resource is returned instead of a new one.
			return resourceCreated;
		}
		if (prefab == null)
		{
			return null;
		}
		resourceCreated = GameObjectUtils.Instantiate(prefab, true);
		currentResources++;
		resourceCreated.transform.localRotation = base.transform.localRotation;
		if (localBounds.Length > 0)
		{
			LocalBounds localBounds = this.localBounds[UnityEngine.Random.Range(0, this.localBounds.Length)];
			Vector3 position = base.transform.position;
			// TransformDirection turns the box corners with the beacon's rotation before adding
			// its position. With no rotation, a beacon at the origin and corners (-1,1,0) and
			// (1,0,0), the position is drawn from x between 1 and -1, y between 0 and 1, and z at
			// 0.
			Vector3 worldBottomRight = position + base.transform.TransformDirection(localBounds.bottomRight);
			Vector3 worldTopLeft = position + base.transform.TransformDirection(localBounds.topLeft);
			position = new Vector3(UnityEngine.Random.Range(worldBottomRight.x, worldTopLeft.x), UnityEngine.Random.Range(worldBottomRight.y, worldTopLeft.y), UnityEngine.Random.Range(worldBottomRight.z, worldTopLeft.z));
			resourceCreated.transform.position = position;
		}
		else
		{
			resourceCreated.transform.position = base.transform.position;
		}
		if (useGravity)
		{
			// The ray starts at the scattered point, so a hit moves the resource onto the
			// ground below it.
			RaycastHit2D raycastHit2D = Physics2D.Raycast(resourceCreated.transform.position, Physics2D.gravity, 10f, groundLayerMask.value);
			// With no ground within 10 units along gravity, the scattered position is kept.
			if (raycastHit2D.collider != null)
			{
				resourceCreated.transform.position = raycastHit2D.point;
			}
		}
		AddTargetToArmy();
		return resourceCreated;
	}
}
