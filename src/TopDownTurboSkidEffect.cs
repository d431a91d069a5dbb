/*
 * Drives skid particle emission from the turbo charge. Each frame it eases the emission rate
 * toward the curve's factor for currentTurbo multiplied by the starting rate. Turbo state events
 * switch the component on or off and drive the animator, so emission only updates while the turbo
 * is neither Empty nor JustUsed.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopDownTurboSkidEffect : MonoBehaviour
{
	[SerializeField]
	protected TopDownMoveTurboSkidding turboSkidding;

	[SerializeField]
	[Tooltip("This particles help showing how the effect is loading")]
	protected ParticleSystem skidParticles;

	[SerializeField]
	[Tooltip("How does the charge of the turbo affects the emission rate? Factoring upon the initial emission value")]
	protected AnimationCurve emissionRateWithTurboLoad;

	protected float initialRate;

	[SerializeField]
	protected Animator animator;

	public float targetMultiplier;

	[SerializeField]
	[Tooltip("To avoid abrupt changes in the particles emitted")]
	protected float changeRate = 1f;

	private void Start()
	{
		if (turboSkidding != null) {
			turboSkidding.turboListeners += OnTurboChanged;
		}

		if (skidParticles != null) {
			// The starting rate is recorded as the base that the curve factor scales.
			initialRate = skidParticles.GetEmissionRateOverTime();
			skidParticles.SetEmissionRateMultiplierOverTime(0f);
		}
	}

	private void OnDisable()
	{
		if (skidParticles != null) {
			skidParticles.SetEmissionRateMultiplierOverTime(0f);
		}
	}

	private void OnDestroy()
	{
		if (turboSkidding != null) {
			turboSkidding.turboListeners -= OnTurboChanged;
		}
	}

	private void Update()
	{
		UpdateEmissionRateMultiplier();
	}

	protected void UpdateEmissionRateMultiplier()
	{
		if (skidParticles != null) {

			// The rate steps by at most changeRate × deltaTime toward the target. For example, a
			// factor of 0.5 and a base of 40 give a target of 20, and with changeRate 10 the rate
			// moves at most 10 per second.
			targetMultiplier = emissionRateWithTurboLoad.Evaluate(turboSkidding.currentTurbo);

			skidParticles.SetEmissionRateOverTime(Mathf.MoveTowards(
				skidParticles.GetEmissionRateOverTime(), 
				targetMultiplier * initialRate, 
				changeRate * Time.deltaTime));
		}
	}

	protected void OnTurboChanged(TopDownMoveController controller, TopDownMoveTurboSkidding.State turboState)
	{
		// In the Empty and JustUsed states the component disables itself, which stops Update and
		// runs OnDisable.
		enabled = turboState != TopDownMoveTurboSkidding.State.Empty && turboState != TopDownMoveTurboSkidding.State.JustUsed;

		if (animator != null) {
			// B_SHOW is true only while Loaded, and JustUsed additionally fires the generic
			// trigger.
			animator.SetBool(HashedParameters.B_SHOW, turboState == TopDownMoveTurboSkidding.State.Loaded);

			if (turboState == TopDownMoveTurboSkidding.State.JustUsed) {
				animator.SetTrigger(HashedParameters.TR_GENERIC);
			}
		}
	}

}
