/*
 * Simulates thrown grenades as four parallel lists that share one index per grenade. Throw appends
 * to all four, and Update moves each grenade under gravity and bounces it off the level. Update
 * also bursts a grenade when its fuse reaches zero, spawning particles and passing the blast point
 * and thrower to AIBase.Owner. Draw renders the model at each position, and DrawIndicator puts a
 * red marker over each grenade on screen. LoadContent must run before Draw, which uses
 * grenadeModel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// Thrown grenades: they fly under gravity, bounce off the level and burst when their fuse
    /// runs out, for the level's owner to work out what the blast hits.
    /// </summary>
    public static class GrenadeBase
    {
        public const float Fuse = 3.0f;
        public const float Gravity = 980.0f;

        /// <summary>
        /// Entry i of Positions, velocities, fuses and throwers describes the same grenade, so
        /// every add or remove must touch all four lists in the same order. Positions is public,
        /// but adding to or removing from it alone would misalign the lists.
        /// </summary>
        public static List<Vector3> Positions = new List<Vector3>();
        private static List<Vector3> velocities = new List<Vector3>();
        private static List<float> fuses = new List<float>();
        private static List<int> throwers = new List<int>();
        private static Model grenadeModel;

        public static void LoadContent()
        {
            grenadeModel = EndGameEngine.GameAssetMgr.Load<Model>("models/weapons/grenade");
        }

        public static void Clear()
        {
            Positions.Clear();
            velocities.Clear();
            fuses.Clear();
            throwers.Clear();
        }

        public static void Throw(int thrower, Vector3 position, Vector3 velocity)
        {
            Positions.Add(position);
            velocities.Add(velocity);
            // Each grenade starts with Fuse seconds to live, counted down by Update's elapsed
            // time.
            fuses.Add(Fuse);
            throwers.Add(thrower);
        }

        public static void Update(int queue, float elapsed)
        {
            IntersectSegmentParams segment = new IntersectSegmentParams();
            // Walks backwards so that RemoveAt on a burst grenade does not shift grenades not yet
            // visited this update.
            for (int i = Positions.Count - 1; i >= 0; i--)
            {
                fuses[i] -= elapsed;
                if (fuses[i] <= 0.0f)
                {
                    // Position and thrower are copied before removal, because RemoveAt discards
                    // them.
                    Vector3 blast = Positions[i];
                    int thrower = throwers[i];
                    Positions.RemoveAt(i);
                    velocities.RemoveAt(i);
                    fuses.RemoveAt(i);
                    throwers.RemoveAt(i);
                    EndGameEngine.particles.SpawnGrenadeExplosion(blast, 1.0f);
                    // With no owner, the burst is visual only and nothing works out what it hits.
                    if (AIBase.Owner != null)
                    {
                        AIBase.Owner.OwnerGrenadeExplode(thrower, ref blast);
                    }
                    continue;
                }
                Vector3 velocity = velocities[i];
                // Gravity is in units per second squared; with elapsed 0.016 the vertical speed
                // drops by 15.68 this update.
                velocity.Y -= Gravity * elapsed;
                Vector3 step = velocity * elapsed;
                float length = step.Length();
                // A zero-length step skips the ray cast, which would otherwise divide by zero when
                // normalising the direction.
                if (length > 0.0f)
                {
                    segment.OnlyWalkable = false;
                    segment.SegmentStart = Positions[i];
                    segment.SegmentDirection = step / length;
                    segment.SegmentLength = length;
                    segment.SegmentEnd = Positions[i] + step;
                    segment.PreComputeParameters();
                    if (LevelOutside.RayCast(queue, ref segment) != MaterialType.None)
                    {
                        // Bounce off the surface, losing half the speed.
                        velocity = Vector3.Reflect(velocity, segment.hitNormal) * 0.5f;
                        // On a hit, the grenade moves by the surface normal instead of the full
                        // step, so it is pushed off the surface rather than carried through it.
                        step = segment.hitNormal;
                    }
                }
                Positions[i] += step;
                velocities[i] = velocity;
            }
        }

        public static void Draw(int queue, ref Matrix view, ref Matrix projection)
        {
            EndGameEngine.MaterialEffectParams material = EndGameEngine.MaterialParams;
            // The view-projection matrix is set once and shared by every grenade drawn in this
            // call.
            material.matViewProj.SetValue(view * projection);
            for (int i = 0; i < Positions.Count; i++)
            {
                // The world matrix is translation only, so the model is never rotated.
                material.matWorld.SetValue(Matrix.CreateTranslation(Positions[i]));
                EndGameEngine.DrawModel(grenadeModel, EndGameEngine.MaterialEffect);
            }
        }

        /// <summary>
        /// A warning marker over every grenade in view.
        /// </summary>
        public static void DrawIndicator(int queue, ref Matrix view, ref Matrix projection)
        {
            if (Positions.Count == 0)
            {
                return;
            }
            Viewport viewport = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport;
            Menu.spriteBatch.Begin();
            for (int i = 0; i < Positions.Count; i++)
            {
                // The position is already in world space, so the world matrix is identity. A depth
                // strictly between 0 and 1 keeps only points in front of the camera and nearer
                // than the far plane.
                Vector3 screen = viewport.Project(Positions[i], projection, view, Matrix.Identity);
                if (screen.Z > 0.0f && screen.Z < 1.0f)
                {
                    // The 32-pixel marker is centred horizontally on the grenade, with its bottom
                    // edge 8 pixels above the projected point.
                    Menu.spriteBatch.Draw(PlayerBase.NadeReticleUI, new Rectangle((int)screen.X - 16, (int)screen.Y - 40, 32, 32), Color.Red);
                }
            }
            Menu.spriteBatch.End();
        }
    }
}
