/*
 * Generator whose waves are built at initialization instead of being authored with fixed troop
 * types. Each generic block asks the TroopManager for the types that fit its attribute mask, extra
 * and forbidden lists and level bounds, then picks one at random. The resulting waves replace the
 * inherited ones, and the base initialization then hands their types to the spawner.
 */
using UnityEngine;

public class GenericEnemyGenerator : EnemyGenerator {
    [System.Serializable]
    public class GenericEnemyWave {
        [System.Serializable]
        public class GenericEnemyWaveBlock {
            public bool useRandoms = false;

            [SerializeField, BitMask(typeof(TroopAttributes))]
            protected TroopAttributes attributesAllowed = TroopAttributes.Ground | TroopAttributes.Crawler | TroopAttributes.Flying | TroopAttributes.Shooting | TroopAttributes.Teleport;
            public TroopType[] additionalTypes = new TroopType[0];
            public TroopType[] forbiddenTypes = new TroopType[0];
            
            [Tooltip("Maximum level allowed in the wave. Leave to -1 to avoid setting it")]
			public int minTroopLevel = -1;
            [Tooltip("Maximum level allowed in the wave. Leave to -1 to avoid setting it")]
			public int troopLevel = -1;
            public float secondsBetweenEnemies = 2.0f;
			public int numberOfEnemies = 5;
			public float startTime = 5.0f;

            public EnemyWave.EnemyWaveBlock CreateEnemyWaveBlock(TroopManager troopManager) {
                EnemyWave.EnemyWaveBlock block = new EnemyWave.EnemyWaveBlock();

                // Look for suitable troops
                TroopType[] types = troopManager.CurrentTroopTypes(additionalTypes, forbiddenTypes, useRandoms, attributesAllowed, 0, minTroopLevel, troopLevel);

                // With no matching type the block keeps the EnemyWaveBlock default troopType, and
                // the timing fields are copied either way.
                if(types.Length > 0) {
                    int count = types.Length;
                    int typeIndex = Random.Range(0, count);

                    TroopType selectedType = types[typeIndex];

                    // We try to take one with the right level, if selected
                    for(int i = 0; i < count && troopLevel > 0; ++i) {
                        selectedType = types[typeIndex];

                        Troop p = troopManager.GetPrefabForTroopType(selectedType);

                        if(p != null && p.level == troopLevel) {
                            selectedType = p.type;

                            break;
                        }
                        
                        typeIndex++;
                        
                        if(typeIndex >= count) typeIndex = 0;
                    }

                    block.troopType = selectedType;
                }

                block.startTime = startTime;
                block.secondsBetweenEnemies = secondsBetweenEnemies;
                block.numberOfEnemies = numberOfEnemies;

                return block;
            }
        }

        public GenericEnemyWaveBlock[] blocks = new GenericEnemyWaveBlock[0];
    }

    [SerializeField]
    protected GenericEnemyWave[] genericWaves = new GenericEnemyWave[0];

    protected override void InitializeTroopDefinitions() {
        // Waves are rebuilt only on the first call. The base method sets the initialized flag, so
        // it must run after the waves exist.
        if(initialized) return;
        
        TroopManager tm = TroopManager.instance;

        // Assign waves using generic ones
        waves = new EnemyWave[genericWaves.Length];

        for(int i = 0; i < genericWaves.Length; ++i) {
            GenericEnemyWave ge = genericWaves[i];

            EnemyWave w = new EnemyWave();
            w.blocks = new EnemyWave.EnemyWaveBlock[ge.blocks.Length];

            for(int j = 0; j < ge.blocks.Length; ++j) {
                w.blocks[j] = ge.blocks[j].CreateEnemyWaveBlock(tm);
            }

            waves[i] = w;
        }

        // After
        base.InitializeTroopDefinitions();
    }
}
