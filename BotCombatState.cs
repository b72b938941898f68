/*
 * Runs one combat state for a bot on every fixed time step, and also records combat positions in
 * static fields shared by all instances. Each update picks a cover or pistol animation and, when
 * the bot's update timer trips, casts rays to the target to set HaveSight. It releases a cover
 * point that is blocked or that faces away from the target, and asks for a new one. It then either
 * rolls, exits to FIRE when close with sight, exits to WAITNOSIGHT on reaching cover, or follows
 * the nav route. After that come gravity and ground snapping, turning with or without firing, and
 * pushing apart from neighbours.
 */
using System;
using IxdaTra;
using DataContent;
using Microsoft.Xna.Framework;

public sealed class BotCombatState : AIStateMachine
{
    /// <summary>
    /// These are shared by every bot. Only the first bot to call the matching setter writes each
    /// position, and nothing in this class clears the flags.
    /// </summary>
    public static bool IsAttackMarked = false;
    public static bool IsCoverMarked = false;
    public static Vector3 AttackMarkedPosition = Vector3.Zero;
    public static Vector3 CoverMarkedPosition = Vector3.Zero;

    /// <summary>
    /// These are scratch values reused by the gravity step each update; push is handed to
    /// SphereIntersect by reference.
    /// </summary>
    Vector3 push = Vector3.Zero;
    Vector3 reposTemp = Vector3.Zero;
    BoundingSphere sphere = new BoundingSphere();

    public BotCombatState(AIBotStates state)
        : base(state)
    {
    }

    /// <summary>
    /// Stores this bot's position as the attack mark, but only if no bot has marked it yet; later
    /// calls do nothing. It is called after a successful roll and on exit to FIRE.
    /// </summary>
    void SetCoverRollPosition()
    {
        if (IsAttackMarked)
            return;
        IsAttackMarked = true;
        AttackMarkedPosition = baseDataSet.Position;
    }

    /// <summary>
    /// Does the same as SetCoverRollPosition, for the cover mark, on exit to WAITNOSIGHT.
    /// </summary>
    void SetCoverPosition()
    {
        if (IsCoverMarked)
            return;
        IsCoverMarked = true;
        CoverMarkedPosition = baseDataSet.Position;
    }

    /// <summary>
    /// A value of -1 means no attack point is held. A held point is toggled off in SpawnPoints
    /// before the index is cleared, so it can be selected again.
    /// </summary>
    void ClearAttackPoint(BaseData bot)
    {
        if (bot.SelectedAttackPoint >= 0)
        {
            SpawnPoints.ToggleAttackPoint(bot.SelectedAttackPoint, false);
            bot.SelectedAttackPoint = -1;
        }
    }

    /// <summary>
    /// Entering this state starts the bot in PopOut with the no-sight timer at 3.0, and drops any
    /// attack point from an earlier state.
    /// </summary>
    protected override void Enter(BaseData baseData)
    {
        base.Enter(baseData);
        baseData.State = AIBotStates.PopOut;
        baseData.WaitNoSightTimer = 3.0f;

        ClearAttackPoint(baseData);
    }

    protected override void Update(int queue)
    {
        bool Transition = false;
        float delta = EndGameEngine.fFIXED_TIME_STEP;
        baseDataSet.UpdateBase(delta, queue);
        float longestRange = 5800.0f * baseDataSet.Weapon.CurrentWeapon.MaxRangeRatio;
        // When cover failed, the bot loops BROWSEPISTOL unless it is already in that animation or
        // in COVERARMEDFORWARD. Otherwise it loops COVERUP unless it is already in one of the four
        // cover animations. The texture is read after PlayAnimation so that it matches the new
        // animation state.
        if (baseDataSet.coverPositionFailed 
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERARMEDFORWARD 
            && baseDataSet.CurrentAnimation != WeaponAnim.BROWSEPISTOL)
        {
            baseDataSet.CurrentAnimation = WeaponAnim.BROWSEPISTOL;
            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
        }
        else if (!baseDataSet.coverPositionFailed 
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERARMEDFORWARD 
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERLEFT 
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERRIGHT 
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERUP)
        {
            baseDataSet.CurrentAnimation = WeaponAnim.COVERUP;
            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
        }
       // Sight is tested only on frames where the update timer tripped, so HaveSight keeps its
       // last value between tests.
       if (baseDataSet.UpdateTimerTripped)
        {
            if (baseDataSet.coverPositionAquired)
            {
                // The ray starts 80 units above the pop-out position. Its length is taken before
                // Normalize, so SegmentEnd works out to exactly the target position.
                segParams.OnlyWalkable = true;
                segParams.SegmentStart = baseDataSet.popoutPosition;
                segParams.SegmentStart.Y += 80.0f;
                segParams.SegmentDirection = baseDataSet.TargetPosition - segParams.SegmentStart;
                segParams.SegmentLength = segParams.SegmentDirection.Length();
                segParams.SegmentDirection.Normalize();
                float dot = 0.0f;
                Vector3.Dot(ref segParams.SegmentDirection, ref baseDataSet.coverDirection, out dot);
                // A dot of at least 0.7 means the target is within about 45.6 degrees of the cover
                // direction. If the target lies outside that cone, the cover point is released.
                if (dot >= 0.7f)
                {
                    segParams.SegmentEnd = segParams.SegmentStart + segParams.SegmentDirection * segParams.SegmentLength;
                    segParams.PreComputeParameters();
                    MaterialType returnCode = LevelOutside.RayCast(queue, ref segParams, false);
                    // Any material hit means the line to the target is blocked. The bot loses
                    // sight and the cover point's occupied flag is cleared, so it can be requested
                    // again.
                    if (returnCode != MaterialType.NONE)
                    {
                        baseDataSet.HaveSight = false;
                        baseDataSet.coverPositionAquired = false;
                        CoverPoints.SetOccupiedFlag(baseDataSet.coverPositionIndex, false);
                    }
                    else
                    {
                        baseDataSet.HaveSight = true;
                    }
                }
                else
                {
                    baseDataSet.coverPositionAquired = false;
                    CoverPoints.SetOccupiedFlag(baseDataSet.coverPositionIndex, false);
                }
            }

            // Without cover, the same sight ray is cast from 80 units above the bot's own
            // position, and no facing test is made.
            if (baseDataSet.coverPositionFailed)
            {
                segParams.OnlyWalkable = true;
                segParams.SegmentStart = baseDataSet.Position;
                segParams.SegmentStart.Y += 80.0f;
                segParams.SegmentDirection = baseDataSet.TargetPosition - segParams.SegmentStart;
                segParams.SegmentLength = segParams.SegmentDirection.Length();
                segParams.SegmentDirection.Normalize();
                segParams.SegmentEnd = segParams.SegmentStart + segParams.SegmentDirection * segParams.SegmentLength;
                segParams.PreComputeParameters();
                MaterialType returnCode = LevelOutside.RayCast(queue, ref segParams, false);
                if (returnCode == MaterialType.NONE)
                {
                    baseDataSet.HaveSight = true;
                }
                else
                {
                    baseDataSet.HaveSight = false;
                }
            }
        }
        //check state transitions
        if (!baseDataSet.coverPositionAquired && !baseDataSet.coverPositionRequested)
        {
            // A request is made only when the bot holds no cover and has no request pending. The
            // third argument is true only while cover has not failed.
            if (CoverPoints.RequestCoverPosition(baseDataSet, false, !baseDataSet.coverPositionFailed))
            {
                baseDataSet.coverPositionRequested = true;
            }
        }

        // Rolling needs sight, a target within 1200 units (the squared distance is under
        // 1,440,000), an expired roll timer, and no armed, left or right cover animation. It also
        // needs the random draw: Next(0, 100) gives 0 to 99, so 75 of the 100 values pass.
        if (baseDataSet.HaveSight 
            && baseDataSet.DistTargetSqr < 1200.0f * 1200.0f 
            && baseDataSet.attackRollTimer <= 0.0f
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERARMEDFORWARD
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERLEFT
            && baseDataSet.CurrentAnimation != WeaponAnim.COVERRIGHT
            && RandGenerator.Next(0, 100) < 75)
        {
            Transition = baseDataSet.CombatRoll();
            if (Transition)
            {
                SetCoverRollPosition();
            }
        }

        // Speed is zeroed on every frame without a roll. Only the nav step below sets it again, so
        // the bot stands still once its route is used up.
        if (!Transition)
        {
            baseDataSet.Speed = 0.0f;
            // Within 340 units with sight, the bot gives up its cover point and switches to FIRE
            // with both timers at zero.
            if (baseDataSet.HaveSight && baseDataSet.DistTargetSqr < 340.0f * 340.0f)
            {
                baseDataSet.transitionStateTimer = 0.0f;
                if (baseDataSet.coverPositionAquired)
                {
                    baseDataSet.coverPositionAquired = false;
                    CoverPoints.SetOccupiedFlag(baseDataSet.coverPositionIndex, false);
                }
                baseDataSet.WaitNoSightTimer = 0.0f;
                ExitState(allStates[(int)ExitCalls.FIRE]);
                SetCoverRollPosition();
            }
            else
            {
                //move toward next nav mesh point
                if (baseDataSet.NavMeshStart < baseDataSet.NavMeshCount)
                {
                    Vector3 DirToVec = baseDataSet.NavMeshRoute[baseDataSet.NavMeshStart] - baseDataSet.Position;
                    DirToVec.Y = 0.0f;
                    if (DirToVec.LengthSquared() > 40.0f * 40.0f)
                    {
                        baseDataSet.TargetPelvisDirection = DirToVec;
                        baseDataSet.TargetPelvisDirection.Normalize();
                    }
                    else
                    {
                        baseDataSet.NavMeshStart++;
                    }
                    baseDataSet.Speed = baseDataSet.AnimPlayer.CurrentAnimationState.Speed * 16.0f;
                    baseDataSet.MoveDirection = baseDataSet.Direction;
                }

                //don't let him mosey too far.
                if (baseDataSet.coverPositionAquired)
                {
                    Vector3 DirToVec = baseDataSet.coverPosition - baseDataSet.Position;
                    DirToVec.Y = 0.0f;
                    if (DirToVec.LengthSquared() < 40.0f * 40.0f)
                    {
                        baseDataSet.WaitNoSightTimer = 0.0f;
                        ExitState(allStates[(int)ExitCalls.WAITNOSIGHT]);
                        SetCoverPosition();
                    }
                }
            }
        }

        //handle gravity
        if (baseDataSet.GetCollision)
        {
            //check for terrain below the bot
            if (baseDataSet.ApplyGravity)
            {
                // The fall per frame grows by delta times 8 on each frame until ground or a sphere
                // hit resets it.
                baseDataSet.GravityAccumulator += delta * 8.0f;
                baseDataSet.Position.Y -= baseDataSet.GravityAccumulator;
            }
            // The test sphere of radius 36 sits 128 units above the feet. If the call reports a
            // hit, the feet are placed 128 below the sphere's centre after the call.
            sphere.Center = baseDataSet.Position;
            sphere.Center.Y += 128.0f;
            sphere.Radius = 36.0f;
            if (LevelOutside.SphereIntersect(ref sphere, ref push))
            {
                baseDataSet.GravityAccumulator = 0.0f;
                baseDataSet.Position = sphere.Center;
                baseDataSet.Position.Y -= 128.0f;
            }
            // This casts 500 units straight down from 80 above the feet. On a walkable hit the bot
            // moves 80% of the way to the hit point each frame.
            segParams.OnlyWalkable = true;
            segParams.SegmentDirection = -Vector3.UnitY;
            segParams.SegmentLength = 500.0f;
            segParams.SegmentStart = baseDataSet.Position;
            segParams.SegmentStart.Y += 80.0f;
            segParams.SegmentEnd = segParams.SegmentStart + segParams.SegmentDirection * segParams.SegmentLength;
            segParams.PreComputeParameters();
            if (LevelOutside.RayCast(queue, ref segParams, false) != MaterialType.NONE)
            {
                baseDataSet.GravityAccumulator = 0.0f;
                baseDataSet.Position = Vector3.Lerp(baseDataSet.Position, segParams.hitPosition, 0.8f);
            }
        }

        //bot turning, lerping...
        if (!baseDataSet.coverPositionFailed)
        {
            baseDataSet.Weapon.FireWeapon = false;
            // The turn rate is DistanceScalar times 0.75 plus 0.12, capped at 0.5. For example,
            // 0.2 gives 0.27 and 1.0 gives 0.87, which is capped to 0.5. Lerping toward Position
            // plus MoveDirection times Speed at 0.8 moves the bot 0.8 times Speed per frame.
            float turnLerp = baseDataSet.DistanceScalar * 0.75f + 0.12f;
            turnLerp = turnLerp > 0.5f ? 0.5f : turnLerp;
            baseDataSet.Direction = Vector3.Lerp(baseDataSet.Direction, baseDataSet.TargetPelvisDirection, turnLerp);
            baseDataSet.Direction.Normalize();
            baseDataSet.Position = Vector3.Lerp(baseDataSet.Position, baseDataSet.Position + baseDataSet.MoveDirection * baseDataSet.Speed, 0.8f);
        }
        else
        {
            // Without cover, the bot fires only while it has sight, and it turns toward the target
            // instead of along a route.
            if (baseDataSet.HaveSight)
            {
                baseDataSet.Weapon.FireWeapon = true;
            }
            else
            {
                baseDataSet.Weapon.FireWeapon = false;
            }

            //  turning
            Vector3 dir = baseDataSet.TargetDirection;
            dir.Y = 0.0f;

            // Turning is skipped when the flat target direction has a squared length under 1,
            // which keeps a near-zero vector from being normalized. Here the turn rate is capped
            // at 0.65.
            if (dir.LengthSquared() >= 1.0f)
            {
                float turnLerp = baseDataSet.DistanceScalar * 0.75f + 0.12f;
                turnLerp = turnLerp > 0.65f ? 0.65f : turnLerp;
                baseDataSet.Direction = Vector3.Lerp(baseDataSet.Direction, dir, turnLerp);
                baseDataSet.Direction.Normalize();
            }
        }

        //bot repositioning
        for (int index = 0; index < baseDataSet.nNeighbors; index++)
        {
            // Each neighbour entry moves the bot by minus its vector times its squared-distance
            // entry times 0.5. This runs after movement and gravity, so it is the last change to
            // Position in the update.
            baseDataSet.Position -= (baseDataSet.NeighborVectorList[index] * baseDataSet.NeighborDisSqrList[index] * 0.5f);
        }
    }
}
