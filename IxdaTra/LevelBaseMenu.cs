using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Base of a level: its players, its load (a thread runs the level's LoadContent while the
    /// loading screen shows), its update thread (which fills one of two data queue slots while
    /// the render draws the other), its render targets and the deferred light pass's effect. The
    /// level's statics are shared with the menus, which draw over it.
    /// </summary>
    public abstract class LevelBaseMenu : Menu
    {
        public const int MaxNetPlayers = 8;

        /// <summary>
        /// Steps the level's LoadContent counts through; the loading bar is full at this many.
        /// </summary>
        public const int LoadSteps = 10;

        public static PlayerBase[] Players = new PlayerBase[] { new PlayerBaseState(), new PlayerBaseState(), new PlayerBaseState(), new PlayerBaseState() };
        public static NetPlayer[] NetPlayers = new NetPlayer[MaxNetPlayers];
        public static GameMode gameMode = GameMode.CAMPAIGN;
        /// <summary>
        /// The match type weapon locks are read for in this level.
        /// </summary>
        public static NetGameMode MatchMode = NetGameMode.FireFight;
        public static MenuInputReader InputUpdate = new MenuInputReader();
        public static dtStatNavMesh NavigationMesh = new dtStatNavMesh();
        public static PointLightManager PointLights = new PointLightManager();
        public static volatile LevelLoadState LoadState = LevelLoadState.LevelLoading;
        public static volatile bool UpdateThreadRunning = false;
        public static volatile bool ThreadMenuRunning = false;
        public static volatile bool ThreadRunning = false;
        public static bool FPSCameraActive = false;
        public static bool GenericPause = false;
        public static bool ExitLevel = false;
        public static bool returnQuickMatch = false;

        public static Texture2D texBlack;
        public static Texture2D texWhite;
        public static Texture2D texBrown;
        public static TextureCube EnvMap;
        public static VertexBuffer postVertexBuffer;

        public static float debugElapsedSecounds;
        public static int debugUpdateCounter;
        public static int debugUpdateFPS;
        public static int debugDrawCounter;
        public static int debugDrawFPS;
        public static int debugIdleUpdateCounter;
        public static int debugPhysicsCounter;

        /// <summary>
        /// The two slots of the data queue: status is 1 once the update thread has filled a slot,
        /// 0 once the render has drawn it.
        /// </summary>
        public static int[] DataQueueStatus = new int[2];
        public static int DataQueueRender = 0;
        public static int DataQueueUpdate = 0;

        public DataQueue[] mDataQueue;
        public PhysicsBase physBase = new PhysicsBase();
        public volatile bool LoadContentEnabled = false;
        public volatile int LoadProgressCounter = 0;
        public volatile bool SkipCreditsEnabled = false;
        public Viewport viewport;
        public float aspectRatio = 16.0f / 9.0f;
        public GraphicsDevice gdLoadScreen;
        public GameTime loadStartTime;
        public Texture2D backgraoundTexture;
        public float PhysicsThreadTimer;
        private float loadScreenTime;

        public RenderTarget2D NormalRenderTarget;
        public RenderTarget2D DiffuseRenderTarget;
        public RenderTarget2D DepthRenderTarget;
        public RenderTarget2D MaterialRenderTarget;
        public RenderTarget2D compositeRenderTarget;
        public RenderTarget2D shadowRenderTarget;
        public RenderTargetBinding[] RenderTargetBindings;

        public Effect EffectDirectionalLight;
        public EffectTechnique T_DirectLight;
        public EffectParameter vecEyePosition;
        public EffectParameter vecDirectLightPosition;
        public EffectParameter vecDirectLightColor;
        public EffectParameter vecAmbientColor;
        public EffectParameter matViewProj;
        public EffectParameter matInvViewProj;
        public EffectParameter matInvView;
        public EffectParameter matInvProj;
        public EffectParameter NormalTexture;
        public EffectParameter DiffuseTexture;
        public EffectParameter DepthTexture;
        public EffectParameter MaterialsTexture;
        public EffectParameter EnvMap0;
        public EffectParameter vecFrustumCorners;

        public LevelBaseMenu(GameMenus type)
            : base(type)
        {
        }

        /// <summary>
        /// Makes the plain-colour textures the menus and HUD fill boxes with.
        /// </summary>
        public static void LoadStatics(GraphicsDevice device)
        {
            texBlack = PlainTexture(device, Color.Black);
            texWhite = PlainTexture(device, Color.White);
            texBrown = PlainTexture(device, new Color(92, 46, 22));
        }

        private static Texture2D PlainTexture(GraphicsDevice device, Color color)
        {
            Texture2D texture = new Texture2D(device, 1, 1);
            texture.SetData(new Color[] { color });
            return texture;
        }

        /// <summary>
        /// True while something holds the level still, such as a card waiting for the player.
        /// </summary>
        public static bool IsPaused()
        {
            return GenericPause;
        }

        /// <summary>
        /// Gives each pad its player: the controlling pad and every pad with a signed-in gamer
        /// play, the others sit out.
        /// </summary>
        public static void LoadPlayers()
        {
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex index = (PlayerIndex)i;
                Players[i].playerIndex = index;
                Players[i].IsValid = (EndGameEngine.controllingPlayer.HasValue && EndGameEngine.controllingPlayer.Value == index)
                    || Gamer.SignedInGamers[index] != null;
            }
        }

        /// <summary>
        /// Frees every remote player slot.
        /// </summary>
        public static void ResetNetPlayers()
        {
            for (int i = 0; i < MaxNetPlayers; i++)
            {
                NetPlayers[i].Used = false;
                NetPlayers[i].Player = null;
            }
        }

        /// <summary>
        /// Resets the level and starts loading its assets, unless they are loading or loaded.
        /// </summary>
        public void ResetReloadAssets()
        {
            LevelOutside.Reset();
            LoadPlayers();
            MakeActive(EndGameEngine.menuMgr);
        }

        /// <summary>
        /// What every level needs, loaded once: the menus' content, the loading screen's
        /// background, and once the level loads, the full-screen quad and the light pass effect.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            if (backgraoundTexture == null)
            {
                backgraoundTexture = EndGameEngine.GameAssetMgr.Load<Texture2D>("menus/loadScreenBlank");
            }
            if (!LoadContentEnabled || EffectDirectionalLight != null)
            {
                return;
            }
            VertexPositionTexture[] quad = new VertexPositionTexture[]
            {
                new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 1))
            };
            postVertexBuffer = new VertexBuffer(EndGameEngine.GraphicMgr.GraphicsDevice, typeof(VertexPositionTexture), 4, BufferUsage.WriteOnly);
            postVertexBuffer.SetData(quad);

            EffectDirectionalLight = EndGameEngine.GameAssetMgr.Load<Effect>("effects/directionallight");
            T_DirectLight = EffectDirectionalLight.Techniques["T_DirectLight"];
            vecEyePosition = EffectDirectionalLight.Parameters["vecEyePosition"];
            vecDirectLightPosition = EffectDirectionalLight.Parameters["vecDirectLightPosition"];
            vecDirectLightColor = EffectDirectionalLight.Parameters["vecDirectLightColor"];
            vecAmbientColor = EffectDirectionalLight.Parameters["vecAmbientColor"];
            matViewProj = EffectDirectionalLight.Parameters["matViewProj"];
            matInvViewProj = EffectDirectionalLight.Parameters["matInvViewProj"];
            matInvView = EffectDirectionalLight.Parameters["matInvView"];
            matInvProj = EffectDirectionalLight.Parameters["matInvProj"];
            NormalTexture = EffectDirectionalLight.Parameters["NormalTexture"];
            DiffuseTexture = EffectDirectionalLight.Parameters["DiffuseTexture"];
            DepthTexture = EffectDirectionalLight.Parameters["DepthTexture"];
            MaterialsTexture = EffectDirectionalLight.Parameters["MaterialsTexture"];
            EnvMap0 = EffectDirectionalLight.Parameters["EnvMap0"];
            vecFrustumCorners = EffectDirectionalLight.Parameters["vecFrustumCorners"];
        }

        /// <summary>
        /// The G-buffer (normals, colour, depth, materials) at the G-buffer's size, the composite
        /// the lit scene is drawn into, and the shadow map.
        /// </summary>
        public void LoadRenderTargets()
        {
            GraphicsDevice device = EndGameEngine.GraphicMgr.GraphicsDevice;
            int width = EndGameEngine.GameSettings.GBufferSizeX;
            int height = EndGameEngine.GameSettings.GBufferSizeY;
            NormalRenderTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            DiffuseRenderTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            DepthRenderTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Vector4, DepthFormat.None);
            MaterialRenderTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.None);
            RenderTargetBindings = new RenderTargetBinding[]
            {
                new RenderTargetBinding(NormalRenderTarget), new RenderTargetBinding(DiffuseRenderTarget),
                new RenderTargetBinding(DepthRenderTarget), new RenderTargetBinding(MaterialRenderTarget)
            };
            compositeRenderTarget = new RenderTarget2D(device, EndGameEngine.GameSettings.RenderTargetSizeX, EndGameEngine.GameSettings.RenderTargetSizeY,
                false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            shadowRenderTarget = new RenderTarget2D(device, 1024, 1024, false, SurfaceFormat.Color, DepthFormat.Depth24);
        }

        /// <summary>
        /// Shows the last lit scene again on the back buffer.
        /// </summary>
        public void PresentRenderTarget()
        {
            GraphicsDevice device = EndGameEngine.GraphicMgr.GraphicsDevice;
            device.SetRenderTarget(null);
            device.Viewport = EndGameEngine.DefualtViewport;
            if (compositeRenderTarget == null)
            {
                return;
            }
            Menu.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            Menu.spriteBatch.Draw(compositeRenderTarget, EndGameEngine.DefualtViewport.Bounds, Color.White);
            Menu.spriteBatch.End();
        }

        /// <summary>
        /// The load thread: runs the level's LoadContent, which ends by marking the level ready.
        /// </summary>
        public void UpdateLoadThread()
        {
            LoadProgressCounter = 0;
            LoadContent();
        }

        /// <summary>
        /// Runs on the main thread while the loading screen shows: times the screen's animation.
        /// </summary>
        public void UpdateLoad(GameTime time)
        {
            loadScreenTime += (float)time.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// The loading screen: its background, "Loading" with a dot for each half second, a bar
        /// of the load's progress, and once loaded, the prompt to go on.
        /// </summary>
        public void DrawLoadingMessage(GameTime time, int queue)
        {
            Viewport view = EndGameEngine.DefualtViewport;
            EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = view;
            Rectangle safe = view.TitleSafeArea;
            string text = "Loading";
            for (int i = 0; i < ((int)(loadScreenTime * 2.0f)) % 4; i++)
            {
                text += ".";
            }
            if (SkipCreditsEnabled)
            {
                text = "Press Back to continue";
            }
            float progress = Math.Min(1.0f, LoadProgressCounter / (float)LoadSteps);

            Menu.spriteBatch.Begin();
            Menu.spriteBatch.Draw(backgraoundTexture, view.Bounds, Color.White);
            Menu.spriteBatch.DrawString(Menu.defaultFont, text, new Vector2(safe.Left, safe.Bottom - 80), Color.White);
            Menu.spriteBatch.Draw(texBrown, new Rectangle(safe.Left, safe.Bottom - 32, safe.Width, 16), Color.White);
            Menu.spriteBatch.Draw(texWhite, new Rectangle(safe.Left, safe.Bottom - 32, (int)(safe.Width * progress), 16), Color.White);
            Menu.spriteBatch.End();
        }

        /// <summary>
        /// Clears what a level leaves behind when it ends: the pause and the exit request.
        /// </summary>
        public virtual void UpdateMenuReset()
        {
            GenericPause = false;
            ExitLevel = false;
        }

        /// <summary>
        /// The update thread: it runs the level's update loop while the level plays.
        /// </summary>
        public void UpdateThreadNew()
        {
            ThreadRunning = true;
            ThreadMenuRunning = true;
            UpdateThreadRun();
            ThreadRunning = false;
            UpdateThreadRunning = false;
        }

        /// <summary>
        /// One turn of the update loop, paced to the fixed time step: waits for the render to free
        /// the next queue slot, reads the menu input, updates the menus and either the level's
        /// game (in the first-person camera) or its menu view, then hands the slot to the render.
        /// The loop ends when the level stops running.
        /// </summary>
        public void UpdateThread()
        {
            if (!UpdateThreadRunning || !ThreadMenuRunning)
            {
                ThreadRunning = false;
                return;
            }
            Stopwatch clock = Stopwatch.StartNew();
            int queue = DataQueueUpdate;
            if (DataQueueStatus[queue] != 0)
            {
                Thread.Sleep(1);
                return;
            }
            InputUpdate.BeginUpdate(EndGameEngine.currentEleapsedTime);
            EndGameEngine.menuMgr.Update(EndGameEngine.fFIXED_TIME_STEP);
            if (FPSCameraActive)
            {
                UpdateGameLevel(queue);
                FPSGameMenu.UpdateTrialTime(EndGameEngine.fFIXED_TIME_STEP);
            }
            else
            {
                UpdateMenuInnerLoop(queue);
            }
            if (EndGameEngine.AudioEng != null)
            {
                EndGameEngine.AudioEng.Update();
            }
            DataQueueStatus[queue] = 1;
            DataQueueUpdate = queue == 0 ? 1 : 0;
            int rest = (int)(EndGameEngine.fFIXED_TIME_STEP * 1000.0f - clock.ElapsedMilliseconds);
            if (rest > 0)
            {
                Thread.Sleep(rest);
            }
        }

        public abstract void UpdateThreadRun();
        public abstract void UpdateThreadPhysics();
        public abstract void UpdateGameLevel(int queue);
        public abstract void UpdateMenuInnerLoop(int queue);
        public abstract void UpdateGameLogic(float elapsed, int queue);
        public abstract void DrawGameLogic(PlayerBase player, int queue);
        public abstract void DrawShadowMap(int queue);
        public abstract void DrawDepthMap(int queue);
        public abstract void DrawMenuLevel(int queue);
    }
}
