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

        protected override void LoadContent()
        {
            DefualtViewport = GraphicsDevice.Viewport;
            menuMgr = new MenuMgr();
            LevelBaseMenu.LoadStatics(GraphicsDevice);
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
