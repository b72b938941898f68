/*
 * Runs one bot while it holds a cover point. Enter resets the bot's cover timers. Each fixed-step
 * Update then moves the bot between its cover spot and its popout spot, tests line of sight to the
 * target from the popout spot, and leaves for the charge or attack-cover state when the target
 * comes close or sight is lost. Cover is granted and released through CoverPoints, and the bot's
 * occupied flag is cleared before either exit. After the behaviour logic, every Update zeroes
 * speed, turns the bot toward its target, settles it on the ground and pushes it away from
 * neighbours.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using IxdaTra;
using DataContent;
#endregion

/// -------------------------------------------------------------------------------------
/// <summary>
/// AI State for when the AI is taking cover
/// </summary>
/// -------------------------------------------------------------------------------------
public sealed class BotCoverState : AIStateMachine
{
    public BotCoverState(AIBotStates state)
        : base(state)
    {
    }
    
    /// <summary>
    /// Static, so shared by every bot in this state. No code in this class sets the flags back to
    /// false, so once true the matching saved position keeps the first value recorded.
    /// </summary>
    public static bool coverPositionSaved = false;
    public static bool popoutPositionSaved = false;
    public static Vector3 savedCoverPosition = Vector3.Zero;
    public static Vector3 savedPopoutPosition = Vector3.Zero;

    #region Private Variables

    /// <summary>
    /// Scratch vector used for the left/right popout test. It is also passed by ref to
    /// SphereIntersect, which may overwrite it.
    /// </summary>
    Vector3 sideVector = Vector3.Zero;
    /// <summary>
    /// Reused each update as the collision probe sphere around the bot's upper body.
    /// </summary>
    BoundingSphere coverSphere = new BoundingSphere();

    #endregion

    #region Private Methods

    /// <summary>
    /// Releases the spawn attack point the bot has reserved. The value -1 means none is held, so
    /// the guard keeps a bot without a reservation from toggling an index.
    /// </summary>
    private void ClearAttackPoint(BaseData pBase)
    {
        if (pBase.SelectedAttackPoint >= 0)
        {
            SpawnPoints.ToggleAttackPoint(pBase.SelectedAttackPoint, false);
            pBase.SelectedAttackPoint = -1;
        }
    }

    #endregion

    #region Protected Methods

    protected override void Enter(BaseData pBase)
    {
        base.Enter(pBase);
        pBase.State = AIBotStates.COVER_POINT;

        pBase.WaitNoSightTimer = 3.0f;
        // Starts the decision timer at a random value in (-8, 0]. Update acts once the timer
        // passes 5, so the first reposition-or-leave decision comes 5 to 13 seconds after
        // entering. For example, NextDouble 0.5 gives -4, which reaches 5 after 9 seconds.
        pBase.transitionStateTimer = (float)AIStateMachine.RandGenerator.NextDouble() * -8.0f;
        pBase.coverRePosition = false;
        // A zero cover timer makes the bot pop out on the first step it comes within 30 units of
        // its cover spot, because the decrement drives the timer negative straight away.
        pBase.coverTimer = 0.0f;
        pBase.popoutFlag = false;
    }

    protected override void Update(int queue)
    {
        bool switchedState = false;
        // Every update advances by the engine's fixed step, not by real frame time.
        float elapsedTime = EndGameEngine.fFIXED_TIME_STEP;
        Vector3 offset;
        float fDot;

        baseDataSet.transitionStateTimer += elapsedTime;

        baseDataSet.UpdateBase(elapsedTime, queue);

        float weaponMaxRange = 5800.0f * baseDataSet.Weapon.CurrentWeapon.MaxRangeRatio;

        // While Sentry plays, all cover logic is skipped. The else-if branch further down waits
        // for its last impact frame before returning to Walk.
        if (baseDataSet.CurrentAnimation != WeaponAnim.Sentry)
        {
            // Any animation other than the two cover idles or Walk is replaced with looping Walk.
            // The texture is refreshed to match the new animation state.
            if (baseDataSet.CurrentAnimation != WeaponAnim.COVER_IDLE_L &&
                baseDataSet.CurrentAnimation != WeaponAnim.COVER_IDLE_R &&
                baseDataSet.CurrentAnimation != WeaponAnim.Walk)
            {
                baseDataSet.CurrentAnimation = WeaponAnim.Walk;
                baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
                baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
            }


            //-----------------------------------------------------------------------
            if (baseDataSet.UpdateTimerTripped && baseDataSet.coverPositionAquired)
            {
                // The sight test runs only when the bot's update timer trips, so HaveSight keeps
                // its last value in between. It starts false and becomes true only if both tests
                // below pass. The ray starts 80 units above the popout spot and goes to the
                // target.
                segParams.OnlyWalkable = true;
                baseDataSet.HaveSight = false;
                segParams.SegmentStart = baseDataSet.popoutPosition;
                segParams.SegmentStart.Y += 80.0f;
                segParams.SegmentDirection = baseDataSet.TargetPosition - segParams.SegmentStart;
                segParams.SegmentLength = segParams.SegmentDirection.Length();
                segParams.SegmentDirection.Normalize();

                fDot = 0.0f;
                // A dot product of at least 0.7 means the target lies within roughly 45 degrees of
                // the cover's facing. Only then is the ray cast.
                Vector3.Dot(ref segParams.SegmentDirection, ref baseDataSet.coverDirection, out fDot);
                if (fDot >= 0.7f)
                {
                    segParams.SegmentEnd = segParams.SegmentStart + (segParams.SegmentDirection * segParams.SegmentLength);
                    segParams.PreComputeParameters();
                    MaterialType material = LevelOutside.RayCast(queue, ref segParams, false);
                    // Empty means the segment hit nothing, so the path to the target is clear.
                    if (material == MaterialType.Empty)
                    {
                        baseDataSet.HaveSight = true;
                    }
                }
            }
            //-----------------------------------------------------------------------
            if (baseDataSet.DistTargetSqr < (340.0f * 340.0f))
            {
                // Reached when the target is within 340 units (squared distance below 115600). The
                // bot frees its cover point and switches to CHARGE. Setting switchedState stops
                // the timer branch below from also exiting in the same update.
                baseDataSet.transitionStateTimer = 0;
                baseDataSet.coverPositionAquired = false;
                CoverPoints.SetOccupiedFlag(baseDataSet.coverPositionIndex, false);
                baseDataSet.WaitNoSightTimer = 0.0f;
                this.ExitState(allStates[(int)AIBotStates.CHARGE]);
                switchedState = true;
                // Records the bot's position only if no bot has saved one yet.
                SaveFirstCoverPosition();
            }
            //-----------------------------------------------------------------------
            if (false == switchedState && baseDataSet.transitionStateTimer > 5.0f)
            {
                // Rerolls the timer into (-8, 0], so the next decision comes 5 to 13 seconds
                // later.
                baseDataSet.transitionStateTimer = (float)AIStateMachine.RandGenerator.NextDouble() * -8.0f;
                if (false == baseDataSet.HaveSight)
                {
                    // With no sight from the popout spot, the bot gives up its cover and goes to
                    // ATTACK_COVER. Its attack roll timer is set to a random 3 to 6 seconds.
                    baseDataSet.coverPositionAquired = false;
                    CoverPoints.SetOccupiedFlag(baseDataSet.coverPositionIndex, false);
                    baseDataSet.WaitNoSightTimer = 0.0f;
                    baseDataSet.attackRollTimer = ((float)AIStateMachine.RandGenerator.NextDouble() * 3.0f) + 3.0f;
                    this.ExitState(allStates[(int)AIBotStates.ATTACK_COVER]);
                    SaveFirstCoverPosition();
                }
                else
                {
                    // The bot still has sight, so it asks for another cover point that faces the
                    // target. Because coverRePosition is set, CoverPoints.Update skips the bot's
                    // current index, and the bot keeps its current cover until a new one is
                    // granted. If an ask is already queued, the call returns false and nothing new
                    // is queued.
                    baseDataSet.coverRePosition = true;
                    CoverPoints.RequestCoverPosition(baseDataSet, true, true);
                }
            }
            //-----------------------------------------------------------------------
            if (baseDataSet.coverPositionAquired)
            {
                if (baseDataSet.popoutFlag)
                {
                    // SmoothStep with amount 0.2 moves X and Z by 0.104 of the remaining gap each
                    // step (3·0.2² − 2·0.2³). Y is left to the ground code further down.
                    baseDataSet.Position.X = MathHelper.SmoothStep(baseDataSet.Position.X, baseDataSet.popoutPosition.X, 0.2f);
                    baseDataSet.Position.Z = MathHelper.SmoothStep(baseDataSet.Position.Z, baseDataSet.popoutPosition.Z, 0.2f);
                    offset = (baseDataSet.popoutPosition - baseDataSet.Position);
                    offset.Y = 0.0f;
                    if (offset.LengthSquared() < (60.0f * 60.0f))
                    {
                        // Within 60 units of the popout spot, the popout timer counts down. While
                        // it stays positive, an attack model keeps firing, and a failed trigger
                        // pull ends the popout early.
                        baseDataSet.popoutTimer -= elapsedTime;
                        if (baseDataSet.popoutTimer > 0)
                        {
                            if (true == baseDataSet.isAttackModel)
                            {
                                if (false == baseDataSet.TryPullTrigger(elapsedTime))
                                {
                                    baseDataSet.popoutTimer = 0.0f;
                                }
                            }
                        }
                        else
                        {
                            // When the timer runs out, the bot picks its side. Direction × Up
                            // points to the bot's right, so a positive dot product with the offset
                            // toward the popout spot selects COVER_RIGHT. A new popout timer of 3
                            // to 7 seconds is set, and clearing popoutFlag sends the bot back to
                            // cover.
                            sideVector = Vector3.Cross(baseDataSet.Direction, Vector3.Up);
                            if (Vector3.Dot(sideVector, offset) > 0)
                            {
                                baseDataSet.CurrentAnimation = WeaponAnim.COVER_RIGHT;
                            }
                            else
                            {
                                baseDataSet.CurrentAnimation = WeaponAnim.COVER_LEFT;
                            }
                            baseDataSet.FrameIndex[0] = 2.0f;
                            baseDataSet.FrameIndex[1] = 2.0f;
                            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
                            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
                            baseDataSet.popoutTimer = ((float)AIStateMachine.RandGenerator.NextDouble() * 4.0f) + 3.0f;
                            baseDataSet.popoutFlag = false;
                        }
                    }
                }
                else
                {
                    // In cover the weapon stops firing. The bot eases toward its cover spot at
                    // 0.028 of the gap per step (SmoothStep amount 0.1).
                    baseDataSet.Weapon.FireWeapon = false;

                    baseDataSet.Position.X = MathHelper.SmoothStep(baseDataSet.Position.X, baseDataSet.coverPosition.X, 0.1f);
                    baseDataSet.Position.Z = MathHelper.SmoothStep(baseDataSet.Position.Z, baseDataSet.coverPosition.Z, 0.1f);
                    offset = (baseDataSet.coverPosition - baseDataSet.Position);
                    offset.Y = 0.0f;
                    if (offset.LengthSquared() < (30.0f * 30.0f))
                    {
                        // While the cover timer stays positive and the bot is within 30 units of
                        // its spot, it reloads and releases any reserved attack point.
                        baseDataSet.coverTimer -= elapsedTime;
                        if (baseDataSet.coverTimer > 0)
                        {
                            baseDataSet.Reload();
                            ClearAttackPoint(baseDataSet);
                        }
                        else
                        {
                            // The side test here uses the target direction rather than the facing.
                            // The next stay in cover lasts a random 3 to 6 seconds.
                            sideVector = Vector3.Cross(baseDataSet.TargetDirection, Vector3.Up);
                            if (Vector3.Dot(sideVector, offset) > 0)
                            {
                                baseDataSet.CurrentAnimation = WeaponAnim.COVER_RIGHT;
                            }
                            else
                            {
                                baseDataSet.CurrentAnimation = WeaponAnim.COVER_LEFT;
                            }
                            baseDataSet.FrameIndex[0] = 2.0f;
                            baseDataSet.FrameIndex[1] = 2.0f;
                            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
                            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
                            baseDataSet.coverTimer = ((float)AIStateMachine.RandGenerator.NextDouble() * 3.0f) + 3.0f;
                            baseDataSet.popoutFlag = true;
                            // Records the bot's position at the first popout of any bot.
                            SaveFirstPopoutPosition();
                        }
                    }

                }
            }
            //-----------------------------------------------------------------------
        }//Weapon Anim check
        else if (baseDataSet.FrameIndex[0] >= (float)(((int)Constants.IMPACT_FRAMES_PER_ANIMATION - 1)))
        {
            // Sentry has reached its last impact frame, so the bot returns to Walk.
            baseDataSet.CurrentAnimation = WeaponAnim.Walk;
            baseDataSet.AnimPlayer.PlayAnimation(baseDataSet.CurrentAnimation, true);
            baseDataSet.AnimTexture = baseDataSet.CurrentAnimationState.AnimationTexture;
        }
        //stop movement
        baseDataSet.Speed = 0.0f;
        //-----------------------------------------------------------------------
        if (baseDataSet.TargetDirection.LengthSquared() >= 1.0f)
        {
            // The turn rate grows with DistanceScalar and is capped at 0.5. For example, 0.2 gives
            // 0.27, while 0.6 gives 0.57, which is capped to 0.5. The result is renormalised
            // because a lerp between unit vectors is shorter than unit length.
            float turnLerp = (baseDataSet.DistanceScalar * 0.75f) + 0.12f;
            turnLerp = turnLerp > 0.5f ? 0.5f : turnLerp;
            baseDataSet.Direction = Vector3.Lerp(baseDataSet.Direction, baseDataSet.TargetDirection, turnLerp);
            baseDataSet.Direction.Normalize();
        }
        //-----------------------------------------------------------------------
        //collision
        //gravity
        if (baseDataSet.GetCollision)
        {
            if (baseDataSet.ApplyGravity)
            {
                // The accumulator grows by 8 × step each update and is subtracted from height each
                // update, so the fall speeds up until a contact resets it.
                baseDataSet.GravityAccumulator += elapsedTime * 8.0f;
                baseDataSet.Position.Y -= baseDataSet.GravityAccumulator;
            }

            //sphere intersect
            coverSphere.Center = baseDataSet.Position;
            coverSphere.Center.Y += 128.0f;
            coverSphere.Radius = 36.0f;
            // The probe sphere sits 128 units up with radius 36. On contact, the bot takes the
            // sphere centre as adjusted by SphereIntersect, minus the same 128-unit offset.
            if (LevelOutside.SphereIntersect(ref coverSphere, ref sideVector))
            {
                baseDataSet.GravityAccumulator = 0.0f;
                baseDataSet.Position = coverSphere.Center;
                baseDataSet.Position.Y -= 128.0f;
            }

            //ray cast
            segParams.OnlyWalkable = true;
            // A 500-unit downward ray from 80 units above the feet finds the floor.
            segParams.SegmentDirection = -Vector3.UnitY;
            segParams.SegmentLength = 500;

            segParams.SegmentStart = baseDataSet.Position;
            segParams.SegmentStart.Y += 80.0f;

            segParams.SegmentEnd = segParams.SegmentStart + (segParams.SegmentDirection * segParams.SegmentLength);
            segParams.PreComputeParameters();
            MaterialType material = LevelOutside.RayCast(queue, ref segParams, false);

            if (material != MaterialType.Empty)
            {
                baseDataSet.GravityAccumulator = 0.0f;
                // The bot moves 80% of the way to the hit point each step. For example, a floor 10
                // units below is reached to within 2 units.
                baseDataSet.Position = Vector3.Lerp(baseDataSet.Position, segParams.hitPosition, 0.8f);
            }
        }
        //-----------------------------------------------------------------------
        //object avoidance
        for (int i = 0; i < baseDataSet.nNeighbors; i++)
        {
            // Each neighbour's vector, scaled by its value in NeighborDisSqrList and by 0.5, is
            // subtracted from the position.
            baseDataSet.Position -= (baseDataSet.NeighborVectorList[i] * baseDataSet.NeighborDisSqrList[i] * 0.5f);
        }
    }

    /// <summary>
    /// The static flag makes only the first call across all bots record a position.
    /// </summary>
    private void SaveFirstCoverPosition()
    {
        if (coverPositionSaved == false)
        {
            coverPositionSaved = true;
            savedCoverPosition = baseDataSet.Position;
        }
    }
    private void SaveFirstPopoutPosition()
    {
        if (popoutPositionSaved == false)
        {
            popoutPositionSaved = true;
            savedPopoutPosition = baseDataSet.Position;
        }
    }
    #endregion
}
