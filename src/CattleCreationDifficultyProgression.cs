/*
 * Adjusts carcass spawning as difficulty rises. On level load it becomes the spawn delegate of
 * each carcass belt's creator, hands those creators to the timed creator, and records each entry's
 * configured ratio as its base. Every frame the spawn interval is interpolated from the difficulty
 * level. Every stage change recomputes the ratios linearly from their bases. When a creator is
 * about to spawn, WillSpawn picks a prefab with probability proportional to its ratio and supplies
 * that prefab's pool.
 */
using GARNOVO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CattleCreationDifficultyProgression : MonoBehaviour, RailingsFollowerCreatorDelegate
{
    [System.Serializable]
    public struct CattleToRatio
    {
        /// <summary>
        /// ratio is the live weight. baseRatio is copied from it on level load, and
        /// ratioIncrementPerStage is added once per stage on top of that base.
        /// </summary>
        public GameObject carcassPrefab;
        public float ratio;
        [HideInInspector]
        public float baseRatio;
        public float ratioIncrementPerStage;
    };

    [SerializeField]
    protected TimedCreator timedCreator;
    [SerializeField]
    protected NumericPair secondsBetweenCreation;
    [SerializeField]
    protected CattleToRatio[] cattlesToRatios = new CattleToRatio[0];

    /// <summary>
    /// Sum of all current ratios, used as the upper bound of the random draw in SelectRandomPrefab.
    /// </summary>
    protected float totalRatio = 1;

    void Awake()
    {
        LevelLoadNotifier.levelLoadedListeners += OnLevelLoaded;
    }

    void OnDestroy()
    {
        LevelLoadNotifier.levelLoadedListeners -= OnLevelLoaded;
        LevelDifficultyController.stageListeners -= OnStageUpdated;
    }

    void OnLevelLoaded()
    {
        int stage = LevelDifficultyController.currentStage;
        LevelDifficultyController.stageListeners += OnStageUpdated;
        List<CarcassConveyorBelt> conveyorBelts = FindObjectsOfType<CarcassConveyorBelt>().ToList();
        for (int i = 0; i < conveyorBelts.Count; ++i)
        {
            CarcassConveyorBelt conveyorBelt = conveyorBelts[i];
            RailingsFollowerCreator followerCreator = conveyorBelt.creator;
            // Belts without a creator are skipped entirely.
            if (followerCreator == null)
            {
                continue;
            }
            followerCreator.creatorDelegate = this;
            if(timedCreator != null)
            {
                timedCreator.AddCattleCreator(followerCreator);
            }
        }
        totalRatio = 0;
        for (int i = 0; i < cattlesToRatios.Length; ++i)
        {
            CattleToRatio ctor = cattlesToRatios[i];
            ctor.baseRatio = ctor.ratio;
            // Array elements of a struct type are copies, so the modified copy must be written
            // back or the change is lost.
            cattlesToRatios[i] = ctor;
            totalRatio += ctor.ratio;
        }
    }

    void Update()
    {
        float difficulty = LevelDifficultyController.difficultyLevel;
        if(timedCreator != null)
        {
            timedCreator.spawnSeconds = secondsBetweenCreation.Lerp(difficulty);
        }
    }

    void OnStageUpdated(LevelDifficultyController difficultyController, int newStage)
    {
        UpdateRatios(newStage);
    }

    protected void UpdateRatios(int stage)
    {
        totalRatio = 0;
        for (int i = 0; i < cattlesToRatios.Length; ++i)
        {
            CattleToRatio ctor = cattlesToRatios[i];
            // Example: base 2, increment 0.5, stage 3 gives 2 + 0.5 * 3 = 3.5.
            ctor.ratio = ctor.baseRatio + ctor.ratioIncrementPerStage * stage;
            cattlesToRatios[i] = ctor;
            totalRatio += ctor.ratio;
        }
    }

    protected GameObject SelectRandomPrefab()
    {
        // Walks a running sum until it reaches the draw. With ratios 1 and 3 (total 4), a draw of
        // 2.5 passes 1 and stops at 4, giving the second prefab. An empty array returns null.
        float randomRatio = UnityEngine.Random.Range(0, totalRatio);
        float ratioSum = 0;
        for (int i = 0; i < cattlesToRatios.Length; ++i)
        {
            CattleToRatio cameFromPos = cattlesToRatios[i];
            ratioSum += cameFromPos.ratio;
            if (ratioSum >= randomRatio)
            {
                return cameFromPos.carcassPrefab;
            }
        }
        return null;
    }

    public void WillSpawn(RailingsFollowerCreator creator, ref EntityPool<RecyclableObject> pool)
    {
        GameObject selected = SelectRandomPrefab();
        // With no prefab selected, the pool argument is left as it was.
        if(selected != null)
        {
            pool = EntityPool<RecyclableObject>.GetPoolForGameObject(selected.gameObject, 3);
        }
    }
}
