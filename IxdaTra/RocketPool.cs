/*
 * Runs rockets in the fixed slots of RPG.allRPGs. Add claims the first slot that is not InUse, and
 * if every slot is busy the launch is dropped without notice. Update ages each live rocket, steers
 * homing rockets and moves each one by a ray-cast step. Burst applies damage that falls off with
 * distance, but only to the controlling player. KillAllrockets frees every slot.
 */
using System;
using Microsoft.Xna.Framework;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// Flies the enemy rockets of RPG.allRPGs: straight, or turning towards a target point. A
    /// rocket bursts on the level or near the controlling player, hurting the player by how close
    /// the blast is, or burns out after RocketLife seconds.
    /// </summary>
    public sealed class RocketPool
    {
        public const float RocketLife = 10.0f;
        /// <summary>
        /// Damage falls linearly from full at the blast point to zero at this distance.
        /// </summary>
        public const float BlastRadius = 300.0f;

        /// <summary>
        /// Launches a rocket that flies straight; speed is in units an update.
        /// </summary>
        public void Add(ref Vector3 position, ref Vector3 direction, int damage, int speed)
        {
            // The target lies one direction length ahead, and because homing is false Update never
            // steers towards it.
            Vector3 target = position + direction;
            Add(ref position, ref direction, damage, speed, ref target, false);
        }

        public void Add(ref Vector3 position, ref Vector3 direction, int damage, int speed, ref Vector3 target, bool homing)
        {
            for (int i = 0; i < RPG.MaxNumberRPGs; i++)
            {
                RPG rocket = RPG.allRPGs[i];
                if (!rocket.InUse)
                {
                    rocket.InUse = true;
                    rocket.Life = RocketLife;
                    rocket.Position = position;
                    // The direction is normalised so that Speed alone sets how far the rocket
                    // moves each update.
                    rocket.Direction = Vector3.Normalize(direction);
                    rocket.Target = target;
                    rocket.Homing = homing;
                    rocket.Damage = damage;
                    rocket.Speed = speed;
                    // Every launch fetches a new sound cue and plays it at once.
                    rocket.RPGSound = EndGameEngine.SoundBnk.GetCue("Player_Rpg");
                    rocket.RPGSound.Play();
                    return;
                }
            }
        }

        public void KillAllrockets()
        {
            for (int i = 0; i < RPG.MaxNumberRPGs; i++)
            {
                RPG.allRPGs[i].Kill();
            }
        }

        public void Update(float elapsed, int queue)
        {
            // Only the controlling player, or player 0 when nobody has control, is checked for
            // proximity and damage.
            PlayerBase player = LevelBaseMenu.Players[EndGameEngine.controllingPlayer.HasValue ? (int)EndGameEngine.controllingPlayer.Value : 0];
            IntersectSegmentParams segment = new IntersectSegmentParams();
            for (int i = 0; i < RPG.MaxNumberRPGs; i++)
            {
                RPG rocket = RPG.allRPGs[i];
                if (!rocket.InUse)
                {
                    continue;
                }
                rocket.Life -= elapsed;
                if (rocket.Life <= 0.0f)
                {
                    rocket.Kill();
                    continue;
                }
                if (rocket.Homing)
                {
                    Vector3 toTarget = rocket.Target - rocket.Position;
                    // Steering is skipped within one unit of the target, which avoids normalising
                    // a vector close to zero.
                    if (toTarget.LengthSquared() > 1.0f)
                    {
                        // Each update turns the rocket 5% of the way towards the target and then
                        // re-normalises. The turn rate is therefore per update, not per second.
                        rocket.Direction = Vector3.Normalize(Vector3.Lerp(rocket.Direction, Vector3.Normalize(toTarget), 0.05f));
                    }
                }

                segment.OnlyWalkable = false;
                segment.SegmentStart = rocket.Position;
                segment.SegmentDirection = rocket.Direction;
                // The step length is Speed whatever the elapsed time, so speed is measured per
                // update.
                segment.SegmentLength = rocket.Speed;
                segment.SegmentEnd = rocket.Position + rocket.Direction * rocket.Speed;
                segment.PreComputeParameters();
                bool hitLevel = LevelOutside.RayCast(queue, ref segment, true) != MaterialType.None;
                // The rocket moves to the ray cast's hitPosition, so the cast decides where it
                // ends up this update.
                rocket.Position = segment.hitPosition;
                float playerDistance = Vector3.Distance(player.vecPosition, rocket.Position);
                // A rocket within 100 units of the player bursts even without touching the level.
                if (hitLevel || playerDistance < 100.0f)
                {
                    Burst(rocket, player, playerDistance);
                }
            }
        }

        private static void Burst(RPG rocket, PlayerBase player, float playerDistance)
        {
            EndGameEngine.particles.SpawnGrenadeExplosion(rocket.Position, 1.0f);
            rocket.Kill();
            // A dead player takes no further damage, and a player beyond BlastRadius sees the
            // explosion but is unhurt.
            if (player.Health > 0.0f && playerDistance < BlastRadius)
            {
                // For example, 50 damage at a distance of 150 removes 50 × (1 − 150/300) = 25
                // health.
                player.Health -= rocket.Damage * (1.0f - playerDistance / BlastRadius);
                AIStateMachine.AddHitIndicator(player, rocket.Position);
                if (player.Health <= 0.0f)
                {
                    // The death is reported with an upward direction whatever side the blast came
                    // from.
                    Vector3 direction = Vector3.UnitY;
                    player.ProcessDeath(DamegePacketType.Explosion, ref direction);
                }
            }
        }
    }
}
