/*
 * Shows the nuke-safe area while an atomic bomb is pending. A launch plots the first area of the
 * bomb's safe-zone detector. The explosion starts a countdown, in game time, of the bomb's hazard
 * seconds, after which the zone is hidden. Enabling or disabling the component also hides it.
 */
using UnityEngine;

public class PlotSafeAreaForAtomicBomb : MonoBehaviour
{
	[SerializeField] protected ZonePlotter zonePlotter = null;


	private void Awake()
	{
		AtomicBomb.bombLaunchedListeners  += OnBombLaunched;
		AtomicBomb.bombExplodedListeners += OnBombExploded;
	}

	private void OnDestroy()
	{
		AtomicBomb.bombLaunchedListeners -= OnBombLaunched;
		AtomicBomb.bombExplodedListeners -= OnBombExploded;
	}

	private void OnEnable()
	{
		zonePlotter.Hide();
	}

	private void OnDisable()
	{
		zonePlotter.Hide();
	}

	protected float timeBeforeHiding = -1f;
	private void Update()
	{
		// A value of zero or below means no countdown is running.
		if(timeBeforeHiding > 0f)
		{
			timeBeforeHiding -= InGameTime.deltaTime;
			if(timeBeforeHiding <= 0f)
			{
				zonePlotter.Hide();
			}
		}
	}

	protected void OnBombLaunched(AtomicBomb bomb)
	{
		if (bomb != null)
		{
			PlayerDetector detector = bomb.nukeSafePlayerDetector;

			if(detector != null)
			{
				zonePlotter.ShowZone(detector.GetBoundsForFirstArea());
			}
		}
	}

	protected void OnBombExploded(AtomicBomb bomb)
	{
		if (bomb != null)
		{
			timeBeforeHiding = bomb.secondsHazard;
		}
	}
}
