/*
 * Drives a bot each tick while it holds cover and shoots. The gun-walk clip is kept playing, and
 * the bot fires, rolls or reloads. On each tripped update timer it checks range and line of sight,
 * moving to WAIT_NO_SIGHT when either fails. The bot then turns toward the target in place, is
 * settled on the ground by gravity, a sphere push-out and a downward ray, and is spaced from
 * neighbours. The capture flags and positions are static, so every instance shares them.
 */
using System;

using Microsoft.Xna.Framework;
using IxdaTra;
using DataContent;

public sealed class BotCoverAttackState : AIStateMachine
{
    public static bool startCaptured = false;
    public static bool endCaptured = false;
    public static Vector3 startPosition = Vector3.Zero;
    public static Vector3 endPosition = Vector3.Zero;

    Vector3 push = Vector3.Zero, newTargetDir = Vector3.Zero;

    BoundingSphere sphere = new BoundingSphere();

    public BotCoverAttackState(AIBotStates state) : base(state) { }

    /// <summary>
    /// Frees the reserved attack point; resetting it to -1 makes a repeat call do nothing.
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

        // The bot starts the state marked WALK with a no-sight timer of 3 and a reloaded weapon,
        // even though Update keeps its speed at zero.
        baseDataSet.State = AIBotStates.WALK;
        baseDataSet.WaitNoSightTimer = 3.0f;
        baseDataSet.coverRePosition = false;
        baseDataSet.Weapon.Reload();
    }

    protected override void Update(int queue)
    {
        float TimeUpdate = EndGameEngine.fFIXED_TIME_STEP;
        baseDataSet.UpdateBase(TimeUpdate, queue);

        #region update oponents

        // Reload and gun-walk clips are left running, and any other clip is replaced with
        // Walk_Gun_01.
        if (baseDataSet.CurrentAnimation != WeaponAnim.Reload_01
            && baseDataSet.CurrentAnimation != WeaponAnim.Walk_Gun_01)
        {
            baseDataSet.CurrentAnimation = WeaponAnim.Walk_Gun_01;
            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
        }

        // The short-circuit order matters here. CombatRoll is tried only when the trigger pull
        // fails, and Reload runs only when the roll also returns false. With spawning disabled,
        // none of them runs.
        if (ZombieWaveController.SpawnEnabled
            && !baseDataSet.TryPullTrigger(TimeUpdate) && !baseDataSet.CombatRoll())
        {
            baseDataSet.Reload();
        }

        if (baseDataSet.UpdateTimerTripped)
        {
            bool fireWait = false;
            baseDataSet.HaveSight = false;

            // This squared threshold is about 354 units, a much shorter range than the one
            // BotCombatRollState uses.
            if (baseDataSet.DistTargetSqr >= (125600.0f))
                fireWait = true;

            if (!fireWait)
            {
                // Sight is tested from 80 units above popoutPosition to the target point, and any
                // result other than Buggy counts as blocked.
                segParams.OnlyWalkable = true;
                segParams.SegmentStart = baseDataSet.popoutPosition;
                segParams.SegmentStart.Y += 80;
                segParams.SegmentDirection = (baseDataSet.TargetPosition - segParams.SegmentStart);
                segParams.SegmentLength = segParams.SegmentDirection.Length();
                segParams.SegmentDirection.Normalize();
                segParams.SegmentEnd = segParams.SegmentStart + (segParams.SegmentDirection * segParams.SegmentLength);
                segParams.PreComputeParameters();

                DataContent.MaterialType hitMaterial = LevelOutside.RayCast(queue, ref segParams, false);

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
                // Releasing the cover point and the attack point here leaves the bot holding
                // neither in WAIT_NO_SIGHT. The steps below still run this tick.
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
            // A DistanceScalar of 0.4 gives a turn lerp of 0.42, and anything from about 0.51 up
            // is capped at 0.5.
            float turnLerp = (baseDataSet.DistanceScalar * 0.75f) + 0.12f;
            turnLerp = turnLerp > 0.5f ? 0.5f : turnLerp;

            baseDataSet.Direction = Vector3.Lerp(baseDataSet.Direction, targetDir, turnLerp);
            baseDataSet.Direction.Normalize();
        }

        if (baseDataSet.GetCollision)
        {
            if (baseDataSet.ApplyGravity)
            {
                // The fall speed grows by 8 times the time step each tick until a sphere contact
                // or ground hit zeroes it.
                baseDataSet.GravityAccumulator += TimeUpdate * 8.0f;
                baseDataSet.Position.Y -= baseDataSet.GravityAccumulator;
            }

            // The radius-36 probe is centred 128 units above the feet, and the bot is placed 128
            // units below any pushed centre.
            sphere.Center = baseDataSet.Position;
            sphere.Center.Y += 32 * 4;
            sphere.Radius = 36.0f;

            if (LevelOutside.SphereIntersect(ref sphere, ref push))
            {
                baseDataSet.GravityAccumulator = 0;

                baseDataSet.Position = sphere.Center;
                baseDataSet.Position.Y -= 32 * 4;
            }

            // A 500-unit ray cast down from 80 units above the feet finds ground up to 420 units
            // below them, and a hit closes 80% of the gap each tick.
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
            // Halved neighbour vectors, weighted by squared distance, push nearby bots apart.
            baseDataSet.Position -= baseDataSet.NeighborVectorList[j] * baseDataSet.NeighborDisSqrList[j] * 0.5F;
        }
        #endregion
    }

    /// <summary>
    /// Stores the position once until startCaptured is cleared, and the static flag means one
    /// capture covers all instances.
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
