using System;
using Microsoft.Xna.Framework;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// The owner of a level's AI: it runs the waves and answers for everything the players do to
    /// its characters (shots, grenades, sword blows, aim assist, deaths, the camera). Owner is the
    /// level's one controller.
    /// </summary>
    public abstract class AIBase
    {
        public static AIBase Owner;
        public static bool Initialized = false;
        public static bool WaveSpawned = false;
        public static float ClosestBotDistanceSqr = float.MaxValue;
        public static Vector3 camOverridePos = Vector3.Zero;
        public static Vector3 camOverrideDir = Vector3.Forward;
        public static Random RandGenerator = new Random();

        protected static Particles particles = EndGameEngine.particles;

        public abstract void Initialize();
        public abstract void StartWave(float GameTimeDelta);
        public abstract void EndWave(float GameTimeDelta);
        public abstract void ResetWave();
        public abstract void Update(float gameTime, int playerIndex);
        public abstract void Draw(PlayerBase player, int playerIndex);
        public abstract void DrawAlpha(PlayerBase player, int playerIndex);
        public abstract void DrawPostDistortion(PlayerBase player, int playerIndex);
        public abstract void DrawPost(int playerIndex, PlayerBase player);
        public abstract bool OwnerRayCast(int player, ref Vector3 Start, ref Vector3 Direction, WeaponClass weap, float distance);
        public abstract void OwnerGrenadeExplode(int playerIndex, ref Vector3 detonatePos);
        public abstract bool OwnerPlayerAttackSword(int playerIndex, ref Vector3 swordPos, ref Vector3 swordDir);
        public abstract BaseData OwnerGetAimAssistVector(int playerIndex, PlayerBase player, ref Vector3 targetDirection);
        public abstract void OwnerPlayerDeath(PlayerBase player);
        public abstract Matrix OwnerOverrideCamera(int playerIndex, PlayerBase player);

        /// <summary>
        /// A shot from start along direction: the owner tests it against its characters first,
        /// and unless it says the shot ends there, it flies on to the level, marking where it hits.
        /// </summary>
        public static void RayCast(int player, ref Vector3 start, ref Vector3 direction, WeaponClass weapon, float distance)
        {
            if (Owner != null && Owner.OwnerRayCast(player, ref start, ref direction, weapon, distance))
            {
                return;
            }
            IntersectSegmentParams segment = new IntersectSegmentParams();
            segment.OnlyWalkable = false;
            segment.SegmentStart = start;
            segment.SegmentDirection = direction;
            segment.SegmentLength = distance;
            segment.SegmentEnd = start + direction * distance;
            segment.PreComputeParameters();
            if (LevelOutside.RayCast(player, ref segment, true) != MaterialType.None)
            {
                particles.SpawnBulletHitMutant(ref segment.hitPosition, ref segment.hitNormal);
            }
        }
    }
}
