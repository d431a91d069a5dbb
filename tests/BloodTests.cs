/*
 * Each test boots an arena scene, runs the engine loop for a counted number of frames through
 * GameRun, and then reads the blood systems' state directly: particle counts, mesh bounds,
 * per-particle positions and splat records. The side-view tests use the BloodyParticleSystem found
 * in the scene and the top-down test uses its TopDownBloodyParticleSystem. The splat test reaches
 * one BloodySplatterSystem both through BloodySplatterSystemManager.currentSystem and by search.
 * Frame counts stand for time at 50 frames a second, as the emitter test's 100 frames for 2 s
 * shows, and most tests end by expecting no exception caught by EngineLoop.
 */
using BloodyPhysicsParticles;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Blood spurts into the physics particle systems (side and top-down), droplets fall, hit and stick;
    /// splats run down to the nearest obstacle.</summary>
    public class BloodTests
    {
        [Fact]
        public void ASpurtThrowsDropletsThatFallAndStickOnTheFloor()
        {
            GameRun.Boot("Arena");
            BloodyParticleSystem system = Object.FindObjectOfType<BloodyParticleSystem>();
            Assert.NotNull(system); // loaded from Resources by name for the spurt
            // By the time Boot returns, the spurt has already put 40 droplets in the system; the
            // same 40 are still counted 150 frames later, so none is dropped when it lands.
            Assert.Equal(40, system.activeParticlesCount);

            GameRun.Frames(150);
            // The droplets are checked through the bounds of the mesh that draws them, so one box
            // stands for all 40 at once.
            Bounds drops = system.GetComponent<MeshFilter>().sharedMesh.bounds;
            Assert.Equal(40, system.activeParticlesCount);
            Assert.True(drops.min.y > -2.6f && drops.max.x < 4f, "none goes through the floor or the crate's side: " + drops);
            Assert.True(drops.size.x > 1f && drops.size.y > 0.1f, "the spurt spreads them on the floor and the crate's side");
            // Over ten more frames (0.2 s) both corners of the box must move by less than 0.05 in
            // all, which tells sticking apart from still falling.
            GameRun.Frames(10);
            Bounds later = system.GetComponent<MeshFilter>().sharedMesh.bounds;
            Assert.True(Vector3.Distance(drops.min, later.min) + Vector3.Distance(drops.max, later.max) < 0.05f, "stuck where they hit: " + later);

            GameRun.Frames(200);
            Assert.Equal(0, system.activeParticlesCount); // past their 4-6 s lifetime
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void InATopDownLevelDropletsLandOnTheirFakedGround()
        {
            GameRun.Boot("TopDownArena");
            Assert.Null(Object.FindObjectOfType<BloodyParticleSystem>()); // the scene's own system took them
            TopDownBloodyParticleSystem system = Object.FindObjectOfType<TopDownBloodyParticleSystem>();
            Assert.Equal(40, system.particlesCount);

            GameRun.Frames(200);
            for (int i = 0; i < system.particlesCount; i++)
            {
                // Ground 1 below plus 0.5 per second of lifetime (4-6 s), varied by 10%.
                Assert.InRange(system.particles[i].position.y, -4.2f, -2.85f + 0.1f);
                // After 200 frames (4 s) every droplet must be at rest with zero velocity and
                // below 90% of its start size.
                Assert.Equal(Vector2.zero, system.particles[i].velocity);
                Assert.True(system.particles[i].size < system.particles[i].initialSize * 0.9f, "shrinks over its lifetime");
            }
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void EmittersKeepTheirRateLoopOrStopAndThePoolCapsThem()
        {
            GameRun.Boot("Arena");
            BloodyParticleSystem system = Object.FindObjectOfType<BloodyParticleSystem>();
            GameObject holder = new GameObject("Emitters");
            BloodyParticleEmitter steady = holder.AddComponent<BloodyParticleEmitter>();
            // 12.5 a second over a 0.4 s duration makes 5 particles a cycle, and the 20 s lifetime
            // keeps every one of them alive for the rest of the test, so the count only grows.
            steady.particlesPerSecond = 12.5f;
            steady.duration = 0.4f;
            steady.lifeTime = new NumericPair(20f, 20f);
            steady.size = new NumericPair(0.05f, 0.05f);
            steady.impulse = new NumericPair(0f, 0f);
            GameRun.Frames(100);
            Assert.Equal(40 + 25, system.activeParticlesCount); // 12.5 a second for 2 s, fractions carried across loops

            steady.loop = false;
            GameRun.Frames(100);
            Assert.False(steady.enabled);
            Assert.InRange(system.activeParticlesCount, 40 + 25, 40 + 25 + 5); // the rest of its 0.4 s cycle, then nothing

            // A single streak asking for 2000 overflows the pool, and the active count must stop
            // exactly at maxParticles.
            system.CreateStreak(2000, 1f, 0.05f, 1f);
            Assert.Equal(system.maxParticles, system.activeParticlesCount);
        }

        [Fact]
        public void ASplatRunsDownToTheFloorOrItsOwnLength()
        {
            GameRun.Boot("Arena");
            IBloodySplatterSystem splatter = BloodySplatterSystemManager.currentSystem;
            BloodySplatterSystem system = Object.FindObjectOfType<BloodySplatterSystem>();
            Assert.Same(system, splatter); // loaded from Resources by name

            // This first splat sits 0.2 above the floor; the other two, at y 5 and 5.1, are clear
            // of it.
            splatter.CreateSplat(new Vector2(1f, -2.3f), Color.red, 0.1f);
            splatter.CreateSplat(new Vector2(1f, 5f), Color.red, 0.1f);
            splatter.CreateSplat(new Vector2(1.1f, 5.1f), Color.red, 0.1f);
            Assert.Equal(2, splatter.ParticlesEstimatedAtPosition(new Vector3(1.2f, 5.2f))); // the same 0.25 cell, this frame
            // The cell estimate covers only splats made this frame, so one frame later the same
            // query gives 0.
            GameRun.Frames(1);
            Assert.Equal(0, splatter.ParticlesEstimatedAtPosition(new Vector3(1.2f, 5.2f)));
            GameRun.Frames(100);
            BloodySplat onFloor = system.splats[0], inAir = system.splats[1];
            Assert.Equal(0.2f, onFloor.maxDistance, 3); // the floor 0.2 below stops it
            Assert.InRange(inAir.maxDistance, 0.2f, 1f);
            Assert.InRange(-onFloor.distanceFalling, 0.2f, 0.3f);
            // A splat in the air stops at its own maxDistance, between 0.2 and 1, overshooting it
            // by at most 0.2.
            Assert.InRange(-inAir.distanceFalling, inAir.maxDistance, inAir.maxDistance + 0.2f);
            Assert.Equal(0.1f, onFloor.size, 3);

            // These 1000 splats follow the first 3, making 1003 in a ring of 1000 slots: slot 0
            // gets the 1001st, which is the loop's i = 997, since (997 + 3) mod 1000 = 0.
            for (int i = 0; i < 1000; i++) splatter.CreateSplat(new Vector2(i, 5f), Color.red, 0.1f);
            Assert.Equal(1000, system.splatsCount);
            Assert.Equal(997f, system.splats[0].position.x); // the ring overwrote the oldest
            Assert.Empty(EngineLoop.exceptions);
        }

        [Fact]
        public void ARecyclableStreakGoesBackToItsPoolOnceItHasRun()
        {
            GameRun.Boot("Arena");
            // A fresh EffectInstantiator is given the streak prefab's RecyclableObject, so
            // CreateEffect hands out instances from that instantiator alone.
            EffectInstantiator effects = new GameObject("Effects").AddComponent<EffectInstantiator>();
            effects.effectPrefab = Resources.Load<GameObject>("Effects/BloodStreak").GetComponent<RecyclableObject>();
            RecyclableObject streak = effects.CreateEffect();
            Assert.True(streak.GetComponent<ParticleSystem>().isPlaying);
            GameRun.Frames(200);
            Assert.True(streak.gameObject.activeSelf); // the particles' 5 s
            // 200 frames is 4 s, still inside the particles' 5 s; by 260 frames (5.2 s) the object
            // has deactivated itself.
            GameRun.Frames(60);
            Assert.False(streak.gameObject.activeSelf);
            // The system is stopped by hand so that the isPlaying check below can pass only if
            // CreateEffect plays it again; getting the same instance back shows that the inactive
            // object was reused.
            streak.GetComponent<ParticleSystem>().Stop();
            Assert.Same(streak, effects.CreateEffect());
            Assert.True(streak.GetComponent<ParticleSystem>().isPlaying); // streaks again
            Assert.Empty(EngineLoop.exceptions);
        }
    }
}
