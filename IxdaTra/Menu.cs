using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Base of every menu screen: a list of entries moved through with up and down, accepted with
    /// A and left with B through the back function. A menu fades in when made active and out when
    /// another takes over.
    /// </summary>
    public class Menu
    {
        public static SpriteBatch spriteBatch;
        public static SpriteFont defaultFont;
        public static Texture2D aButton;
        public static Texture2D bButton;
        public static Texture2D xButton;
        public static Texture2D texGradientVertical;
        public static Texture2D titleTexture;
        public static PlayerBase ActivePlayer;
        public static bool HackSetViewPort = false;
        /// <summary>
        /// Handed to a back function in place of a menu entry, so one handler can tell a back
        /// call from its entry being accepted.
        /// </summary>
        public static MenuEntry BackDelegateEntry = new MenuEntry();

        /// <summary>
        /// Seconds a fade in or out takes.
        /// </summary>
        public static float TransitionTime = 0.5f;

        private static readonly string[] musicCues = new string[] { "menu_music", "start_music" };
        private static BackgroundMusic playingMusic;
        private static Cue musicCue;
        private static Random shakeRandom = new Random();

        public GameMenus menuType;
        public MenuState state = MenuState.Inactive;
        public MenuMgr Manager;
        public List<MenuEntry> menuEntryList = new List<MenuEntry>();
        public int menuListCountOverride = 0;
        public float transitionDelta = 0.0f;
        public Color bgTextureColor = Color.White;
        public Color buttonColor = Color.White;
        public Rectangle titleSafeArea;
        public Rectangle menuGradientRec;
        public Texture2D logoTexture;
        public EventHandler<MenuEntry> BackMenuDelegate;

        public Menu(GameMenus type)
        {
            menuType = type;
        }

        public MenuState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Index of the highlighted entry.
        /// </summary>
        public int SelectedEntry
        {
            get
            {
                for (int i = 0; i < menuEntryList.Count; i++)
                {
                    if (menuEntryList[i].isSelected)
                    {
                        return i;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Loads what every menu draws with, once for all menus.
        /// </summary>
        public virtual void LoadContent()
        {
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(EndGameEngine.GraphicMgr.GraphicsDevice);
                defaultFont = EndGameEngine.GameAssetMgr.Load<SpriteFont>(EndGameEngine.DefaultFontName);
                aButton = EndGameEngine.GameAssetMgr.Load<Texture2D>("menus/buttonA");
                bButton = EndGameEngine.GameAssetMgr.Load<Texture2D>("menus/buttonB");
                xButton = EndGameEngine.GameAssetMgr.Load<Texture2D>("menus/buttonX");
                texGradientVertical = EndGameEngine.GameAssetMgr.Load<Texture2D>("menus/gradientVertical");
                titleTexture = EndGameEngine.GameAssetMgr.Load<Texture2D>("menus/title");
            }
            titleSafeArea = EndGameEngine.DefualtViewport.TitleSafeArea;
            menuGradientRec = new Rectangle(titleSafeArea.X, 0, titleSafeArea.Width / 2, EndGameEngine.DefualtViewport.Height);
        }

        public virtual void UnLoadContent()
        {
        }

        /// <summary>
        /// Called by the menu manager when this menu takes over; it starts fading in. A menu that
        /// set HackSetViewPort first gets the full-screen viewport back.
        /// </summary>
        public virtual void MakeActive(MenuMgr manager)
        {
            Manager = manager;
            state = MenuState.TransitionOn;
            if (HackSetViewPort)
            {
                HackSetViewPort = false;
                EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = EndGameEngine.DefualtViewport;
            }
        }

        /// <summary>
        /// Moves transitionDelta towards 1 while fading in and towards 0 while fading out, and
        /// settles the state when a fade ends.
        /// </summary>
        public void UpdateTransition(float dt)
        {
            float step = dt / TransitionTime;
            if (state == MenuState.TransitionOn)
            {
                transitionDelta += step;
                if (transitionDelta >= 1.0f)
                {
                    transitionDelta = 1.0f;
                    state = MenuState.ACTIVE;
                }
            }
            else if (state == MenuState.TransitionOff)
            {
                transitionDelta -= step;
                if (transitionDelta <= 0.0f)
                {
                    transitionDelta = 0.0f;
                    state = MenuState.Inactive;
                }
            }
        }

        public virtual void Update(float dt)
        {
            UpdateTransition(dt);
            for (int i = 0; i < menuEntryList.Count; i++)
            {
                menuEntryList[i].Update(dt, transitionDelta);
            }
            if (state == MenuState.ACTIVE)
            {
                HandleInput();
            }
        }

        public virtual void Draw()
        {
            int max = (menuListCountOverride > 0) ? menuListCountOverride : menuEntryList.Count;
            for (int i = 0; i < max; i++)
            {
                menuEntryList[i].Draw(true);
            }
        }

        public virtual void DrawBackground()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(texGradientVertical, menuGradientRec, bgTextureColor);
            spriteBatch.End();
        }

        /// <summary>
        /// Up and down move the highlight, accept runs the highlighted entry's handler and back
        /// runs the back function. Input acted on is used up.
        /// </summary>
        public void HandleInput()
        {
            MenuInputReader input = LevelBaseMenu.InputUpdate;
            int count = (menuListCountOverride > 0) ? menuListCountOverride : menuEntryList.Count;
            int selected = SelectedEntry;

            if (input.menuInput == MenuInput.UP || input.menuInput == MenuInput.DOWN)
            {
                if (count > 0)
                {
                    int next = selected + (input.menuInput == MenuInput.UP ? -1 : 1);
                    next = next < 0 ? count - 1 : (next >= count ? 0 : next);
                    for (int i = 0; i < menuEntryList.Count; i++)
                    {
                        menuEntryList[i].isSelected = (i == next);
                    }
                }
                input.menuInput = MenuInput.None;
            }
            else if (input.menuInput == MenuInput.ACCEPT)
            {
                input.menuInput = MenuInput.None;
                if (selected < count)
                {
                    menuEntryList[selected].Accept(this);
                }
            }
            else if (input.menuInput == MenuInput.BACK && BackMenuDelegate != null)
            {
                input.menuInput = MenuInput.None;
                BackMenuDelegate(this, BackDelegateEntry);
            }
        }

        public bool IsBackDelegateNull()
        {
            return BackMenuDelegate == null;
        }

        /// <summary>
        /// Draws the A, B and X prompts along the bottom of the safe area.
        /// </summary>
        public void DrawButtonControl(Viewport viewport, bool showA, bool showB, bool showX)
        {
            Rectangle safe = viewport.TitleSafeArea;
            Vector2 position = new Vector2(safe.Left + 96, safe.Bottom - 34);
            Color color = Color.White * transitionDelta;
            if (showA)
            {
                DrawButton(aButton, "Select", ref position, color);
            }
            if (showB)
            {
                DrawButton(bButton, "Back", ref position, color);
            }
            if (showX)
            {
                DrawButton(xButton, "Options", ref position, color);
            }
        }

        private static void DrawButton(Texture2D button, string label, ref Vector2 position, Color color)
        {
            spriteBatch.Draw(button, new Rectangle((int)position.X, (int)position.Y, 32, 32), color);
            spriteBatch.DrawString(defaultFont, label, position + new Vector2(38, 4), color, 0.0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            position.X += 200;
        }

        /// <summary>
        /// Draws the title with the logo over it, both shaking by a pixel or two.
        /// </summary>
        public void DrawMenuTwoTexShake(Texture2D title, Texture2D logo, Color color)
        {
            int dx = shakeRandom.Next(-2, 3);
            int dy = shakeRandom.Next(-2, 3);
            spriteBatch.Draw(title, new Rectangle(330 + dx, 80 + dy, 620, 410), color);
            spriteBatch.Draw(logo, new Rectangle(330 - dx, 80 - dy, 620, 410), color);
        }

        /// <summary>
        /// Starts the cue of the asked track unless it is already playing.
        /// </summary>
        public static void PlayMusic(BackgroundMusic music)
        {
            if (musicCue != null && playingMusic == music && !musicCue.IsStopped)
            {
                return;
            }
            if (musicCue != null && !musicCue.IsDisposed)
            {
                musicCue.Stop(AudioStopOptions.Immediate);
                musicCue.Dispose();
            }
            playingMusic = music;
            musicCue = EndGameEngine.SoundBnk.GetCue(musicCues[(int)music]);
            musicCue.Play();
        }
    }
}
