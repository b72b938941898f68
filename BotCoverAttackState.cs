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

    Vector3 oldPosition = Vector3.Zero, newTargetDir = Vector3.Zero;

    BoundingSphere bNew = new BoundingSphere();

    public BotCoverAttackState(AIBotStates allStates) : base(allStates) { }

    private void ToggleSelectedAttackPoint(BaseData toggleSpawn)
    {
        if (toggleSpawn.SelectedAttackPoint >= 0)
        {
            SpawnPoints.ToggleAttackPoint(toggleSpawn.SelectedAttackPoint, false);
            toggleSpawn.SelectedAttackPoint = -1;
        }
    }

    protected override void Enter(BaseData baseDataSet)
    {
        base.Enter(baseDataSet);

        baseDataSet.State = AIBotStates.WALK;
        baseDataSet.WaitNoSightTimer = 3.0f;
        baseDataSet.coverRePosition = false;
        baseDataSet.Weapon.Reload();
    }

    protected override void Update(int ID)
    {
        float TimeUpdate = EndGameEngine.fFIXED_TIME_STEP;
        baseDataSet.UpdateBase(TimeUpdate, ID);

        #region update oponents

        if (baseDataSet.CurrentAnimation != WeaponAnim.Reload_01
            && baseDataSet.CurrentAnimation != WeaponAnim.Walk_Gun_01)
        {
            baseDataSet.CurrentAnimation = WeaponAnim.Walk_Gun_01;
            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
        }

        // A bot that neither fires this tick nor starts a combat roll reloads instead, but only
        // while spawning is enabled.
        if (ZombieWaveController.SpawnEnabled
            && !baseDataSet.TryPullTrigger(TimeUpdate) && !baseDataSet.CombatRoll())
        {
            baseDataSet.Reload();
        }

        if (baseDataSet.UpdateTimerTripped)
        {
            bool fireWait = false;
            baseDataSet.HaveSight = false;

            // Targets at a squared distance of 125600 or more (about 354 units) count as out of
            // range, and no ray is cast for them.
            if (baseDataSet.DistTargetSqr >= (125600.0f))
                fireWait = true;

            if (!fireWait)
            {
                segParams.OnlyWalkable = true;
                segParams.SegmentStart = baseDataSet.popoutPosition;
                // The ray starts 80 units above the popout point, about the height of the bot's
                // gun, and stops at the target.
                segParams.SegmentStart.Y += 80;
                segParams.SegmentDirection = (baseDataSet.TargetPosition - segParams.SegmentStart);
                segParams.SegmentLength = segParams.SegmentDirection.Length();
                segParams.SegmentDirection.Normalize();
                segParams.SegmentEnd = segParams.SegmentStart + (segParams.SegmentDirection * segParams.SegmentLength);
                segParams.PreComputeParameters();

                DataContent.MaterialType mTest = LevelOutside.RayCast(ID, ref segParams, false);

                // The ray must hit nothing, which returns Buggy, to give sight; any material
                // between bot and target blocks the shot.
                if (mTest != DataContent.MaterialType.Buggy)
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
                // Cover and attack points are released before the state changes, so other bots can
                // claim them.
                if (baseDataSet.coverPositionAquired)
                {
                    baseDataSet.coverPositionAquired = false;

                    CoverPoints.SetOccupiedFlag(baseDataSet.coverPositionIndex, false);
                }

                baseDataSet.WaitNoSightTimer = 0;

                ToggleSelectedAttackPoint(baseDataSet);

                ExitState(allStates[(int)AIBotStates.WAIT_NO_SIGHT]);
            }
            else
            {
                baseDataSet.HaveSight = true;
            }
        }

        baseDataSet.Speed = 0;

        Vector3 vec3 = baseDataSet.TargetDirection;
        vec3.Y = 0;
        // Direction only turns toward targets at least one unit away on the ground plane; this
        // avoids normalizing a near-zero vector.
        if (vec3.LengthSquared() >= 1.0f)
        {
            // The turn rate rises with DistanceScalar and is capped at 0.5, for example
            // 0.2*0.75+0.12 = 0.27.
            float dist = (baseDataSet.DistanceScalar * 0.75f) + 0.12f;
            dist = dist > 0.5f ? 0.5f : dist;

            baseDataSet.Direction = Vector3.Lerp(baseDataSet.Direction, vec3, dist);
            baseDataSet.Direction.Normalize();
        }

        if (baseDataSet.GetCollision)
        {
            if (baseDataSet.ApplyGravity)
            {
                // Fall speed grows by 8 per second each tick and is cleared on any ground or
                // sphere contact.
                baseDataSet.GravityAccumulator += TimeUpdate * 8.0f;
                baseDataSet.Position.Y -= baseDataSet.GravityAccumulator;
            }

            bNew.Center = baseDataSet.Position;
            // The collision sphere, radius 36, sits 128 units above the feet; the offset is
            // subtracted again after resolution.
            bNew.Center.Y += 32 * 4;
            bNew.Radius = 36.0f;

            if (LevelOutside.SphereIntersect(ref bNew, ref oldPosition))
            {
                baseDataSet.GravityAccumulator = 0;

                baseDataSet.Position = bNew.Center;
                baseDataSet.Position.Y -= 32 * 4;
            }

            segParams.OnlyWalkable = true;
            segParams.SegmentDirection = -Vector3.UnitY;
            segParams.SegmentLength = 500;
            segParams.SegmentStart = baseDataSet.Position;
            segParams.SegmentStart.Y += 80;
            segParams.SegmentEnd = segParams.SegmentStart + (segParams.SegmentDirection * segParams.SegmentLength);
            segParams.PreComputeParameters();

            DataContent.MaterialType test = LevelOutside.RayCast(ID, ref segParams, false);
            // Ground found within 500 units below the point 80 up pulls the bot 80% of the way to
            // it each tick.
            if (test != DataContent.MaterialType.Buggy)
            {
                baseDataSet.GravityAccumulator = 0;
                baseDataSet.Position = Vector3.Lerp(baseDataSet.Position, segParams.hitPosition, 0.8f);
            }
        }

        //make room for others lateral
        for (int j = 0; j < baseDataSet.nNeighbors; j++)
        {
            // Each neighbor pushes the bot back along its vector, scaled by half its
            // squared-distance entry.
            baseDataSet.Position -= baseDataSet.NeighborVectorList[j] * baseDataSet.NeighborDisSqrList[j] * 0.5F;
        }
        #endregion
    }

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
