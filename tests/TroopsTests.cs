/*
 * Xunit tests that boot a test level through GameRun, advance the engine by fixed frame counts
 * (Host.Start.Run with recorded inputs, GameRun.Frames or GameRun.Until) and then assert on
 * troops, damage, pooling and pickups. The three static helpers find the first living BadBoys
 * troop, the one spawned player and build a single-element damage array. They are shared by all
 * the facts below. Several facts end by checking that EngineLoop.exceptions stayed empty, so an
 * exception thrown inside a frame fails the test even when every other assertion passes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Troops, damage and pickups in the TroopArena test level: a floor, the loot manager, the single-player
    /// choice, a shotgun, a health item and an ammo item lying in the pit, and a spawner kept topped up by a
    /// TroopRespawner.</summary>
    public class TroopsTests
    {
        /// <summary>
        /// FirstOrDefault gives null while the BadBoys army has no living troop, which is why other
        /// tests poll it with GameRun.Until before using it.
        /// </summary>
        static Troop FirstTroop() { return Army.GetArmy(TeamID.BadBoys).troopsAliveList.FirstOrDefault(); }

        /// <summary>
        /// Single throws unless exactly one non-null player exists, so this also checks that only
        /// one player was spawned.
        /// </summary>
        static PlayerActionManager Player() { return PlayerActionManager.GetPlayers().Single(p => p != null); }

        /// <summary>
        /// The default Normal type matches the armour's defenseType in the damage test, so that
        /// armour applies to these hits.
        /// </summary>
        static Damage[] Hit(int amount, DamageType type = DamageType.Normal) { return new[] { new Damage { amount = amount, type = type } }; }

        [Fact]
        public void ThePlayerTakesAWeaponByUseKillsTroopsWhoseLootFliesToHimAndPicksHealthAndAmmoByTouch()
        {
            GameRun.Boot("TroopArena");
            Host.Inputs inputs = GameRun.Inputs("TroopArena/inputs.txt");
            PickableItem weapon = GameObject.Find("WeaponItem").GetComponent<PickableItem>(), health = GameObject.Find("HealthItem").GetComponent<PickableItem>(),
                ammo = GameObject.Find("AmmoItem").GetComponent<PickableItem>();
            var picked = new System.Collections.Generic.List<PickableItem>();
            // pickedListeners is a static event, so it is cleared at the end of this test;
            // otherwise this lambda would keep collecting items in later tests.
            PickableItem.pickedListeners += (players, item) => picked.Add(item);
            // Each later Run call continues from the same inputs object, so the frame counts below
            // split one recorded session into phases.
            Host.Start.Run(30, inputs);
            PlayerActionManager player = Player();
            Assert.Same(weapon, picked.Single());
            // Unity's overloaded == treats a destroyed object as null, so this shows the weapon
            // item was destroyed once it was picked.
            Assert.True(weapon == null);
            WeaponClipLoader shotgun = player.specialWeaponTriggerer.weapon.clipLoader;
            Assert.Equal(TroopType.Z_Irradiated, FirstTroop().type);

            // The first troop hits him and falls to his two shots; another takes its place and its coins fly to him.
            Host.Start.Run(130, inputs);
            // Under 10 health shows the first troop reached and hit him before it died.
            Assert.True(player.damageable.health < 10);
            // The creation count is taken here so the replacement troop can be checked against it
            // rather than against an absolute number.
            int created = TroopManager.instance.troopsCreated;
            Host.Start.Run(40, inputs);
            Assert.Equal(1, TroopManager.instance.troopsDefeated);
            Assert.Equal(created + 1, TroopManager.instance.troopsCreated);
            Host.Start.Run(155, inputs);
            Assert.Equal(6, player.money);
            // The money equals the sum of the picked MoneyItem amounts, so every coin reached him
            // as a pickup and none was credited another way.
            Assert.Equal(player.money, picked.OfType<MoneyItem>().Sum(coin => coin.amount));
            Assert.Equal(2, TroopManager.instance.troopsDefeated);
            Assert.Equal(2, shotgun.totalUsesLeft);

            int before = player.damageable.health;
            Host.Start.Run(65, inputs);
            // Assigning null drops every subscriber from the static event, including the lambda
            // added above.
            PickableItem.pickedListeners = null;
            // Health and shotgun uses each rise here: health by 2 and uses from 2 to 3, from the
            // health and ammo items touched in these 65 frames.
            Assert.Equal(before + 2, player.damageable.health);
            Assert.Equal(3, shotgun.totalUsesLeft);
            // Counting by reference checks that each item was picked exactly once, not once per
            // touching frame.
            Assert.Equal(1, picked.Count(item => ReferenceEquals(item, health)));
            Assert.Equal(1, picked.Count(item => ReferenceEquals(item, ammo)));
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void DamageIsFilteredByTeamReducedByReactorsClampedAndDeathIsTold()
        {
            GameRun.Boot("TroopArena");
            var body = new GameObject("Body");
            var damageable = body.AddComponent<Damageable>();
            damageable.destroyOnDeath = false;
            var armour = body.AddComponent<DR_ReduceDamageAbs>();
            armour.defenseType = DamageType.Normal;
            armour.amountReduced = 1;
            armour.AttachReactorToDamageable(damageable);
            int deaths = 0, reported = 0;
            damageable.listeners += d => deaths++;
            damageable.listenersDamage += (d, amount, p, dir) => reported += amount;

            // The BadBoys hit is filtered out and returns 0, while the Player1 hit of 3 loses the
            // armour's 1 and returns 2.
            Assert.Equal(0, damageable.ReceiveDamage(Hit(3), null, TeamID.BadBoys, null));
            Assert.Equal(2, damageable.ReceiveDamage(Hit(3), null, TeamID.Player1, null));
            // Health 1 after 2 damage means the body started at 3.
            Assert.Equal(1, damageable.health);
            damageable.ModifyHealth(10, null);
            // Healing by 10 stops at 3, the starting health, so healing is clamped to the maximum.
            Assert.Equal(3, damageable.health);
            // A hit of 9 less the armour's 1 would be 8, but only the 3 remaining health is
            // returned.
            Assert.Equal(3, damageable.ReceiveDamage(Hit(9), null, TeamID.Player1, null));
            damageable.ForceDeath();
            Assert.True(damageable.isDead);
            Assert.Equal(1, deaths);

            var player = new GameObject("Other player").AddComponent<Damageable>();
            player.teamID = TeamID.Player2;
            // A Player1 hit on a Player2 body returns 0.
            Assert.Equal(0, player.ReceiveDamage(Hit(1), null, TeamID.Player1, null));
            player.listeners += d => deaths++;
            // The false argument kills without telling listeners, so deaths stays at 1 although a
            // listener was added just before.
            player.ForceDeath(null, false);
            Assert.True(player.isDead);
            Assert.Equal(1, deaths);
            Assert.Equal(2 - 2 + 3, reported);
        }

        [Fact]
        public void AHitboxForwardsToItsMainBodyAndDiesWithIt()
        {
            GameRun.Boot("TroopArena");
            var main = new GameObject("Main").AddComponent<Damageable>();
            main.destroyOnDeath = false;
            var box = new GameObject("Hitbox").AddComponent<DamageableDelegated>();
            box.mainDamageable = main;
            box.destroyOnDeath = false;
            int boxDeaths = 0;
            box.listeners += d => boxDeaths++;
            // One frame lets the new components initialise before damage is sent through the
            // hitbox.
            GameRun.Frames(1);

            box.ReceiveDamage(Hit(2), null, TeamID.Player1, Vector3.zero, null);
            // The 2 damage taken by the hitbox lands on the main body and the hitbox reports the
            // same remaining health.
            Assert.Equal(1, main.health);
            Assert.Equal(1, box.health);
            box.ReceiveDamage(Hit(2), null, TeamID.Player1, Vector3.zero, null);
            Assert.True(main.isDead);
            // The hitbox's own death listener fires once when the main body dies.
            Assert.Equal(1, boxDeaths);
        }

        [Fact]
        public void TheCatalogueHandsOutPooledTroopsAndTakesThemBack()
        {
            GameRun.Boot("TroopArena");
            TroopManager manager = TroopManager.instance;
            // Level 3 offers only Z_Irradiated and level 6 nothing; passing true for level 4 gives
            // R_CircularSaw instead.
            Assert.Equal(new[] { TroopType.Z_Irradiated }, manager.GetTroopsTypeByLevel(3).ToArray());
            Assert.Empty(manager.GetTroopsTypeByLevel(6));
            Assert.Equal(new[] { TroopType.R_CircularSaw }, manager.GetTroopsTypeByLevel(4, true).ToArray());

            var spawner = Object.FindObjectOfType<TroopSpawner>();
            spawner.SetMinMaxTroopLevel(1, 3);
            Troop troop = spawner.CreateRandomTroopWithLevel(1, 3);
            Assert.NotNull(troop);
            Assert.True(troop.gameObject.activeSelf);
            Assert.Equal(Army.GetArmy(TeamID.BadBoys), troop.army);
            // The spawner yields null for levels 4 to 5.
            Assert.Null(spawner.CreateRandomTroopWithLevel(4, 5));

            int defeated = manager.troopsDefeated;
            // A zero delay counts the defeat at once, and the troop is deactivated instead of
            // destroyed.
            manager.DestroyTroop(troop, 0f);
            Assert.Equal(defeated + 1, manager.troopsDefeated);
            Assert.False(troop.gameObject.activeSelf);
            Troop again;
            Assert.Equal(TroopManager.TroopConstructionResult.OK, manager.ConstructTroop(TroopType.Z_Irradiated, out again));
            // Constructing the same type again hands back the deactivated instance, so the troop
            // was returned to the pool.
            Assert.Same(troop, again);
        }

        [Fact]
        public void TheSawCutsThePlayerWhoWalksIntoItWithoutEverMoving()
        {
            EnemiesTests.Play("TroopFilterArena");
            GameRun.Until(() => FirstTroop() != null);
            Troop saw = FirstTroop();
            Vector3 at = saw.transform.position;
            PlayerActionManager player = Player();
            // Axis 0 held at -1 walks the player left into the saw until he dies or 400 frames
            // pass.
            Rewired.ReInput.SetAxis(0, 0, -1);
            GameRun.Until(() => player.damageable.isDead, 400);
            // Releasing the static input keeps the stick from staying pushed for later tests.
            Rewired.ReInput.SetAxis(0, 0, 0);
            Assert.True(player.transform.position.x < at.x + 1);
            // The saw ends where it stood, so the player's death came from walking into it.
            Assert.Equal(at, saw.transform.position);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void TheLevelsFilterCapsLevelsForbidsTypesAndItsForbiddenAttributesWinOverMandatoryTypes()
        {
            GameRun.Boot("TroopFilterArena");
            GameRun.Until(() => FirstTroop() != null);
            Assert.Equal(TroopType.R_CircularSaw, FirstTroop().type);
            TroopManager manager = TroopManager.instance;
            // Before refiltering, levels 3 and 5 offer nothing.
            Assert.Empty(manager.GetTroopsTypeByLevel(3));
            Assert.Empty(manager.GetTroopsTypeByLevel(5));

            var filter = Object.FindObjectOfType<TroopFilter>();
            filter.maxLevel = 0;
            filter.troopsForbidden = new TroopType[0];
            // Z_Skull_Head is mandatory here but appears in neither list after filtering, while
            // Z_Dogbie appears twice at level 5.
            filter.troopsMandatory = new[] { TroopType.Z_Skull_Head, TroopType.Z_Dogbie };
            filter.attributesForbidden = TroopAttributes.Flying;
            filter.FilterTroops();
            Assert.Equal(new[] { TroopType.Z_Irradiated }, manager.GetTroopsTypeByLevel(3).ToArray());
            Assert.Equal(new[] { TroopType.Z_Dogbie, TroopType.Z_Slug, TroopType.R_FleaSlug, TroopType.Z_Dogbie }, manager.GetTroopsTypeByLevel(5).ToArray());
        }

        [Fact]
        public void AnArmyRunsItsTroopsAtItsOwnTimeScaleAndFacesTheFirstOtherTeamThatIsNotIndependent()
        {
            GameRun.Boot("TroopArena");
            GameRun.Until(() => FirstTroop() != null);
            Troop troop = FirstTroop();
            Army army = troop.army;
            army.timeScale = 0;
            // One frame first, so the freeze is in effect before the position is sampled.
            GameRun.Frames(1);
            float held = troop.transform.position.x;
            GameRun.Frames(20);
            Assert.Equal(held, troop.transform.position.x);
            army.timeScale = 1;
            GameRun.Frames(20);
            Assert.NotEqual(held, troop.transform.position.x);

            Assert.Equal(TeamID.Player1, army.enemyArmy.teamID);
            var bystanders = new GameObject("Bystanders").AddComponent<Army>();
            bystanders.teamID = TeamID.Independent;
            // Moving the Independent army to the front of the static list makes it the first one
            // GetOpposingArmy meets; the assertions below show it is passed over.
            Army.armies.Remove(bystanders);
            Army.armies.Insert(0, bystanders);
            Assert.Same(army.enemyArmy, Army.GetOpposingArmy(TeamID.BadBoys));
            // From Player2's side the opposing army is the BadBoys army itself.
            Assert.Same(army, Army.GetOpposingArmy(TeamID.Player2));
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
