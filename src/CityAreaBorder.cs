/*
 * Reports each collider that leaves this trigger to GameSessionManager, passing false.
 */
using UnityEngine;

public class CityAreaBorder : MonoBehaviour
{
	private void OnTriggerExit2D(Collider2D collider)
	{
		GameSessionManager.instance.PlayerEnteredArea(PlayerActionManager.GetPlayerForGameObject(collider.gameObject), false);
	}
}
