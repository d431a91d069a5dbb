/*
 * Relays Animator animation events to the Troop found on this object or its parents. Attack
 * enables the weapon's animated attack, attack-end returns the troop toward Idle, and death-end
 * deactivates the troop's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using GARNOVO;

public class TroopAnimationNotifier : MonoBehaviour
{
	public Troop troop;

	public TroopAnimationNotifier()
	{
	}

	private void Start()
	{
		if(troop == null) {
			// Resolved once in Start; if no Troop is found, every handler below does nothing.
			troop = GetComponentInParent<Troop>();
		}
	}

	public void Attack()
	{
		if(troop == null) {
			return;
		}

		troop.EnableAttackWithAnimation();
	}

	public void OnAttackAnimationEnd()
	{
		if(troop == null) {
			return;
		}

		troop.OnAttackAnimationEnded();
	}

	public void OnDeathAnimationEnd()
	{
		if(troop != null) {
			troop.gameObject.SetActive(false);
		}
	}

	public void OnCustomAnimationEvent()
	{
		if(troop != null) {
			troop.CustomAnimationEvent();
		}
	}
}
