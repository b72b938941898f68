using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// A local player: its pad, first-person camera, movement, weapons and scores. Angles holds
    /// the yaw (X) and pitch (Y) in degrees. Props and the wave controller may take over the
    /// camera, the position, the fire button or the projection through the Override flags.
    /// </summary>
    public class PlayerBase
    {
        /// <summary>
        /// The passes the level is drawn in and the player's viewport is set up for.
        /// </summary>
        public enum RenderPass
        {
            Pass0_GBuffer,
            Pass1_Shadow,
            Pass3_Object,
            Pass4_Depth,
            Pass5_Post,
            Pass7_Menu,
            Pass8_Level_Menu
        }

        public static float NearZPlane = 4.0f;
        public static float FarZPlane = 120000.0f;
        public static float FogStart = 3000.0f;
        public static float FogEnd = 3800.0f;
        public static bool AvR_Hack = false;
        public static Texture2D NadeReticleUI;
        public static Texture2D ReticleUI;
        public static Model BodyModel;

        /// <summary>
        /// Units a second the player walks, degrees a second the stick turns, seconds a dead
        /// player waits to stand up again.
        /// </summary>
        public static float MoveSpeed = 600.0f;
        public static float TurnSpeed = 160.0f;
        public static float RespawnTime = 3.0f;
        public const float EyeHeight = 170.0f;

        public PlayerIndex playerIndex;
        public bool IsValid;
        public GamePadState currentGamePadState;
        public GamePadState lastGamePadState;

        public float Health = 100.0f;
        public float DeathTimer = -1.0f;
        public Ragdoll mRagdoll = new Ragdoll();

        public Vector3 vecPosition;
        public Vector3 vecDirection = Vector3.Forward;
        public Vector3 vecFlatDirection = Vector3.Forward;
        public Vector3 Angles = Vector3.Zero;
        public PlayerStance Stance = PlayerStance.Standing;
        public float GravityAccumulator;

        public DataQueue[] mDataQueue = new DataQueue[] { new DataQueue(), new DataQueue() };
        public BoundingFrustum[] bFrustum = new BoundingFrustum[] { new BoundingFrustum(Matrix.Identity), new BoundingFrustum(Matrix.Identity) };
        public Viewport vpViewPort;
        public float AspectRatio = 16.0f / 9.0f;
        public bool IsSplitScreen;
        public bool ThirdPersonCamera;
        public bool ThermalScope;
        public bool Sighted;
        public bool[] isSighted = new bool[2];
        public Vector4 UVDisplacement = Vector4.Zero;
        public bool drawHalographicUI;

        public bool OverrideCamera;
        public bool OverrideInput;
        public bool OverridePosition;
        public bool OverrideProjection;
        public bool OverrideButtonX;
        public bool OverrideButtonTriggerRight;
        public Vector3 OverridePos;
        public Vector3 OverrideDir = Vector3.Forward;
        public Vector3 OverrideUp = Vector3.Up;
        public float ZoomOverride = MathHelper.PiOver4;
        public float zoomCamOverride = MathHelper.PiOver4;
        public float zoomCamdivisor = 2500.0f;

        public FPSWeaponBase fpsWeapon = new FPSWeaponBase();
        public WeaponType PrimaryWeapon = WeaponType.AssaultRifle;
        public WeaponType SecondaryWeapon = WeaponType.M1911;
        public WeaponType currentWeaponType = WeaponType.AssaultRifle;
        public WeaponLocks WeaponLocks = new WeaponLocks();
        public int Rank;
        public bool AimAssist = true;

        public bool TargetPraticeMessage;
        public bool AvRStartMessage;
        public bool ToggledRespawn;
        public int CurrentTargetScore;
        public int CurrentBulletsFiredCount;
        public int CurrentBulletsHitCount;
        public int CurrentRatioScore;
        public int CurrentTimeScore;

        public PlayerBase()
        {
            fpsWeapon.Owner = this;
        }

        /// <summary>
        /// Loads what players draw with before the first level needs it.
        /// </summary>
        public static void PreLoad()
        {
            NadeReticleUI = EndGameEngine.GameAssetMgr.Load<Texture2D>("hud/nadereticle");
            ReticleUI = EndGameEngine.GameAssetMgr.Load<Texture2D>("hud/reticle");
            BodyModel = EndGameEngine.GameAssetMgr.Load<Model>("models/characters/soldier");
            FPSWeaponBase.PreLoad();
        }

        /// <summary>
        /// Stops the pad's rumble and gives the player back its full health, camera, controls and
        /// standing body.
        /// </summary>
        public void Reset()
        {
            GamePad.SetVibration(playerIndex, 0, 0);
            Health = 100.0f;
            DeathTimer = -1.0f;
            mRagdoll.IsValid = false;
            mRagdoll.SetRagdoll = false;
            OverrideCamera = false;
            OverrideInput = false;
            OverridePosition = false;
            OverrideProjection = false;
            OverrideButtonX = false;
            OverrideButtonTriggerRight = false;
            Stance = PlayerStance.Standing;
            GravityAccumulator = 0.0f;
        }

        /// <summary>
        /// Makes the weapon the primary one and takes it in hand, if it is unlocked for this
        /// player in the level's match type.
        /// </summary>
        public void SetPrimaryWeapon(WeaponType weapon)
        {
            if (WeaponLocks.IsUnlocked(weapon, LevelBaseMenu.MatchMode, Rank))
            {
                PrimaryWeapon = weapon;
                currentWeaponType = weapon;
                fpsWeapon.SetWeapon(weapon);
            }
        }

        /// <summary>
        /// One game update: reads the pad, turns, moves, fires, and works out the camera matrices
        /// the render will draw this queue with. A dead player waits to stand up again.
        /// </summary>
        public virtual void Update(GameTime time, int queue)
        {
            float dt = EndGameEngine.currentTimeStep;
            lastGamePadState = currentGamePadState;
            currentGamePadState = OverrideInput ? new GamePadState() : ControllerBase.CurrentState[(int)playerIndex];

            if (Health <= 0.0f)
            {
                UpdateDeath(dt);
            }
            else
            {
                UpdateLook(dt);
                if (OverridePosition)
                {
                    vecPosition = OverridePos;
                }
                else
                {
                    UpdateMove(dt, queue);
                }
                UpdateWeapon(dt, queue);
            }
            UpdateCamera(queue);
        }

        private void UpdateDeath(float dt)
        {
            DeathTimer -= dt;
            if (DeathTimer <= 0.0f && CanRespawn())
            {
                Health = 100.0f;
                mRagdoll.IsValid = false;
                GravityAccumulator = 0.0f;
            }
        }

        protected virtual bool CanRespawn()
        {
            return true;
        }

        private void UpdateLook(float dt)
        {
            Vector2 look = currentGamePadState.ThumbSticks.Right;
            Angles.X -= look.X * TurnSpeed * dt;
            Angles.Y = MathHelper.Clamp(Angles.Y - look.Y * TurnSpeed * dt, -80.0f, 80.0f);

            Vector3 yawAxis = Vector3.UnitY;
            Matrix yaw;
            Matrix.CreateFromAxisAngle(ref yawAxis, MathHelper.ToRadians(Angles.X), out yaw);
            Vector3 flat = Vector3.Transform(Vector3.UnitX, yaw);
            Vector3 pitchAxis = Vector3.Cross(yawAxis, flat);
            vecDirection = Vector3.Transform(flat, Matrix.CreateFromAxisAngle(pitchAxis, MathHelper.ToRadians(Angles.Y)));
            vecDirection.Normalize();
            vecFlatDirection = flat;
            Stance = currentGamePadState.IsButtonDown(Buttons.B) ? PlayerStance.Kneeling : PlayerStance.Standing;
        }

        /// <summary>
        /// Walks along the ground with the left stick, falls onto the level's floor and is pushed
        /// out of its walls.
        /// </summary>
        private void UpdateMove(float dt, int queue)
        {
            Vector2 move = currentGamePadState.ThumbSticks.Left;
            Vector3 right = Vector3.Cross(vecFlatDirection, Vector3.Up);
            float speed = MoveSpeed * (Stance == PlayerStance.Kneeling ? 0.5f : 1.0f);
            vecPosition += (vecFlatDirection * move.Y + right * move.X) * speed * dt;

            GravityAccumulator += dt * 8.0f;
            vecPosition.Y -= GravityAccumulator;
            BoundingSphere body = new BoundingSphere(vecPosition - new Vector3(0, EyeHeight * 0.5f, 0), 40.0f);
            Vector3 push = Vector3.Zero;
            if (LevelOutside.SphereIntersect(ref body, ref push))
            {
                vecPosition = body.Center + new Vector3(0, EyeHeight * 0.5f, 0);
            }
            IntersectSegmentParams ground = new IntersectSegmentParams();
            ground.OnlyWalkable = true;
            ground.SegmentDirection = -Vector3.UnitY;
            ground.SegmentLength = EyeHeight * 2.0f;
            ground.SegmentStart = vecPosition + new Vector3(0, EyeHeight * 0.5f, 0);
            ground.SegmentEnd = ground.SegmentStart + ground.SegmentDirection * ground.SegmentLength;
            ground.PreComputeParameters();
            float eye = Stance == PlayerStance.Kneeling ? EyeHeight * 0.6f : EyeHeight;
            if (LevelOutside.RayCast(queue, ref ground) != MaterialType.None && ground.hitPosition.Y + eye >= vecPosition.Y)
            {
                vecPosition.Y = ground.hitPosition.Y + eye;
                GravityAccumulator = 0.0f;
            }
        }

        /// <summary>
        /// The left trigger sights the weapon, the right trigger fires it unless something else
        /// owns the trigger, Y swaps primary and secondary unless X is taken, the right shoulder
        /// swings the blade at what is in front.
        /// </summary>
        private void UpdateWeapon(float dt, int queue)
        {
            isSighted[queue] = currentGamePadState.IsButtonDown(Buttons.LeftTrigger) && !fpsWeapon.CanSightWeaponOverride;
            Sighted = isSighted[queue];
            if (!OverrideButtonX && currentGamePadState.IsButtonDown(Buttons.Y) && lastGamePadState.IsButtonUp(Buttons.Y))
            {
                WeaponType next = currentWeaponType == PrimaryWeapon ? SecondaryWeapon : PrimaryWeapon;
                currentWeaponType = next;
                fpsWeapon.SwitchWeapon(next);
            }
            if (AIBase.Owner != null && currentGamePadState.IsButtonDown(Buttons.RightShoulder) && lastGamePadState.IsButtonUp(Buttons.RightShoulder))
            {
                AIBase.Owner.OwnerPlayerAttackSword((int)playerIndex, ref vecPosition, ref vecFlatDirection);
            }
            bool fire = !OverrideButtonTriggerRight && currentGamePadState.IsButtonDown(Buttons.RightTrigger);
            fpsWeapon.Update(dt, queue, fire);
        }

        /// <summary>
        /// Fills the queue slot with this player's view, projection and frustum. An
        /// overridden camera is the wave controller's; an overridden projection its zoom.
        /// </summary>
        private void UpdateCamera(int queue)
        {
            DataQueue data = mDataQueue[queue];
            Vector3 eye = OverridePosition ? OverridePos : vecPosition;
            Vector3 direction = OverridePosition ? OverrideDir : vecDirection;
            Vector3 up = OverridePosition ? OverrideUp : Vector3.Up;
            float fieldOfView = isSighted[queue] ? MathHelper.PiOver4 * 0.6f : MathHelper.PiOver4;
            if (OverrideProjection)
            {
                fieldOfView = ZoomOverride;
            }

            if (OverrideCamera && AIBase.Owner != null)
            {
                data.view = AIBase.Owner.OwnerOverrideCamera(queue, this);
                fieldOfView = zoomCamOverride;
                Matrix inverse = Matrix.Invert(data.view);
                eye = inverse.Translation;
                direction = inverse.Forward;
                up = inverse.Up;
            }
            else
            {
                data.view = Matrix.CreateLookAt(eye, eye + direction * 1000.0f, up);
            }
            data.cameraPos = eye;
            data.cameralookAt = eye + direction * 1000.0f;
            data.cameraUp = up;
            data.projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, AspectRatio, NearZPlane, FarZPlane);
            data.status = 1;
            bFrustum[queue].Matrix = data.view * data.projection;
        }

        /// <summary>
        /// Narrows the overridden camera's field of view the farther it is from what it watches,
        /// one step for every zoomCamdivisor units, and lets the look offset settle.
        /// </summary>
        public void CameraOverRideZoom(ref Vector3 cameraPosition, ref Vector3 lookAt, ref Vector3 adjust)
        {
            float distance = Vector3.Distance(cameraPosition, lookAt);
            zoomCamOverride = MathHelper.PiOver4 / Math.Max(1.0f, distance / zoomCamdivisor);
            adjust = Vector3.Lerp(adjust, Vector3.Zero, 0.1f);
        }

        /// <summary>
        /// A shot along the ray hits the player's body, a sphere around the chest: the damage it
        /// does, or 0 for a miss.
        /// </summary>
        public int RayCast(Vector3 origin, ref Vector3 direction, ref DamegePacketType type, float scale)
        {
            BoundingSphere body = new BoundingSphere(vecPosition - new Vector3(0, EyeHeight * 0.4f, 0), 40.0f);
            Ray ray = new Ray(origin, direction);
            if (ray.Intersects(body).HasValue)
            {
                return (int)((type == DamegePacketType.Bullet ? 10 : 20) * scale);
            }
            return 0;
        }

        /// <summary>
        /// The player falls limp and loses a life; the level's owner hears of it.
        /// </summary>
        public virtual void ProcessDeath(DamegePacketType type, ref Vector3 direction)
        {
            Health = 0.0f;
            DeathTimer = RespawnTime;
            mRagdoll.SetRagdoll = true;
            if (AIBase.Owner != null)
            {
                AIBase.Owner.OwnerPlayerDeath(this);
            }
        }

        /// <summary>
        /// Runs on the physics thread: a body asked to fall limp does so.
        /// </summary>
        public void UpdateRagdoll()
        {
            mRagdoll.Step();
        }

        /// <summary>
        /// The player's part of the screen: all of it, or the top or bottom half in split screen.
        /// </summary>
        private Viewport PlayerViewport(int width, int height)
        {
            Viewport viewport = EndGameEngine.DefualtViewport;
            viewport.X = 0;
            viewport.Y = 0;
            viewport.Width = width;
            viewport.Height = height;
            if (IsSplitScreen)
            {
                viewport.Height = height / 2;
                viewport.Y = ((int)playerIndex % 2) * viewport.Height;
            }
            return viewport;
        }

        public void SetViewPortTestCoOp(RenderPass pass, int queue)
        {
            vpViewPort = PlayerViewport(EndGameEngine.GameSettings.RenderTargetSizeX, EndGameEngine.GameSettings.RenderTargetSizeY);
            AspectRatio = vpViewPort.AspectRatio;
            EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = vpViewPort;
        }

        /// <summary>
        /// As SetViewPortTestCoOp, at the G-buffer's size for the G-buffer and level-menu passes.
        /// </summary>
        public void SetViewPortForPass(RenderPass pass, int queue)
        {
            if (pass == RenderPass.Pass0_GBuffer || pass == RenderPass.Pass8_Level_Menu)
            {
                vpViewPort = PlayerViewport(EndGameEngine.GameSettings.GBufferSizeX, EndGameEngine.GameSettings.GBufferSizeY);
                EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = vpViewPort;
            }
            else
            {
                SetViewPortTestCoOp(pass, queue);
            }
        }

        /// <summary>
        /// Draws this player's body as another player sees it.
        /// </summary>
        public void DrawPlayer(int queue, PlayerBase viewer)
        {
            Matrix world = Matrix.CreateRotationY(MathHelper.ToRadians(Angles.X)) * Matrix.CreateTranslation(vecPosition - new Vector3(0, EyeHeight, 0));
            DrawBody(queue, viewer, world);
        }

        /// <summary>
        /// Draws the limp body lying where the player fell.
        /// </summary>
        public void DrawRagdoll(int queue, PlayerBase viewer)
        {
            Matrix world = Matrix.CreateRotationX(-MathHelper.PiOver2) * Matrix.CreateRotationY(MathHelper.ToRadians(Angles.X))
                * Matrix.CreateTranslation(vecPosition - new Vector3(0, EyeHeight - 20.0f, 0));
            DrawBody(queue, viewer, world);
        }

        private static void DrawBody(int queue, PlayerBase viewer, Matrix world)
        {
            EndGameEngine.MaterialEffectParams material = EndGameEngine.MaterialParams;
            material.matWorld.SetValue(world);
            material.matViewProj.SetValue(viewer.mDataQueue[queue].view * viewer.mDataQueue[queue].projection);
            EndGameEngine.DrawModel(BodyModel, EndGameEngine.MaterialEffect);
        }

        /// <summary>
        /// Draws the weapon in the player's hands.
        /// </summary>
        public void Draw(int queue)
        {
            fpsWeapon.DrawPlayerWeapon(queue, this, this, fpsWeapon.HandMatrix(this, queue), Vector2.Zero);
        }

        public void DrawMuzzleFlash(int queue)
        {
            fpsWeapon.DrawMuzzleFlash(queue, this);
        }

        /// <summary>
        /// The scope's dark edge while sighting.
        /// </summary>
        public void DrawPostLens(int queue)
        {
            if (!isSighted[queue])
            {
                return;
            }
            Menu.spriteBatch.Begin();
            Rectangle bounds = vpViewPort.Bounds;
            int edge = bounds.Width / 6;
            Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, new Rectangle(0, 0, edge, bounds.Height), Color.Black * 0.6f);
            Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, new Rectangle(bounds.Width - edge, 0, edge, bounds.Height), Color.Black * 0.6f);
            Menu.spriteBatch.End();
        }

        /// <summary>
        /// The crosshair in the middle of the player's view.
        /// </summary>
        public void DrawReticle(float aspect, PlayerBase player)
        {
            Rectangle bounds = player.vpViewPort.Bounds;
            int size = (int)(32 * Math.Max(aspect, 1.0f) * 0.75f);
            Menu.spriteBatch.Begin();
            Menu.spriteBatch.Draw(ReticleUI, new Rectangle(bounds.Center.X - size / 2, bounds.Center.Y - size / 2, size, size), Color.White);
            Menu.spriteBatch.End();
        }

        /// <summary>
        /// Puts this player's best target score on the leaderboard under their gamer tag and saves
        /// the leaderboard.
        /// </summary>
        public void SavePlayerStatistics()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
            string name = gamer != null ? gamer.Gamertag : "Player" + ((int)playerIndex + 1);
            Storage.SetLeaderboardScore(name, CurrentTargetScore);
            Storage.SaveMyLeaderboardFile(Storage.MyLeaderboardName);
        }
    }
}
