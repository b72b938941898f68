/*
 * Runs one fixed-time step of a bot's combat behaviour. On steps where the update timer trips, it
 * checks line of sight to the target with a ray cast, limited to a range that scales with the
 * weapon. With clear sight the bot either takes a random combat roll or leaves for Chase2. A bot
 * still in Combat claims an attack point and plans a nav-mesh path to it. Every step it may switch
 * to Rush at close range, then follows the route, applies gravity and collision, and turns, moves
 * and pushes away from neighbours. The saved exit and retreat positions are static, so every
 * instance shares them.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using DataContent;
using IxdaTra;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

//------------------------------------------------------------------------------------------
public sealed class CombatBotState : AIStateMachine
{
    /// <summary>
    /// Scratch values reused every step: positionIncrement is handed to the fence sphere test,
    /// positionTarget holds the current attack point or path goal, and pushAwayFences is the
    /// collision sphere.
    /// </summary>
    Vector3 positionIncrement = Vector3.Zero;
    Vector3 positionTarget = Vector3.Zero;
    BoundingSphere pushAwayFences = new BoundingSphere();

    //--------------------------------------------------------------------------------------
    public CombatBotState(AIBotStates _state)
        : base(_state)
    {

    }

    //--------------------------------------------------------------------------------------
    public static bool HasSavedExitPosition = false;
    /// <summary>
    /// Shared by every CombatBotState. Each pair is written once, by the first bot to leave for
    /// Chase2 or Rush, and nothing here resets the flags.
    /// </summary>
    public static bool HasSavedRetreatPosition = false;
    public static Vector3 SavedExitPosition = Vector3.Zero;
    public static Vector3 SavedRetreatPosition = Vector3.Zero;

    //--------------------------------------------------------------------------------------
    private void SaveExitPosition()
    {
        // The flag makes this a one-time write: later exits keep the first recorded position.
        if (!HasSavedExitPosition)
        {
            HasSavedExitPosition = true;
            SavedExitPosition = baseDataSet.Position;
        }
    }

    //--------------------------------------------------------------------------------------
    private void SaveRetreatPosition()
    {
        // Same one-time rule as SaveExitPosition, triggered when a bot leaves for Rush.
        if (!HasSavedRetreatPosition)
        {
            HasSavedRetreatPosition = true;
            SavedRetreatPosition = baseDataSet.Position;
        }
    }

    //--------------------------------------------------------------------------------------
    private void ClearAttackPoint(BaseData bot)
    {
        // A negative index means no point is held. The point is released before the index is set
        // to the -1 sentinel, so it can't stay toggled on with no owner.
        if (bot.SelectedAttackPoint >= 0)
        {
            SpawnPoints.ToggleAttackPoint(bot.SelectedAttackPoint, false);
            bot.SelectedAttackPoint = -1;
        }
    }

    //--------------------------------------------------------------------------------------
    protected override void Enter(BaseData _data)
    {
        // Entering Combat resets the no-sight timer to 3 and releases any attack point held from
        // the previous state.
        base.Enter(_data);
        _data.State = AIBotStates.Combat;

        _data.WaitNoSightTimer = 3.0f;

        ClearAttackPoint(_data);
    }

    //--------------------------------------------------------------------------------------
    protected override void Update(int queue)
    {
        bool combatAction = false;
        // Uses the engine's fixed step rather than measured time, so gravity and movement advance
        // the same amount every call.
        float elpasedTime = EndGameEngine.fFIXED_TIME_STEP;

        // Cleared before UpdateBase and the combat roll run, so a fire request from an earlier
        // step does not carry over.
        baseDataSet.Weapon.FireWeapon = false;

        baseDataSet.UpdateBase(elpasedTime, queue);

        // Compared squared against DistTargetSqr to avoid a square root. For example, a
        // MaxRangeRatio of 0.5 gives 2900 units and 8,410,000 squared.
        float maxRange = 5800.0f * (baseDataSet.Weapon.CurrentWeapon.MaxRangeRatio);

        float maxRangeSqr = maxRange * maxRange;

        // The idle animation is only restarted when it changed, so the loop isn't reset every
        // step.
        if (baseDataSet.CurrentAnimation != WeaponAnim.FPS_IdleStand)
        {
            baseDataSet.CurrentAnimation = WeaponAnim.FPS_IdleStand;

            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true); 

            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
        }

        // Sight checks and path planning run only on timer steps. Movement, gravity and collision
        // below run on every step.
        if (baseDataSet.UpdateTimerTripped)
        {
            if (baseDataSet.DistTargetSqr < maxRangeSqr)
            {
                // The ray runs from 80 units above the bot, toward the target, for the full target
                // distance. For example, TargetDirection (300,0,400) gives length 500, start
                // (0,80,0) and end (300,80,400) for a bot at the origin.
                segParams.OnlyWalkable = true;
                segParams.SegmentDirection = baseDataSet.TargetDirection;
                segParams.SegmentDirection.Normalize();

                segParams.SegmentLength = baseDataSet.TargetDirection.Length();
                segParams.SegmentStart = baseDataSet.Position;
                segParams.SegmentStart.Y += 80.0f;

                segParams.SegmentEnd = segParams.SegmentStart + segParams.SegmentDirection * segParams.SegmentLength;
                // Must follow the start and end assignments and come before RayCast.
                segParams.PreComputeParameters();

                MaterialType hitMat = LevelOutside.RayCast(queue, ref segParams);

                // No material hit means nothing walkable lies between the bot and the target.
                if (hitMat == MaterialType.None)
                {
                    baseDataSet.HaveSight = true;

                    // Within 1200 units, Next(0,100) yields 0 to 99, so values below 75 give a 75
                    // in 100 chance of a combat roll.
                    if ( baseDataSet.DistTargetSqr < (1200.0f * 1200.0f) && 
                        AIStateMachine.RandGenerator.Next(0,100) < 75)
                    {
                        combatAction = baseDataSet.CombatRoll();
                    }

                    if (!combatAction)
                    {
                        // Without a combat action the bot releases its attack point and leaves for
                        // Chase2. Its current position is recorded after the exit.
                        baseDataSet.WaitNoSightTimer = 0.0f;

                        ClearAttackPoint(baseDataSet);

                        ExitState(allStates[(int)AIBotStates.Chase2]);

                        SaveExitPosition();
                    }
                }
                else
                {
                    // With sight blocked the bot stays in Combat and keeps routing. Beyond max
                    // range HaveSight keeps its previous value.
                    baseDataSet.HaveSight = false;
                }
            }

            // A bot that just left for Chase2 takes no new attack point.
            if (!combatAction && baseDataSet.State == AIBotStates.Combat)
            {
                // The returned point's position is written into positionTarget. A negative result
                // means no point was available.
                int selectedJob = SpawnPoints.GetAttackClosestPoint(
                        ref baseDataSet.TargetPosition, ref positionTarget);

                if (selectedJob >= 0)
                {
                    if (baseDataSet.SelectedAttackPoint >= 0)
                    {
                        // The first distance is measured to the point just returned, the second to
                        // the point already held. The held point is dropped only when it lies
                        // farther from the target. If both are the same point the distances match
                        // and nothing changes.
                        Vector3 previousAttackPointDiff = baseDataSet.TargetPosition - positionTarget;
                        float oldAttackPointDist = previousAttackPointDiff.LengthSquared();

                        //get position of previous attack point selected
                        SpawnPoints.GetAttackPosition(baseDataSet.SelectedAttackPoint, ref positionTarget);

                        Vector3 newAttackPointDiff = baseDataSet.TargetPosition - positionTarget;
                        float newAttackPointDist = newAttackPointDiff.LengthSquared();

                        //if new attack point has a better distance value
                        if (newAttackPointDist > oldAttackPointDist)
                        {
                            ClearAttackPoint(baseDataSet);

                            baseDataSet.SelectedAttackPoint = selectedJob;

                            //get attack position
                            SpawnPoints.GetAttackPosition(selectedJob, ref positionTarget);
                        }
                    }
                    else
                    {
                        baseDataSet.SelectedAttackPoint = selectedJob;
                    }
                    // The chosen point is toggled on every timer step, whether it was kept or
                    // newly taken.
                    SpawnPoints.ToggleAttackPoint(baseDataSet.SelectedAttackPoint, true);
                }
                else
                {
                    // With no attack point the bot paths straight toward the target.
                    positionTarget = baseDataSet.TargetPosition;
                }

                float vDist = (baseDataSet.Position - positionTarget).LengthSquared();

                // A path is planned only beyond 256 units (65,536 squared). Closer than that the
                // route is emptied, so Speed stays 0 below.
                if (vDist > (256.0f * 256.0f))
                {
                    baseDataSet.NavMeshStart = 0;
                    // GetPath fills NavMeshRoute and returns the waypoint count. NavMeshStart is
                    // reset so walking starts at the first waypoint.
                    baseDataSet.NavMeshCount = LevelBaseMenu.NavigationMesh.GetPath(
                        ref baseDataSet.Position, ref positionTarget, BaseData.routePolys, baseDataSet.NavMeshRoute, true);
                }
                else
                {
                    baseDataSet.NavMeshStart = 0;
                    baseDataSet.NavMeshCount = 0;
                }
            }
        }

        if (!combatAction)
        {
            // This runs every step, not only on timer steps. Inside 340 units the bot switches to
            // Rush and records its retreat position once.
            if (baseDataSet.DistTargetSqr < (340.0f * 340.0f))
            {
                baseDataSet.transitionStateTimer = 0.0f;
                baseDataSet.WaitNoSightTimer = 0.0f;

                ExitState(allStates[(int)AIBotStates.Rush]);

                SaveRetreatPosition();
            }

            // Speed defaults to 0, so the bot only moves while route waypoints remain.
            baseDataSet.Speed = 0.0f;

            if (baseDataSet.NavMeshStart < baseDataSet.NavMeshCount)
            {
                // The direction is flattened so height differences don't tilt the facing. Within
                // 40 units the index advances to the next waypoint and the previous facing is
                // kept.
                Vector3 nextDirection = baseDataSet.NavMeshRoute[baseDataSet.NavMeshStart] - baseDataSet.Position;

                nextDirection.Y = 0.0f;

                if (nextDirection.LengthSquared() > (40.0f * 40.0f))
                {
                    baseDataSet.TargetPelvisDirection = nextDirection;
                    baseDataSet.TargetPelvisDirection.Normalize();
                }
                else
                {
                    baseDataSet.NavMeshStart++;
                }

                // Speed is the animation speed times 12.
                baseDataSet.Speed = baseDataSet.AnimPlayer.CurrentAnimationState.Speed * 3.0f * 4.0f;

                // The bot moves along its current facing, not straight at the waypoint. The facing
                // turns toward TargetPelvisDirection further down.
                baseDataSet.MoveDirection = baseDataSet.Direction;
            }
        }

        if (baseDataSet.GetCollision)
        {
            if (baseDataSet.ApplyGravity)
            {
                // The accumulator grows by 8 × step each step and the bot drops by the whole
                // accumulated amount, so the fall speeds up until a hit resets it to 0.
                baseDataSet.GravityAccumulator += elpasedTime * 8.0f;
                baseDataSet.Position.Y -= baseDataSet.GravityAccumulator;
            }

            //sphere test - set position
            pushAwayFences.Center = baseDataSet.Position;
            // The 36-unit sphere sits 128 above the feet. If SphereIntersect moves its centre, the
            // feet are rebuilt by subtracting the same 128.
            pushAwayFences.Center.Y += 128.0f;
            pushAwayFences.Radius = 36.0f;

            if (LevelOutside.SphereIntersect(ref pushAwayFences, ref positionIncrement))
            {
                baseDataSet.GravityAccumulator = 0;
                baseDataSet.Position = pushAwayFences.Center;
                baseDataSet.Position.Y -= 128.0f;
            }

            //plane test - set height - test collision for new level
            segParams.OnlyWalkable = true;
            // The downward ray starts 80 above the feet and is 500 long, so ground is found up to
            // 420 units below.
            segParams.SegmentDirection = -Vector3.UnitY;
            segParams.SegmentLength = 500.0f;
            segParams.SegmentStart = baseDataSet.Position;
            segParams.SegmentStart.Y += 80.0f;

            segParams.SegmentEnd = segParams.SegmentStart + segParams.SegmentDirection * segParams.SegmentLength;
            segParams.PreComputeParameters();

            MaterialType hitMat = LevelOutside.RayCast(queue, ref segParams);

            if (hitMat != MaterialType.None)
            {
                baseDataSet.GravityAccumulator = 0;
                // Lerping 0.8 toward the ground eases the height. For example, feet 10 units above
                // the hit end up 2 above after one step.
                baseDataSet.Position = Vector3.Lerp(baseDataSet.Position, segParams.hitPosition, 0.8f);
            }
        }

        // Turn rate grows with DistanceScalar and is capped at 0.5. For example, 0 gives 0.12, 0.4
        // gives 0.42, and 1 gives 0.87, capped to 0.5.
        float interpScalar = baseDataSet.DistanceScalar * 0.75f + 0.12f;
        interpScalar = (interpScalar > 0.5f) ? 0.5f : interpScalar;

        baseDataSet.Direction = Vector3.Lerp(baseDataSet.Direction,
            baseDataSet.TargetPelvisDirection, interpScalar);

        baseDataSet.Direction.Normalize();

        // Lerping 0.8 toward position + MoveDirection × Speed moves the bot 0.8 × Speed along
        // MoveDirection.
        baseDataSet.Position = Vector3.Lerp(baseDataSet.Position,
                (baseDataSet.Position + baseDataSet.MoveDirection * baseDataSet.Speed), 0.8f);

        int numNeighbors = baseDataSet.nNeighbors;

        for (int i = 0; i < numNeighbors; i++)
        {
            // Each neighbour's vector is subtracted, scaled by its NeighborDisSqrList value and
            // half. Both lists must hold at least nNeighbors entries.
            baseDataSet.Position -= baseDataSet.NeighborVectorList[i] * baseDataSet.NeighborDisSqrList[i] * 0.5f;
        }
    }
}
