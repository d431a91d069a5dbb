/*
 * Spawns enemies in scripted waves made of blocks, each block running as its own coroutine that
 * waits startTime and then asks the troop spawner for numberOfEnemies troops of one type,
 * secondsBetweenEnemies apart. blocksPending counts the blocks of the current wave still running.
 * When it reaches zero the next wave starts by itself only after SendAllWaves; otherwise the
 * caller must call StartNextWave. After the last wave the generator either rewinds or marks itself
 * ended and notifies wavesSentListeners.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

public class EnemyGenerator : MonoBehaviour, ITroopSpawnerSubscriber {
    [System.Serializable]
	public class EnemyWave {
		[System.Serializable]
		public class EnemyWaveBlock {
			public TroopType troopType = TroopType.Player_3;
			public float secondsBetweenEnemies = 2.0f;
			public int numberOfEnemies = 5;
			public float startTime = 5.0f;
		}

		public EnemyWaveBlock[] blocks = new EnemyWaveBlock[0];
	}

	public delegate void GeneratorEvent(EnemyGenerator generator);

	protected int blocksPending;

	public int startAtWave = 0;
	protected int nextWaveIndex = 0;

    [FormerlySerializedAs("troopGenerator")]
	public TroopSpawner troopSpawner;

	public bool cycleWaves = false;

	protected bool sendAllAtOnce = false;

    public EnemyWave[] waves = new EnemyWave[0];

	protected bool mHasStarted, mHasEnded;
	public bool hasStarted {
		get => mHasStarted;
		protected set => mHasStarted = value;
	}

	public bool hasEnded {
		get	=> mHasEnded;
		protected set => mHasEnded = value;
	}

	public GeneratorEvent wavesSentListeners;

    // Use this for initialization
	private void Start() {
		hasStarted = false;

        InitializeTroopDefinitions();
	}

    protected bool initialized = false;
    /// <summary>
    /// Runs its body at most once, collecting each troop type used by any block (the HashSet drops
    /// duplicates) and handing them to the spawner.
    /// </summary>
    protected virtual void InitializeTroopDefinitions() {
        if(initialized) return;

        initialized = true;

        if(troopSpawner != null) {
            HashSet<TroopType> hs = new HashSet<TroopType>();

            for(int i = 0; i < waves.Length; ++i) {
                EnemyWave wave = waves[i];

                for(int j = 0; j < wave.blocks.Length; ++j) {
                    hs.Add(wave.blocks[j].troopType);
                }
            }

            TroopType[] types = new TroopType[hs.Count];
            hs.CopyTo(types);

            troopSpawner.AssignTroopTypesAvailable(types);
        }
    }

	public virtual void SendAllWaves() {
        InitializeTroopDefinitions();

		sendAllAtOnce = true;
		StartNextWave();
	}

	public virtual void StartNextWave() {
        hasStarted = true;
		hasEnded = false;

		// Nothing left to send and no block still running: rewind when cycling, otherwise finish.
		if(nextWaveIndex >= waves.Length && blocksPending == 0) {
			if(cycleWaves) ResetWaves();
			else {
				OnGenerationEnded();
				
				return;
			}
		}

		// Cancels blocks of the previous wave that are still spawning; SendWave then resets
		// blocksPending for the new wave.
		StopAllCoroutines();

		if(nextWaveIndex >= waves.Length) {
			if(cycleWaves)	ResetWaves();
			else {
				OnGenerationEnded();
				return;
			}
		}

		SendWave(waves[nextWaveIndex]);

		nextWaveIndex++;

		// If the final wave had no blocks, no coroutine will ever call OnWaveEnded, so generation
		// ends here.
		if(nextWaveIndex >= waves.Length && blocksPending == 0) {
			OnGenerationEnded();
		}
	}

	public void SendWave(EnemyWave wave) {
		if(wave == null) return;

		EnemyWave.EnemyWaveBlock[] blocks = wave.blocks;

		blocksPending = blocks.Length;

		for(int i = 0; i < blocks.Length; ++i) {
			StartCoroutine(InternalSendBlock(blocks[i]));
		}
	}

	public void ResetWaves() {
		nextWaveIndex = 0;
	}

	IEnumerator InternalSendBlock(EnemyWave.EnemyWaveBlock block) {
		if(block == null) yield break;

		yield return Yielders.Seconds(block.startTime);

		for(int i = 0; i < block.numberOfEnemies; ++i) {
            troopSpawner.CreateTroop(block.troopType, true);

			yield return Yielders.Seconds(block.secondsBetweenEnemies);
		}

		blocksPending--;

		if(blocksPending == 0) {
			OnWaveEnded();
		}
	}

	protected void OnWaveEnded() {
		if(blocksPending > 0) return;

		// When the last wave finishes with cycleWaves set, only the index is reset; the next wave
		// waits for another StartNextWave call.
		if(nextWaveIndex >= waves.Length) {
			if(cycleWaves) ResetWaves();
			else {
				OnGenerationEnded();
			}
		}
		else if(sendAllAtOnce) StartNextWave();
	}

	protected void OnGenerationEnded() {
		hasEnded = true;

		if(wavesSentListeners != null) wavesSentListeners(this);
	}

	public void StopWaves() {
		StopAllCoroutines();
	}

    #region Troop Spawner Subscriber
    public void AssignTroopSpawner(TroopSpawner troopGenerator_) {
        troopSpawner = troopGenerator_;

        InitializeTroopDefinitions();
    }
    #endregion
}
