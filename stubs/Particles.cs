// Stand-in for the engine's GPU particle system (smoke, explosions, muzzle flashes, tracers),
// which runs and draws on the graphics card. It keeps the effects spawned while they live and the
// muzzle-flash level the props read back; it simulates and draws no particles.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    public sealed class Particles
    {
        /// <summary>
        /// Seconds a spawned effect lives.
        /// </summary>
        public const float EffectLife = 1.0f;

        public static List<Vector3> EffectPositions = new List<Vector3>();
        private static List<float> effectLives = new List<float>();
        private static float muzzleFlash;

        private static void Spawn(Vector3 position)
        {
            EffectPositions.Add(position);
            effectLives.Add(EffectLife);
        }

        public static void Update(float elapsed, int queue)
        {
            for (int i = effectLives.Count - 1; i >= 0; i--)
            {
                effectLives[i] -= elapsed;
                if (effectLives[i] <= 0)
                {
                    effectLives.RemoveAt(i);
                    EffectPositions.RemoveAt(i);
                }
            }
            muzzleFlash = muzzleFlash > elapsed * 10 ? muzzleFlash - elapsed * 10 : 0;
        }

        public static void UpdatePlayer(PlayerBase player, int queue)
        {
        }

        public static void Draw(PlayerBase player, int pass, int queue)
        {
        }

        /// <summary>
        /// How bright the last muzzle flash still is, 1 when just fired, falling to 0.
        /// </summary>
        public float MuzzleFlash()
        {
            return muzzleFlash;
        }

        public void SpawnTurretMuzzleFlash(ref Vector3 position, ref Vector3 direction)
        {
            muzzleFlash = 1;
            Spawn(position);
        }

        public void SpawnTransporter(ref Vector3 position) { Spawn(position); }
        public void SpawnShipAntiGravity(ref Vector3 position) { Spawn(position); }
        public void SpawnShipEhaust(ref Vector3 position, ref Vector3 direction) { Spawn(position); }
        public void SpawnBulletHitMutant(ref Vector3 position, ref Vector3 normal) { Spawn(position); }
        public void SpawnGrenadeExplosion(Vector3 position, float scale) { Spawn(position); }
        public void SpawnShipExplosion(Vector3 position, float scale) { Spawn(position); }
        public void SpawnShipExplosionSmall(Vector3 position, float scale) { Spawn(position); }
        public void SpawnTurretParticle(ref Vector3 position, ref Vector3 direction, Color color, bool bright) { Spawn(position); }
        public void SpawnSmallRPGTrial(ref Vector3 position, ref Vector3 direction) { Spawn(position); }
        public void SpawnMuzzleHeat(ref Vector3 position, float scale) { Spawn(position); }
        public void SpawnShipEngineDamage(ref Vector3 position, ref Vector3 velocity, int size) { Spawn(position); }
    }
}
