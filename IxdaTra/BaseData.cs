using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// A bot's data: where it is and faces, its target, weapon, animation, cover and attack point,
    /// route and timers. The bot states read and change it.
    /// </summary>
    public class BaseData
    {
        public const int MaxNeighbors = 12;
        public const int MaxRoute = 64;

        public static Random RandGenerator = new Random();
        public static List<TargetStructure> TagetsList = new List<TargetStructure>();
        public static int NumberBotInCombat = 0;
        /// <summary>
        /// Polygon buffer the route searches share.
        /// </summary>
        public static int[] routePolys = new int[256];

        public AIBotStates State = AIBotStates.WalkToCover;
        public float Health;
        public bool isAttackModel;

        public Vector3 Position = Vector3.Zero;
        public Vector3 Direction = Vector3.UnitZ;
        public Vector3 MoveDirection = Vector3.Zero;
        public Vector3 TargetPosition = Vector3.Zero;
        public Vector3 TargetDirection = Vector3.Zero;
        public Vector3 TargetPelvisDirection = Vector3.UnitZ;
        public PlayerBase TargetPlayer;
        public float DistTargetSqr = float.MaxValue;
        public float DistanceScalar;
        public bool HaveSight;
        public float Speed;

        /// <summary>
        /// Counts down to the next tripped update, when sight, cover and routes are worked out.
        /// </summary>
        public float Timer;
        public bool UpdateTimerTripped;
        public float transitionStateTimer;
        public float WaitNoSightTimer;

        public bool coverPositionAquired;
        public bool coverPositionRequested;
        public bool coverPositionFailed;
        public bool coverRePosition;
        public int coverPositionIndex = -1;
        public Vector3 coverPosition = Vector3.Zero;
        public Vector3 popoutPosition = Vector3.Zero;
        public Vector3 coverDirection = Vector3.UnitZ;
        public bool popoutFlag;
        public float popoutTimer;
        public float coverTimer;

        public int SelectedAttackPoint = -1;
        public float attackRollTimer;
        public Vector3 combatRollDirection = Vector3.Zero;

        public int NavMeshStart;
        public int NavMeshCount;
        public Vector3[] NavMeshRoute = new Vector3[MaxRoute];

        public bool GetCollision = true;
        public bool ApplyGravity = true;
        public float GravityAccumulator;

        public int nNeighbors;
        public Vector3[] NeighborVectorList = new Vector3[MaxNeighbors];
        public float[] NeighborDisSqrList = new float[MaxNeighbors];

        public BotWeapon Weapon;
        /// <summary>
        /// Seconds the bot holds its fire; FireResponseTimer counts up to 0 before the first shot.
        /// </summary>
        public float PullTriggerTimer;
        public float FireResponseTimer;

        public AnimationInstance AnimPlayer = new AnimationInstance();
        public WeaponAnim CurrentAnimation = WeaponAnim.MA5D_Idle;
        public Texture2D AnimTexture;
        public float[] FrameIndex;

        public BaseData(bool attackModel)
        {
            isAttackModel = attackModel;
            FrameIndex = AnimPlayer.FrameIndex;
            Weapon = new BotWeapon(this);
        }

        public AnimationState CurrentAnimationState
        {
            get { return AnimPlayer.CurrentAnimationState; }
        }

        /// <summary>
        /// The update every state starts with: the nearest target, the update timer, the weapon
        /// and the animation. A roll or reload that has played out ends the clip.
        /// </summary>
        public void UpdateBase(float dt, int queue)
        {
            float nearest = float.MaxValue;
            for (int i = 0; i < TagetsList.Count; i++)
            {
                float distance = (TagetsList[i].Position - Position).LengthSquared();
                if (distance < nearest)
                {
                    nearest = distance;
                    TargetPosition = TagetsList[i].Position;
                    TargetPlayer = TagetsList[i].Player;
                }
            }
            TargetDirection = TargetPosition - Position;
            DistTargetSqr = TargetDirection.LengthSquared();
            DistanceScalar = 1.0f - MathHelper.Clamp((float)Math.Sqrt(DistTargetSqr) / 5800.0f, 0.0f, 1.0f);

            Timer -= dt;
            UpdateTimerTripped = Timer <= 0.0f;
            if (UpdateTimerTripped)
            {
                Timer = 0.25f + (float)RandGenerator.NextDouble() * 0.1f;
            }
            attackRollTimer -= dt;

            Weapon.UpdateWeapon(dt, queue);

            Matrix root = Matrix.Identity;
            AnimPlayer.Update(TimeSpan.FromSeconds(dt), ref root, queue, 1.0f);
            if (AnimPlayer.Finished)
            {
                bool rolled = CurrentAnimation == WeaponAnim.Roll_Left_01 || CurrentAnimation == WeaponAnim.Roll_Right_01;
                CurrentAnimation = rolled ? WeaponAnim.Prone_Idle : WeaponAnim.MA5D_Idle;
                AnimPlayer.PlayAnimation(CurrentAnimation, true);
                AnimTexture = CurrentAnimationState.AnimationTexture;
            }
        }

        /// <summary>
        /// Fires while the bot may: not holding fire, its reaction time past and ammunition in
        /// the magazine. False when it cannot shoot.
        /// </summary>
        public bool TryPullTrigger(float dt)
        {
            PullTriggerTimer -= dt;
            FireResponseTimer += dt;
            if (PullTriggerTimer > 0.0f || Weapon.BulletsInMag <= 0)
            {
                Weapon.FireWeapon = false;
                return false;
            }
            Weapon.FireWeapon = FireResponseTimer >= 0.0f;
            return true;
        }

        /// <summary>
        /// Reloads a magazine that is not full, playing the reload clip.
        /// </summary>
        public void Reload()
        {
            if (Weapon.BulletsInMag >= Weapon.CurrentWeapon.BulletsMagMax || Weapon.IsReloading)
            {
                return;
            }
            Weapon.Reload();
            CurrentAnimation = WeaponAnim.Reload_01;
            FrameIndex[0] = FrameIndex[1] = 0.0f;
            AnimPlayer.PlayAnimation(CurrentAnimation, false);
            AnimTexture = CurrentAnimationState.AnimationTexture;
        }

        /// <summary>
        /// Rolls to one side and goes prone, when the roll timer allows; 3 to 6 seconds pass
        /// before the next roll.
        /// </summary>
        public bool CombatRoll()
        {
            if (attackRollTimer > 0.0f || State == AIBotStates.PRONE)
            {
                return false;
            }
            Vector3 right = Vector3.Cross(Direction, Vector3.Up);
            if (right.LengthSquared() > 0.0f)
            {
                right.Normalize();
            }
            bool left = RandGenerator.Next(0, 2) == 0;
            combatRollDirection = left ? -right : right;
            CurrentAnimation = left ? WeaponAnim.Roll_Left_01 : WeaponAnim.Roll_Right_01;
            FrameIndex[0] = FrameIndex[1] = 0.0f;
            AnimPlayer.PlayAnimation(CurrentAnimation, false);
            AnimTexture = CurrentAnimationState.AnimationTexture;
            attackRollTimer = (float)RandGenerator.NextDouble() * 3.0f + 3.0f;
            AIStateMachine.ChangeState(this, AIBotStates.PRONE);
            return true;
        }
    }
}
