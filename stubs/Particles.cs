// Stand-in for the engine's GPU particle system (smoke, explosions, muzzle flashes, tracers),
// which runs and draws on the graphics card. It keeps only the muzzle-flash level the props read
// back; it simulates and draws no particles.
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    public sealed class Particles
    {
        private static float muzzleFlash;

        public static void Update(float elapsed, int queue)
        {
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
        }

        public void SpawnTransporter(ref Vector3 position)
        {
        }

        public void SpawnShipAntiGravity(ref Vector3 position)
        {
        }

        public void SpawnShipEhaust(ref Vector3 position, ref Vector3 direction)
        {
        }

        public void SpawnBulletHitMutant(ref Vector3 position, ref Vector3 normal)
        {
        }

        public void SpawnGrenadeExplosion(Vector3 position, float scale)
        {
        }

        public void SpawnShipExplosion(Vector3 position, float scale)
        {
        }

        public void SpawnShipExplosionSmall(Vector3 position, float scale)
        {
        }

        public void SpawnTurretParticle(ref Vector3 position, ref Vector3 direction, Color color, bool bright)
        {
        }

        public void SpawnSmallRPGTrial(ref Vector3 position, ref Vector3 direction)
        {
        }

        public void SpawnMuzzleHeat(ref Vector3 position, float scale)
        {
        }

        public void SpawnShipEngineDamage(ref Vector3 position, ref Vector3 velocity, int size)
        {
        }
    }
}
