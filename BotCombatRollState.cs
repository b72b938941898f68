/*
 * Drives a bot each tick while it lies prone and rolls. A prone or roll clip is kept playing, and
 * the bot fires or reloads. Whenever the update timer trips, it checks range and line of sight to
 * its target and switches to WAIT_NO_SIGHT if either fails. The rest of Update turns the bot
 * toward the target without walking, slides it during a roll, settles it on the ground through
 * gravity, a sphere push-out and a downward ray, and spaces it from neighbours. The capture flags
 * and positions are static, so every instance shares them.
 */
using System;
using Microsoft.Xna.Framework;
using IxdaTra;
using DataContent;

public sealed class BotCombatRollState : AIStateMachine
{
    public static bool startCaptured = false;
    public static bool endCaptured = false;
    public static Vector3 startPosition = Vector3.Zero;
    public static Vector3 endPosition = Vector3.Zero;

    /// <summary>
    /// push is passed by ref to LevelOutside.SphereIntersect, and sphere is the collision probe
    /// rebuilt from the bot position each tick.
    /// </summary>
    Vector3 push = Vector3.Zero, newTargetDir = Vector3.Zero;

    BoundingSphere sphere = new BoundingSphere();

    public BotCombatRollState(AIBotStates state) : base(state) { }

    /// <summary>
    /// Frees the reserved attack point, if there is one; -1 means none, so a second call does
    /// nothing.
    /// </summary>
    private void ClearAttackPoint(BaseData bot)
    {
        if (bot.SelectedAttackPoint >= 0)
        {
            SpawnPoints.ToggleAttackPoint(bot.SelectedAttackPoint, false);
            bot.SelectedAttackPoint = -1;
        }
    }

    protected override void Enter(BaseData baseDataSet)
    {
        base.Enter(baseDataSet);

        // Marks the bot PRONE, primes WaitNoSightTimer at 3 and cancels any pending cover
        // reposition before Update runs.
        baseDataSet.State = AIBotStates.PRONE;
        baseDataSet.WaitNoSightTimer = 3.0f;
        baseDataSet.coverRePosition = false;
    }

    protected override void Update(int queue)
    {
        float TimeUpdate = EndGameEngine.fFIXED_TIME_STEP;
        baseDataSet.UpdateBase(TimeUpdate, queue);

        #region update oponents

        // Only a clip outside these four is replaced, so a running reload or roll is not cut off.
        if (baseDataSet.CurrentAnimation != WeaponAnim.Reload_01
            && baseDataSet.CurrentAnimation != WeaponAnim.Roll_Left_01
            && baseDataSet.CurrentAnimation != WeaponAnim.Roll_Right_01
            && baseDataSet.CurrentAnimation != WeaponAnim.Prone_Idle)
        {
            baseDataSet.CurrentAnimation = WeaponAnim.Prone_Idle;
            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
        }

        // When spawning is enabled and TryPullTrigger returns false, the bot reloads in the same
        // tick; with spawning disabled neither is tried.
        if (ZombieWaveController.SpawnEnabled && !baseDataSet.TryPullTrigger(TimeUpdate))
        {
            baseDataSet.Reload();
        }

        if (baseDataSet.UpdateTimerTripped)
        {
            bool fireWait = false;
            baseDataSet.HaveSight = false;

            // Comparing squared distance avoids a square root; 1556000 corresponds to about 1247
            // units of range.
            if (baseDataSet.DistTargetSqr >= (1556000.0f))
                fireWait = true;

            if (!fireWait)
            {
                // The sight ray starts 80 units above popoutPosition and ends exactly at
                // TargetPosition, because the length is taken before the direction is normalised.
                segParams.OnlyWalkable = true;
                segParams.SegmentStart = baseDataSet.popoutPosition;
                segParams.SegmentStart.Y += 80;
                segParams.SegmentDirection = (baseDataSet.TargetPosition - segParams.SegmentStart);
                segParams.SegmentLength = segParams.SegmentDirection.Length();
                segParams.SegmentDirection.Normalize();
                segParams.SegmentEnd = segParams.SegmentStart + (segParams.SegmentDirection * segParams.SegmentLength);
                segParams.PreComputeParameters();

                DataContent.MaterialType hitMaterial = LevelOutside.RayCast(queue, ref segParams, false);

                // Any result other than Buggy means geometry blocks the ray, and Buggy counts as a
                // clear line.
                if (hitMaterial != DataContent.MaterialType.Buggy)
                {
                    fireWait = true;
                }
                else
                {
                    baseDataSet.HaveSight = true;
                }
            }

            if (fireWait)
            {
                // Cover and attack points are released before leaving. ExitState does not end this
                // call, so the movement steps below still run this tick.
                if (baseDataSet.coverPositionAquired)
                {
                    baseDataSet.coverPositionAquired = false;

                    CoverPoints.SetOccupiedFlag(baseDataSet.coverPositionIndex, false);
                }

                baseDataSet.WaitNoSightTimer = 0;

                ClearAttackPoint(baseDataSet);

                ExitState(allStates[(int)AIBotStates.WAIT_NO_SIGHT]);
            }
            else
            {
                baseDataSet.HaveSight = true;
            }
        }

        baseDataSet.Speed = 0;
    
        Vector3 targetDir = baseDataSet.TargetDirection;
        targetDir.Y = 0;
        if (targetDir.LengthSquared() >= 1.0f)
        {
            // The turn rate grows with DistanceScalar and is capped at 0.5. For example, 0.2 gives
            // 0.27, while 0.6 gives 0.57, which is clipped to 0.5. Normalising afterwards restores
            // the length the lerp shortens.
            float turnLerp = (baseDataSet.DistanceScalar * 0.75f) + 0.12f;
            turnLerp = turnLerp > 0.5f ? 0.5f : turnLerp;

            baseDataSet.Direction = Vector3.Lerp(baseDataSet.Direction, targetDir, turnLerp);
            baseDataSet.Direction.Normalize();
        }

        if (baseDataSet.CurrentAnimation == WeaponAnim.Roll_Left_01
            || baseDataSet.CurrentAnimation == WeaponAnim.Roll_Right_01)
        {
            baseDataSet.Weapon.Reload();
            // Lerping 80% of the way toward a point 12 units along combatRollDirection moves the
            // bot 9.6 units per tick while a roll clip plays.
            baseDataSet.Position = Vector3.Lerp(baseDataSet.Position, baseDataSet.Position + baseDataSet.combatRollDirection * 12.0f, 0.8f);
        }

        if (baseDataSet.GetCollision)
        {
            if (baseDataSet.ApplyGravity)
            {
                // The whole accumulated total is subtracted each tick, so the fall speeds up until
                // a contact resets it to zero.
                baseDataSet.GravityAccumulator += TimeUpdate * 8.0f;
                baseDataSet.Position.Y -= baseDataSet.GravityAccumulator;
            }

            // The probe sits 128 units above the feet with radius 36. After a push-out, the bot
            // takes the moved centre less those 128 units.
            sphere.Center = baseDataSet.Position;
            sphere.Center.Y += 32 * 4;
            sphere.Radius = 36.0f;

            if (LevelOutside.SphereIntersect(ref sphere, ref push))
            {
                baseDataSet.GravityAccumulator = 0;

                baseDataSet.Position = sphere.Center;
                baseDataSet.Position.Y -= 32 * 4;
            }

            // The ray runs 500 units down from 80 above the feet, so it reaches 420 below them. On
            // a hit, the bot closes 80% of the gap to the ground each tick.
            segParams.OnlyWalkable = true;
            segParams.SegmentDirection = -Vector3.UnitY;
            segParams.SegmentLength = 500;
            segParams.SegmentStart = baseDataSet.Position;
            segParams.SegmentStart.Y += 80;
            segParams.SegmentEnd = segParams.SegmentStart + (segParams.SegmentDirection * segParams.SegmentLength);
            segParams.PreComputeParameters();

            DataContent.MaterialType hitMaterial = LevelOutside.RayCast(queue, ref segParams, false);
            if (hitMaterial != DataContent.MaterialType.Buggy)
            {
                baseDataSet.GravityAccumulator = 0;
                baseDataSet.Position = Vector3.Lerp(baseDataSet.Position, segParams.hitPosition, 0.8f);
            }
        }

        //make room for others lateral
        for (int j = 0; j < baseDataSet.nNeighbors; j++)
        {
            // Each neighbour vector is scaled by its stored squared distance and halved, which
            // pushes the bots apart.
            baseDataSet.Position -= baseDataSet.NeighborVectorList[j] * baseDataSet.NeighborDisSqrList[j] * 0.5F;
        }
        #endregion
    }

    /// <summary>
    /// Records the position only once until startCaptured is cleared. Because the fields are
    /// static, the first instance to call sets them for all instances.
    /// </summary>
    private void CaptureStartPosition()
    {
        if (!startCaptured)
        {
            startCaptured = true;
            startPosition = baseDataSet.Position;
        }
    }

    private void CaptureEndPosition()
    {
        if (!endCaptured)
        {
            endCaptured = true;
            endPosition = baseDataSet.Position;
        }
    }
}
