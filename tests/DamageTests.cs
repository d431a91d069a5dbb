/*
 * Damage and health tests in the DamageArena and WeaponRange levels. Hits are dealt through
 * ReceiveDamage and ModifyHealth, and the results are read from listeners, health values, sound
 * state, renderer property blocks and the rumble of a virtual pad.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Damage and health in the DamageArena test level: a whole of two burning parts, a two-stage body, a crate
    /// wearing every hit and death reaction, and a hammer landing critical hits on a training doll.</summary>
    public class DamageTests
    {
        static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

        /// <summary>
        /// Builds the one-element Damage array that ReceiveDamage takes, for example Hit(3) for 3
        /// Normal damage.
        /// </summary>
        static Damage[] Hit(int amount, DamageType type = DamageType.Normal) { return new[] { new Damage { amount = amount, type = type } }; }

        /// <summary>
        /// Reads a non-public FMOD event wrapper field from a sound component by reflection and
        /// reports whether its event is playing. FlattenHierarchy has no effect on instance fields,
        /// so the field must be declared on the component's own type.
        /// </summary>
        static bool Playing(Component sounds, string eventField)
        {
            var wrapper = (GARNOVO.FMODExtensions.FMODEventWrapper)typeof(DamageableSounds).Assembly.GetType(sounds.GetType().FullName)
                .GetField(eventField, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).GetValue(sounds);
            FMOD.Studio.PLAYBACK_STATE state;
            wrapper.audioEvent.getPlaybackState(out state);
            return state == FMOD.Studio.PLAYBACK_STATE.PLAYING;
        }

        [Fact]
        public void TheArenaBurnsItsTargetsDownEachDiesOnceAndTheCrateBreaksIntoATroopCoinsAndRubble()
        {
            GameRun.Boot("DamageArena");
            var meta = Find<MetaDamageable>("Meta");
            var stepped = Find<SteppedDamageable>("Stepped");
            var crate = Find<Damageable>("Crate");
            var doll = Find<DollDamageable>("Doll");
            int deaths = 0, steps = 0, dollHits = 0;
            meta.listeners += d => deaths++;
            stepped.listeners += d => deaths++;
            crate.listeners += d => deaths++;
            stepped.stepListeners += d => steps++;
            // Every doll hit must carry 9 damage (2 × 5 − 1), which is the hammer's critical hit.
            doll.listenersDamage += (d, amount, p, dir) => { dollHits++; Assert.Equal(2 * 5 - 1, amount); };
            Assert.Equal(5, meta.health);

            // After 150 frames of the arena burning on its own, Meta and Crate are dead and
            // Stepped's object is destroyed. Unity's overloaded == makes a destroyed component
            // compare equal to null. Three death events and two stage changes are expected, and
            // the doll keeps 20 health despite at least five hits.
            GameRun.Frames(150);
            Assert.True(meta.isDead && crate.isDead);
            Assert.True(stepped == null);
            Assert.Equal(3, deaths);
            Assert.Equal(2, steps);
            Assert.True(dollHits >= 5);
            Assert.Equal(20, doll.health);

            // The crate breaks into one BadBoys troop, two coins and rubble. Its death sound
            // replaces the idle loop and its health slider reaches 0.
            Assert.Single(Army.GetArmy(TeamID.BadBoys).troopsAliveList);
            Assert.Equal(2, Object.FindObjectsOfType<MoneyItem>().Length);
            Assert.NotNull(GameObject.Find("Rubble(Clone)"));
            var sounds = crate.GetComponent<DamageableSoundsIdle>();
            Assert.True(Playing(sounds, "deadEvent"));
            Assert.False(Playing(sounds, "idleEvent"));
            Assert.Equal(0f, crate.GetComponentInChildren<UISliderWrapper>().targetValue);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void EachHitReactionOfTheCrateRespondsToOneHit()
        {
            GameRun.Boot("DamageArena");
            var crate = Find<Damageable>("Crate");
            // DamageForTime is removed so that the crate takes only the hits dealt below. One
            // frame passes because Object.Destroy takes effect at the end of the frame.
            Object.Destroy(crate.GetComponent<DamageForTime>());
            var target = crate.GetComponentInChildren<TargetHealthBarUI>();
            Transform camera = Camera.main.transform;
            Vector3 cameraAt = camera.localPosition;
            GameRun.Frames(1);

            // A 3-point hit coming from the left returns 3 and pushes the crate right at 4 units
            // per second. It sets a half-transparent white overlay, 15 particles per second and
            // the hit sound, and halves the slider; the label reads "3".
            Assert.Equal(3, crate.ReceiveDamage(Hit(3), null, TeamID.Player1, crate.transform.position + Vector3.left, null));
            Assert.Equal(4f, crate.GetComponent<Rigidbody2D>().velocity.x, 3);
            var block = new MaterialPropertyBlock();
            crate.GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(new Color(1f, 1f, 1f, 0.5f), block.GetColor(Shader.PropertyToID("_OverlayColor")));
            Assert.Equal(15f, crate.GetComponentInChildren<ParticleSystem>().emission.rateOverTime.constant, 3);
            Assert.True(Playing(crate.GetComponent<DamageableSoundsIdle>(), "hitEvent"));
            Assert.Equal(0.5f, crate.GetComponentInChildren<UISliderWrapper>().targetValue);
            Assert.Equal("3", target.healthLabel.text);
            GameRun.Frames(1);
            // One frame on, deltaTime is 0, which is a hit stop. Eight frames later the camera has
            // moved from its start and the overlay is cleared.
            Assert.Equal(0f, InGameTime.deltaTime);
            GameRun.Frames(8);
            Assert.NotEqual(cameraAt, camera.localPosition);
            crate.GetComponent<Renderer>().GetPropertyBlock(block);
            Assert.Equal(new Color(0f, 0f, 0f, 0f), block.GetColor(Shader.PropertyToID("_OverlayColor")));

            // A second 3-point hit kills the crate, and by the next frame its target health bar is
            // destroyed.
            crate.ReceiveDamage(Hit(3), null, TeamID.Player1, null);
            GameRun.Frames(1);
            Assert.True(target == null);

            var healed = new GameObject("Healed");
            var tint = healed.AddComponent<SpriteRenderer>();
            tint.sharedMaterial = new Material((Shader)null);
            tint.sharedMaterial.SetColor("_TintColor", Color.white);
            var body = healed.AddComponent<Damageable>();
            body.initialHealth = 50;
            var effect = healed.AddComponent<HealthRecoveredEffect>();
            effect.damageable = body;
            effect.renderer = tint;
            // One frame lets the new components start before damage arrives.
            GameRun.Frames(1);
            body.ReceiveDamage(Hit(30), null, TeamID.Player1, null);
            Assert.Equal(1f, tint.material.GetColor(Shader.PropertyToID("_TintColor")).a);
            body.ModifyHealth(25, null);
            // A hit of 30 on 50 health leaves the tint alpha at 1. Healing 25 must then give
            // Lerp(0.2, 1, 24/49), about 0.592.
            Assert.Equal(Mathf.Lerp(0.2f, 1f, 24f / 49f), tint.material.GetColor(Shader.PropertyToID("_TintColor")).a, 4);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void AHitPlayerFeelsHisPadRumbleByTheDamageAndInFullOnDeath()
        {
            GameRun.Boot("WeaponRange");
            GameRun.Click("Single");
            GameRun.Frames(2);
            var player = PlayerActionManager.GetPlayerForID(1);
            // A virtual joystick is connected and assigned to player 1, so the rumble from damage
            // can be read back.
            int id = Rewired.ReInput.ConnectJoystick(System.Guid.Empty, new[] { "X" }, new[] { "A" });
            var pad = (Rewired.Joystick)Rewired.ReInput.controllers.GetController(Rewired.ControllerType.Joystick, id);
            player.userInput.AddController(Rewired.ControllerType.Joystick, id);

            player.damageable.ReceiveDamage(Hit(6), null, TeamID.BadBoys, null);
            // A 6-point hit gives level Lerp(0.1, 1, 0.4) = 0.46 and duration Lerp(0.1, 0.4, 0.4)
            // = 0.22. Healing and a hit with vibration disabled both leave the duration at 0.22.
            Assert.Equal(Mathf.Lerp(0.1f, 1f, 0.4f), pad.vibrationLevel, 4);
            Assert.Equal(Mathf.Lerp(0.1f, 0.4f, 0.4f), pad.vibrationDuration, 4);
            player.damageable.ModifyHealth(3, null);
            Assert.Equal(Mathf.Lerp(0.1f, 0.4f, 0.4f), pad.vibrationDuration, 4);
            player.userInput.SetVibrationEnabled(false);
            player.damageable.ReceiveDamage(Hit(3), null, TeamID.BadBoys, null);
            Assert.Equal(Mathf.Lerp(0.1f, 0.4f, 0.4f), pad.vibrationDuration, 4);
            player.userInput.SetVibrationEnabled(true);
            // Death rumbles at the full level 1 for 0.4 s.
            player.damageable.ForceDeath();
            Assert.Equal(1f, pad.vibrationLevel);
            Assert.Equal(0.4f, pad.vibrationDuration);
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void PartsWholesStagesReactorsAndCriticalsFollowTheirRules()
        {
            GameRun.Boot("DamageArena");
            var meta = Find<MetaDamageable>("Meta");
            var stepped = Find<SteppedDamageable>("Stepped");
            // The whole takes nothing from a direct hit of 9. With diesWithOneDeath set, forcing
            // the Head's death kills the whole and the Body, raising one death event.
            Assert.Equal(0, meta.ReceiveDamage(Hit(9), null, TeamID.Player1, null));
            meta.diesWithOneDeath = true;
            int deaths = 0;
            meta.listeners += d => deaths++;
            Find<Damageable>("Head").ForceDeath();
            Assert.True(meta.isDead && Find<Damageable>("Body").isDead);
            Assert.Equal(1, deaths);

            // A second hit at once returns 0. After 20 frames a hit of 5 returns only 1, leaving
            // the body on step 1 with 1 health.
            Assert.Equal(1, stepped.ReceiveDamage(Hit(1), null, TeamID.Player1, null));
            Assert.Equal(0, stepped.ReceiveDamage(Hit(1), null, TeamID.Player1, null));
            GameRun.Frames(20);
            Assert.Equal(1, stepped.ReceiveDamage(Hit(5), null, TeamID.Player1, null));
            Assert.Equal(1, stepped.currentStep);
            Assert.Equal(1, stepped.health);

            var body = new GameObject("Shielded").AddComponent<Damageable>();
            body.initialHealth = 20;
            body.SetCurrentHealth(20);
            var shield = body.gameObject.AddComponent<DR_RestrictToType>();
            shield.defenseType = DamageType.Plasma;
            shield.amountAllowed = 3;
            shield.AttachReactorToDamageable(body);
            // The reactor expects returns of 0, 0, 1 and 4. A Normal hit is blocked at first, and
            // Plasma 2 then 2 lets 1 through (4 is 1 over 3). After that a Normal hit of 4 lands
            // in full.
            Assert.Equal(0, body.ReceiveDamage(Hit(4), null, TeamID.Player1, null));
            Assert.Equal(0, body.ReceiveDamage(Hit(2, DamageType.Plasma), null, TeamID.Player1, null));
            Assert.Equal(1, body.ReceiveDamage(Hit(2, DamageType.Plasma), null, TeamID.Player1, null));
            Assert.Equal(4, body.ReceiveDamage(Hit(4), null, TeamID.Player1, null));

            var hammer = Find<HitWeapon>("Hammer");
            var swapper = new GameObject("Swap");
            swapper.transform.parent = hammer.transform;
            var swap = swapper.AddComponent<WeaponDamagesModifier>();
            swap.damageType = DamageType.Plasma;
            swap.damageAmountIncrease = 1;
            // A modifier under the hammer turns its damage into Plasma 3 (2 + 1). Once the
            // modifier is destroyed, the damage is back to Normal 2 with factor 1.
            GameRun.Frames(1);
            Assert.Equal(DamageType.Plasma, hammer.damages[0].type);
            Assert.Equal(3, hammer.damages[0].amount);
            Object.Destroy(swap);
            GameRun.Frames(1);
            Assert.Equal(DamageType.Normal, hammer.damages[0].type);
            Assert.Equal(2, hammer.damages[0].amount);
            Assert.Equal(1f, hammer.damages[0].factor);
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
