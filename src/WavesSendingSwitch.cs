/*
 * An interactable switch that lets a player send the next wave once the waves manager reports it
 * ready. It subscribes to the manager's ready notifications to keep the animator's active flag in
 * step, and on use fires a trigger and a sound before asking the manager to send the wave.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;

public class WavesSendingSwitch : MonoBehaviour, IPlayerInteractable
{
	[SerializeField]
	protected Animator animator;

	[SerializeField]
	protected FMODEventWrapper sendEvent;

	protected WavesManager wavesManager;

	// Start is called before the first frame update
	void Start()
	{
		sendEvent.Initialize(transform);
		wavesManager = WavesManager.instance;
		if (wavesManager == null)
		{
			// Without a manager the switch can never act, so only this component is removed.
			Destroy(this);
			return;
		}

		wavesManager.readyListeners += OnWavesReady;
		UpdateAnimatorState();
	}

	private void OnDestroy()
	{
		if (wavesManager != null)
		{
			wavesManager.readyListeners -= OnWavesReady;
		}

		sendEvent.Stop();
	}

	protected void OnWavesReady(WavesManager manager)
	{
		UpdateAnimatorState();
	}

	protected void UpdateAnimatorState()
	{
		if (wavesManager == null || animator == null)
		{
			return;
		}

		animator.SetBool(HashedParameters.B_ACTIVE, wavesManager.isNextWaveReady);
	}

	public bool UseByPlayer(PlayerActionManager player)
	{
		if (wavesManager == null)
		{
			return false;
		}

		if (!wavesManager.isNextWaveReady)
		{
			return false;
		}

		if (animator != null)
		{
			animator.SetTrigger(HashedParameters.TR_GENERIC);
		}

		sendEvent.Start(false);
		wavesManager.SendNextWave();

		return true;
	}
}
