using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IxdaTra
{
    /// <summary>
    /// The engine's game: the graphics device, content managers, audio banks, menu manager and
    /// the player who holds the controller. The game derives from it.
    /// </summary>
    public class EndGameEngine : Microsoft.Xna.Framework.Game
    {
        public const float fFIXED_TIME_STEP = 1.0f / 30.0f;
        public const string DefaultFontName = "fonts/default";

        public static EngineSettings GameSettings = new EngineSettings();
        public static EndGameEngine EGEGame;
        public static GraphicsDeviceManager GraphicMgr;
        public static MyContentManager GameAssetMgr;
        public static ContentManager ContentMgr;
        public static Viewport DefualtViewport;
        public static string AssetsPath = "";
        public static MenuMgr menuMgr;
        public static Random randGenerator = new Random();

        public static AudioEngine AudioEng;
        public static WaveBank WaveBnk;
        public static WaveBank WaveBnkStreaming;
        public static SoundBank SoundBnk;

        public static PlayerIndex? controllingPlayer;
        public static bool GamerSigningIn = false;
        public static GameTime currentEleapsedTime = new GameTime();
        public static float currentTimeStep = fFIXED_TIME_STEP;
        public static bool enableInputUpdate = true;
        public static bool enableClearTarget = true;

        public static LevelBaseMenu LevelMgr;
        public static bool StartInLevelMenuUpdate = false;
        public static bool enablePhysicsUpdate = false;
        public static Particles particles = new Particles();

        public static Effect MaterialEffect;
        public static MaterialEffectParams MaterialParams;
        public static DepthStencilState DepthNoWrite = DepthStencilState.DepthRead;
        public static RasterizerState RasterCullNone = RasterizerState.CullNone;

        public VideoStandIn.VideoPlayer videoPlayer;
        public Texture2D videoTexture;
        public bool LogoPlayed = false;
        public bool LogoDonePlayed = false;
        public Rectangle LogoVideoSrcRectangle;
        public Rectangle LogoVideoDstRectangle;

        /// <summary>
        /// Handles to the material effect's parameters and its UI technique.
        /// </summary>
        public sealed class MaterialEffectParams
        {
            public EffectParameter matWorld;
            public EffectParameter matView;
            public EffectParameter matProj;
            public EffectParameter matViewProj;
            public EffectParameter vecLightPosition;
            public EffectParameter vecLightColor;
            public EffectParameter vecAmbientLightColor;
            public EffectParameter uvDisplacement;
            public EffectParameter Texture4;
            public EffectParameter EnvMap0;
            public EffectTechnique T_UI;

            public MaterialEffectParams(Effect effect)
            {
                matWorld = effect.Parameters["matWorld"];
                matView = effect.Parameters["matView"];
                matProj = effect.Parameters["matProj"];
                matViewProj = effect.Parameters["matViewProj"];
                vecLightPosition = effect.Parameters["vecLightPosition"];
                vecLightColor = effect.Parameters["vecLightColor"];
                vecAmbientLightColor = effect.Parameters["vecAmbientLightColor"];
                uvDisplacement = effect.Parameters["uvDisplacement"];
                Texture4 = effect.Parameters["Texture4"];
                EnvMap0 = effect.Parameters["EnvMap0"];
                T_UI = effect.Techniques["T_UI"];
            }
        }

        public static string[] strLocalize = new string[]
        {
            "Quick Play",
            "Find Game",
            "Create Game",
            "Player Profile"
        };

        public EndGameEngine()
        {
            EGEGame = this;
            GraphicMgr = new GraphicsDeviceManager(this);
            GraphicMgr.PreferredBackBufferWidth = GameSettings.RenderTargetSizeX;
            GraphicMgr.PreferredBackBufferHeight = GameSettings.RenderTargetSizeY;
            Content.RootDirectory = "Content";
            ContentMgr = Content;
            GameAssetMgr = new MyContentManager(Services, "Content");
            IsFixedTimeStep = GameSettings.FixedTimeStep;
            TargetElapsedTime = TimeSpan.FromSeconds(fFIXED_TIME_STEP);
        }

        /// <summary>
        /// Prepares what the game's own content builds on: the default viewport, the menu manager
        /// with the start screen as its first menu, the splash video's player and where it shows,
        /// the material effect and the plain textures.
        /// </summary>
        protected override void LoadContent()
        {
            DefualtViewport = GraphicsDevice.Viewport;
            menuMgr = new MenuMgr();
            videoPlayer = new VideoStandIn.VideoPlayer(GraphicsDevice);
            LogoVideoSrcRectangle = new Rectangle(0, 0, GameSettings.RenderTargetSizeX, GameSettings.RenderTargetSizeY);
            LogoVideoDstRectangle = new Rectangle(0, 0, GameSettings.RenderTargetSizeX, GameSettings.RenderTargetSizeY);
            MaterialEffect = GameAssetMgr.Load<Effect>("effects/material");
            MaterialParams = new MaterialEffectParams(MaterialEffect);
            LevelBaseMenu.LoadStatics(GraphicsDevice);
            StartMenu.BackGroundOverride = GameAssetMgr.Load<Texture2D>("menus/background");
            menuMgr.AddMenu(new StartMenu(GameMenus.PressStart));
        }

        /// <summary>
        /// Draws every mesh part of the model with the effect's current technique, as the caller
        /// has set its parameters.
        /// </summary>
        public static void DrawModel(Model model, Effect effect)
        {
            GraphicsDevice device = effect.GraphicsDevice;
            for (int m = 0; m < model.Meshes.Count; m++)
            {
                for (int p = 0; p < model.Meshes[m].MeshParts.Count; p++)
                {
                    ModelMeshPart part = model.Meshes[m].MeshParts[p];
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    effect.CurrentTechnique.Passes[0].Apply();
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, part.StartIndex, part.PrimitiveCount);
                }
            }
        }

        protected override void Update(GameTime gameTime)
        {
            currentEleapsedTime = gameTime;
            HandleInput();
            base.Update(gameTime);
        }

        /// <summary>
        /// Clears the back buffer before the frame draws, unless the level's render thread owns
        /// what is on screen.
        /// </summary>
        protected override bool BeginDraw()
        {
            if (enableClearTarget)
            {
                GraphicsDevice.Clear(Color.Black);
            }
            return base.BeginDraw();
        }

        /// <summary>
        /// While the menus own the input, reads the controlling pad into the menu input; the
        /// level's update thread reads it itself.
        /// </summary>
        public virtual void HandleInput()
        {
            if (enableInputUpdate && controllingPlayer.HasValue)
            {
                LevelBaseMenu.InputUpdate.BeginUpdate(currentEleapsedTime);
            }
        }

        /// <summary>
        /// The first pad (the keyboard plays as pad one) to press Start or A takes control; a
        /// player with no profile is asked to sign in.
        /// </summary>
        public void GetControllingPlayer()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePadState now = ControllerBase.CurrentState[i];
                GamePadState last = ControllerBase.LastState[i];
                if ((now.IsButtonDown(Buttons.Start) && last.IsButtonUp(Buttons.Start)) ||
                    (now.IsButtonDown(Buttons.A) && last.IsButtonUp(Buttons.A)))
                {
                    controllingPlayer = (PlayerIndex)i;
                    if (Gamer.SignedInGamers[(PlayerIndex)i] == null)
                    {
                        GamerSigningIn = true;
                        Guide.ShowSignIn(1, false);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Shows what the controlling player is doing to their friends, when they are signed in.
        /// </summary>
        public static void UpdatePresence(GamerPresenceMode mode)
        {
            if (!controllingPlayer.HasValue)
            {
                return;
            }
            SignedInGamer gamer = Gamer.SignedInGamers[controllingPlayer.Value];
            if (gamer != null)
            {
                gamer.Presence.PresenceMode = mode;
            }
        }
    }
}
