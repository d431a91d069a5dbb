/*
 * Splits health into stages. Each time health runs out, the next entry of initialHealths refills
 * it, and only running past the last stage resolves the real death. Step listeners hear every
 * stage change, the final one included.
 */
using UnityEngine;

public class SteppedDamageable : Damageable {
	[SerializeField] protected int[] initialHealths = new int[1];
	public DamageableEvent stepListeners;
	public int currentStep { get; protected set; }
	protected int[] baseHealths;
	
	public override void Initialize(bool forcedUpdate = false) {
		if (health > 0 && forcedUpdate == false) {
			return;
		}
		
		// The stages as first set are kept, so bonuses given to a pooled boss do not pile up on reuse.
		if (baseHealths == null) {
			baseHealths = (int[])initialHealths.Clone();
		} else {
			baseHealths.CopyTo(initialHealths, 0);
		}
		currentStep = 0;
		initialHealth = initialHealths[currentStep];
		
		base.Initialize(forcedUpdate);
	}
	
	protected override void ResolveDeath(bool notify = true) {
		
		if (!enabled) {
			return;
		}
		
		++currentStep;
		
		if (currentStep >= initialHealths.Length) {
			
			base.ResolveDeath(true);
			
		} else {
			
			initialHealth = initialHealths[currentStep];
			health = initialHealth;
		
		}
		
		if (stepListeners != null) {
			stepListeners(this);
		}
	}
	
	public override void ModifyCurrentHealth(int amount) {
		// Changes to current health are divided among the stages and rounded up: 10 across 3
		// stages applies 4.
		base.ModifyCurrentHealth(Mathf.CeilToInt((float)amount / initialHealths.Length));
	}
	
	public override void ModifyInitialHealth(int amount) {
		int subs = initialHealths.Length;
		// The change is spread over the stages, each taking a floored even share of what remains:
		// 10 over 3 stages gives 3, 3 and 4, and no stage drops below 1.
		int individualAmount = Mathf.FloorToInt((float)amount / subs);
		int accumulated = 0;
		for (int i = 0; i < subs; ++i) {
			initialHealths[i] = Mathf.Max(1, initialHealths[i] + individualAmount);
			accumulated += individualAmount;
			individualAmount = Mathf.FloorToInt(((float)amount - accumulated) / (subs - i - 1));
		}
		initialHealth = initialHealths[currentStep];
	}
}
