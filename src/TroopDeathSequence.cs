/*
 * Plays a scene-level death sequence when a specific troop, or else the latest boss created, is
 * defeated. On defeat it can hide the troop and moves the death Animator to the troop's pose
 * before triggering it. It can also align its own x with the troop and runs a start action. When
 * the Animator's ActionTriggerer fires, OnDeathEnded can deactivate all players and raise
 * endAnimationEvent.
 */
using UnityEngine;
using GARNOVO;

public class TroopDeathSequence : MonoBehaviour
{
	[Tooltip("If null, it gets subscribed to any boss created and linked to it")]
	[SerializeField]
	protected Troop troop;
	[SerializeField]
	protected Animator animator;

	[SerializeField]
	protected IAction actionOnDeathStart;
	[SerializeField]
	protected UnityEngine.Events.UnityEvent endAnimationEvent;

	[SerializeField]
	protected bool deactivateTroop = true;
	[SerializeField]
	protected bool deactivatePlayers = true;
	[SerializeField]
	protected bool moveSelf = true;

	public TroopDeathSequence()
	{
	}

	private void Start()
	{
		// With no troop assigned, each new boss becomes the watched troop.
		if(troop == null && TroopManager.instanceAvailable) {
			TroopManager.instance.bossCreatedListeners += OnBossCreated;
		}
		if(troop != null) {
			troop.troopDefeatedListeners += OnTroopDefeated;
		}
	}

	private void OnDestroy()
	{
		if(troop != null) {
			troop.troopDefeatedListeners -= OnTroopDefeated;
		}
		if(TroopManager.instanceAvailable) {
			TroopManager.instance.bossCreatedListeners -= OnBossCreated;
		}
	}

	private void OnBossCreated(Troop troop)
	{
		// Moves the subscription from the previous troop to the new one, so only one troop is
		// watched at a time.
		if(this.troop != null) {
			this.troop.troopDefeatedListeners -= OnTroopDefeated;	
		}
		
		this.troop = troop;
		troop.troopDefeatedListeners += OnTroopDefeated;
	}

	private void OnTroopDefeated(Troop troop)
	{
		if(deactivateTroop) {
			troop.gameObject.SetActive(false);
		}
		// The position is read after any deactivation; only x is copied to this object when
		// moveSelf is set.
		Vector3 troopPosition = troop.transform.position;
		if(animator != null) {
			ActionTriggerer actionTriggerer = animator.GetComponent<ActionTriggerer>();
			if(actionTriggerer != null) {
				// Removing before adding keeps OnDeathEnded registered once even if several
				// defeats happen.
				actionTriggerer.actionEvents.RemoveListener(OnDeathEnded);
				actionTriggerer.actionEvents.AddListener(OnDeathEnded);
			}
			animator.transform.position = troopPosition;
			animator.transform.rotation = troop.transform.rotation;
			animator.SetTrigger(HashedParameters.TR_GENERIC);
		}

		if(moveSelf) {
			Vector3 position = transform.position;
			position.x = troopPosition.x;
			transform.position = position;
		}

		if(actionOnDeathStart != null) {
			actionOnDeathStart.Act();
		}
	}

	public void OnDeathEnded()
	{
		if(deactivatePlayers) {
			PlayerActionManager[] players = PlayerActionManager.GetPlayers();
			foreach(PlayerActionManager playerActionManager in players) {
				playerActionManager.gameObject.SetActive(false);
			}
		}

		endAnimationEvent.Invoke();
	}
}
