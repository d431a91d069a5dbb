/*
 * Registers its position as a spawn point at start, then destroys the object or only this
 * component.
 */
using UnityEngine;

public class AssignSpawnPosition : MonoBehaviour
{
	public bool destroyObject = true;

	private void Start()
	{
		GameSetupManager.instance.AddSpawningPoint(transform.position);

		if (destroyObject)
		{
			Destroy(gameObject);
		}
		else
		{
			Destroy(this);
		}
	}
}
