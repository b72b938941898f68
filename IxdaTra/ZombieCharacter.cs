using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// A bot of the waves: it thinks through the AI states, is drawn as one of three soldier
    /// models with its animation, falls limp when killed and fades away. In the cover waves
    /// (CloakInCover) a bot hidden in cover cloaks itself (foutValue rises), so bullets pass it by.
    /// </summary>
    public sealed class ZombieCharacter : BaseData
    {
        public const int ModelCount = 3;

        public static bool CloakInCover = false;
        /// <summary>
        /// Where the last hit test struck.
        /// </summary>
        public static Vector3 HitPosition = Vector3.Zero;
        private static Model[] models;
        private static SkinnedInstanceEffectParams[] effectParams;

        public Ragdoll RagdollController = new Ragdoll();
        public bool[] SlotFlags = new bool[2];
        public float[] PlayerDistanceSqr = new float[4];
        public Matrix[] BoneMatrices = new Matrix[] { Matrix.Identity, Matrix.Identity };
        public BoundingBox[] Bounds = new BoundingBox[2];
        public float foutValue;
        public int ModelIndex;
        public int CurrentFrameLoopCount;

        public ZombieCharacter(bool attackModel)
            : base(attackModel)
        {
            if (models == null)
            {
                LoadContent();
            }
        }

        /// <summary>
        /// Loads the three soldier models and the animation textures, once for every bot.
        /// </summary>
        private static void LoadContent()
        {
            models = new Model[ModelCount];
            effectParams = new SkinnedInstanceEffectParams[ModelCount];
            for (int i = 0; i < ModelCount; i++)
            {
                models[i] = EndGameEngine.GameAssetMgr.Load<Model>("models/characters/bot" + i);
                effectParams[i] = new SkinnedInstanceEffectParams(models[i].Meshes[0].MeshParts[0].Effect);
            }
            for (int i = 0; i < AnimationInstance.States.Length; i++)
            {
                AnimationInstance.States[i].AnimationTexture = EndGameEngine.GameAssetMgr.Load<Texture2D>("anims/clip" + i.ToString("00"));
            }
        }

        /// <summary>
        /// Dead and out of the level, with nothing claimed.
        /// </summary>
        public void Reset()
        {
            ReleasePoints();
            Health = 0.0f;
            RagdollController.IsValid = false;
            RagdollController.SetRagdoll = false;
            SlotFlags[0] = SlotFlags[1] = false;
            foutValue = 0.0f;
            Position = Vector3.Zero;
            NavMeshStart = NavMeshCount = 0;
        }

        private void ReleasePoints()
        {
            if (coverPositionAquired)
            {
                CoverPoints.SetOccupiedFlag(coverPositionIndex, false);
            }
            if (SelectedAttackPoint >= 0)
            {
                SpawnPoints.ToggleAttackPoint(SelectedAttackPoint, false);
            }
            coverPositionAquired = false;
            coverPositionRequested = false;
            CoverPoints.CancelRequest(this);
            coverPositionFailed = false;
            coverPositionIndex = -1;
            SelectedAttackPoint = -1;
        }

        /// <summary>
        /// Brings a bot placed by the wave into play: a fresh gun, one of the three models, a
        /// second to react before its first shot.
        /// </summary>
        public void Spawn()
        {
            ReleasePoints();
            Weapon.Reset();
            ModelIndex = RandGenerator.Next(0, ModelCount);
            SlotFlags[0] = SlotFlags[1] = true;
            foutValue = 0.0f;
            RagdollController.IsValid = false;
            RagdollController.SetRagdoll = false;
            CurrentAnimation = WeaponAnim.Walk;
            AnimPlayer.PlayAnimation(CurrentAnimation, true);
            AnimTexture = CurrentAnimationState.AnimationTexture;
            FireResponseTimer = -1.0f;
            PullTriggerTimer = 0.0f;
            attackRollTimer = 0.0f;
            GravityAccumulator = 0.0f;
            HaveSight = false;
            NavMeshStart = NavMeshCount = 0;
        }

        /// <summary>
        /// The bot dies: it falls limp, drops its cover and attack point and stops firing.
        /// </summary>
        public void KillZombie()
        {
            ReleasePoints();
            Health = 0.0f;
            Weapon.FireWeapon = false;
            RagdollController.SetRagdoll = true;
            CurrentAnimation = WeaponAnim.MA5D_DyingBack;
            AnimPlayer.PlayAnimation(CurrentAnimation, false);
            AnimTexture = CurrentAnimationState.AnimationTexture;
            foutValue = 0.0f;
        }

        /// <summary>
        /// A living bot runs its AI state on the updates it thinks in; a dead one lies limp and
        /// fades, leaving the level once faded. The cloak follows the bot in and out of cover.
        /// </summary>
        public void Update(float gameTime, int queue, bool think)
        {
            if (Health > 0.0f)
            {
                if (think)
                {
                    AIStateMachine.Process(this, queue);
                }
                float cloak = (CloakInCover && coverPositionAquired && !popoutFlag) ? 1.0f : 0.0f;
                foutValue = MathHelper.Lerp(foutValue, cloak, 0.1f);
            }
            else if (RagdollController.IsValid || RagdollController.SetRagdoll)
            {
                RagdollController.Step();
                foutValue += gameTime * 0.25f;
                if (foutValue >= 1.0f)
                {
                    Reset();
                }
            }
            UpdateBoundingBox(queue);
        }

        /// <summary>
        /// The box round the bot's body for this queue.
        /// </summary>
        public void UpdateBoundingBox(int id)
        {
            Bounds[id].Min = Position + new Vector3(-40.0f, 0.0f, -40.0f);
            Bounds[id].Max = Position + new Vector3(40.0f, 180.0f, 40.0f);
        }

        /// <summary>
        /// Tests a shot against the bot's head and body. The damage it does, doubled by damageScale
        /// for piercing weapons, or 0 for a miss; HitPosition gets where it struck. A body hit
        /// makes the bot flinch.
        /// </summary>
        public int ShotDamage(int player, ref Vector3 start, ref Vector3 direction, float damageScale)
        {
            Ray ray = new Ray(start, direction);
            float? head = ray.Intersects(new BoundingSphere(Position + new Vector3(0, 160, 0), 18.0f));
            if (head.HasValue)
            {
                HitPosition = start + direction * head.Value;
                return (int)(100 * damageScale);
            }
            float? body = ray.Intersects(new BoundingSphere(Position + new Vector3(0, 100, 0), 40.0f));
            if (body.HasValue)
            {
                HitPosition = start + direction * body.Value;
                CurrentAnimation = WeaponAnim.Sentry;
                FrameIndex[0] = FrameIndex[1] = 0.0f;
                AnimPlayer.PlayAnimation(CurrentAnimation, false);
                AnimTexture = CurrentAnimationState.AnimationTexture;
                return (int)(35 * damageScale);
            }
            return 0;
        }

        /// <summary>
        /// Sets up the shared effect of one of the three models for a group of bots.
        /// </summary>
        public void SetupModelEffect(PlayerBase viewer, int id, int modelIndex)
        {
            SkinnedInstanceEffectParams parameters = effectParams[modelIndex];
            parameters.SetConstants();
            parameters.matView.SetValue(viewer.mDataQueue[id].view);
            parameters.matProj.SetValue(viewer.mDataQueue[id].projection);
        }

        /// <summary>
        /// Draws the bot at its place and facing, at its animation frame.
        /// </summary>
        public void Draw(PlayerBase viewer, int id)
        {
            Matrix world = Matrix.CreateWorld(Position, Direction, Vector3.Up);
            DrawModel(id, world);
        }

        private void DrawModel(int id, Matrix world)
        {
            SkinnedInstanceEffectParams parameters = effectParams[ModelIndex];
            parameters.matSkinnedWorldTransform.SetValue(world);
            parameters.currentFrame.SetValue(FrameIndex[id]);
            parameters.vecMuzzleFlash.SetValue(Weapon.shotFired ? 1.0f : 0.0f);
            if (AnimTexture != null)
            {
                parameters.AnimationTextureMap.SetValue(AnimTexture);
            }
            Effect effect = models[ModelIndex].Meshes[0].MeshParts[0].Effect;
            effect.CurrentTechnique = parameters.AnimInstance;
            EndGameEngine.DrawModel(models[ModelIndex], effect);
        }

        /// <summary>
        /// Draws the limp body lying where the bot fell, fading as it goes.
        /// </summary>
        public void DrawRagdoll(int id, PlayerBase viewer)
        {
            SetupModelEffect(viewer, id, ModelIndex);
            Matrix world = Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateWorld(Position, Direction, Vector3.Up);
            DrawModel(id, world);
        }

        /// <summary>
        /// Draws the gun in the bot's hands.
        /// </summary>
        public void DrawWeapon(PlayerBase viewer, int id)
        {
            Matrix hand = Matrix.CreateWorld(Position + new Vector3(0, 120, 0) + Direction * 30.0f, Direction, Vector3.Up);
            Weapon.WeaponMatrix[id] = hand;
            EndGameEngine.MaterialEffectParams material = EndGameEngine.MaterialParams;
            material.matWorld.SetValue(hand);
            material.matViewProj.SetValue(viewer.mDataQueue[id].view * viewer.mDataQueue[id].projection);
            EndGameEngine.DrawModel(FPSWeaponBase.WeaponModel, EndGameEngine.MaterialEffect);
        }

        /// <summary>
        /// Draws the shimmer of a cloaked bot into the distortion pass.
        /// </summary>
        public void DrawCloak(PlayerBase viewer, int id)
        {
            if (foutValue > 0.1f)
            {
                SetupModelEffect(viewer, id, ModelIndex);
                Draw(viewer, id);
            }
        }
    }
}
