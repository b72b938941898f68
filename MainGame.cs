/*
 * Creates audio and menus, then gates each update on a splash video, controller choice, gamer
 * sign-in and storage selection before the level takes over. Update works out a clamped time step
 * and keeps once-a-second debug counters. Until loading completes, Update drives the audio engine
 * and menus itself; after loading it starts the level's update threads once. Draw renders the
 * video, loading screen, menus or level frame as the load state requires. During the loading
 * screen, Draw waits for any texture load in progress and forbids new loads; every Draw allows
 * them again at its end.
 */
#region Using Statements
using System.Threading;
using IxdaTra;
using DataContent;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;

#endregion

/// <summary>
/// This is the main type for your game
/// </summary>
public sealed class MainGame : EndGameEngine
{
    #region Public and Internal Methods

    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// Default Constructor
    /// </summary>
    /// --------------------------------------------------------------------------------------------
    public MainGame()
        : base()
    {
    }

    #endregion

    #region Protected Methods

    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// LoadContent will be called once per game and is the place to load
    /// all of your content.
    /// </summary>
    /// --------------------------------------------------------------------------------------------
    protected override void LoadContent()
    {
        base.LoadContent();

        IsMouseVisible = true;
        // The engine is built first because each wave bank and the sound bank take it as an
        // argument. All paths are the asset root plus a settings path.
        AudioEng = new AudioEngine(GameAssetMgr.RootDirectory + GameSettings.AudioSettingsPath);
        WaveBnk = new WaveBank(AudioEng, GameAssetMgr.RootDirectory + GameSettings.WaveBnkPath);
        // The streaming bank reads from offset 0 with packet size 16.
        WaveBnkStreaming = new WaveBank(AudioEng, GameAssetMgr.RootDirectory + GameSettings.WaveBnkStreamingPath, 0, 16);
        SoundBnk = new SoundBank(AudioEng, GameAssetMgr.RootDirectory + GameSettings.SoundBnkPath);
        AudioEng.Update();

        //-- setup our main menu
        menuMgr.AddMenu(new MainMenu(GameMenus.START_MENU));
        menuMgr.AddMenu(new OtherGamesMenu(GameMenus.OTHER_GAMES_MENU));
        // The level menu is kept in LevelMgr rather than added to the menu manager.
        LevelMgr = new OutsideLevelMenu(GameMenus.LEVEL_BASE_LOAD);
        //--turn off back ground because we replace it with a video
        StartMenu.BackGroundOverride = null;
        PlayerBase.PreLoad();
    }

    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// Allows the game to run logic such as updating the world,
    /// checking for collisions, gathering input, and playing audio.
    /// </summary>
    /// <param name="time">Provides a snapshot of timing values.</param>
    /// --------------------------------------------------------------------------------------------
    protected override void Update(GameTime time)
    {
        float dt;
        // Milliseconds is only the millisecond component of the elapsed time. For example, a 16 ms
        // frame gives 0.016.
        dt = (time.ElapsedGameTime.Milliseconds * 0.001f);

        LevelBaseMenu.debugElapsedSecounds += dt;
        if (1.0f < LevelBaseMenu.debugElapsedSecounds)
        {
            // Subtracting one second instead of zeroing keeps the remainder, so the counters stay
            // aligned to whole seconds. The update counter is divided by 32 before being stored;
            // the draw counter is stored as-is.
            LevelBaseMenu.debugElapsedSecounds = LevelBaseMenu.debugElapsedSecounds - 1.0f;
            LevelBaseMenu.debugUpdateFPS = LevelBaseMenu.debugUpdateCounter / 32;
            LevelBaseMenu.debugUpdateCounter = 0;
            LevelBaseMenu.debugDrawFPS = LevelBaseMenu.debugDrawCounter;
            LevelBaseMenu.debugDrawCounter = 0;
        }

        // The real update logic is all handled by MenuManager.
        base.Update(time);

        currentEleapsedTime = time;
        currentTimeStep = (time.ElapsedGameTime.Milliseconds * 0.001f);
        // clamp time step in case of reall lag hit
        if (false == GameSettings.FixedTimeStep && currentTimeStep > 0.05f)
        {
            currentTimeStep = 0.05f;
        }

        // While the splash video has not finished, nothing below runs, including controller setup
        // and loading.
        if (IsVideoBeingPlayed())
        {
            return;
        }
        // Input is polled here only while the level's update threads are not running.
        if (IsControllerSetUp() && false == LevelBaseMenu.UpdateThreadRunning)
        {
            LevelBaseMenu.InputUpdate.BeginUpdate(time);
            StartMenu.StartControllerSelected = true;
        }
        if (LevelBaseMenu.LoadState == LevelLoadState.LOAD_STATE__SHOW_LOADING)
        {
            // During the loading screen, the load advances one step per update and input keeps
            // being polled.
            LevelMgr.UpdateLoad(time);
            LevelBaseMenu.InputUpdate.BeginUpdate(time);
        }
        if (StartInLevelMenuUpdate && false == LevelBaseMenu.UpdateThreadRunning && LevelBaseMenu.LoadState == LevelLoadState.LOAD_DONE)
        {
            // The flag is cleared so the threads start exactly once after IsControllerSetUp sets
            // it.
            StartInLevelMenuUpdate = false;
            ((OutsideLevelMenu)LevelMgr).StartUpdateThreads();
        }
        // Audio and menus are driven from here only until the level has loaded.
        if (LevelBaseMenu.LoadState != LevelLoadState.LOAD_DONE)
        {
            AudioEng.Update();
            menuMgr.Update(currentTimeStep);
        }

        ControllerBase.Update(time);
    }

    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// This is called when the game should draw itself.
    /// </summary>
    /// <param name="time">Provides a snapshot of timing values.</param>
    /// --------------------------------------------------------------------------------------------
    protected override void Draw(GameTime time)
    {
        // IsVideoPlaying draws the video frame itself and returns true, which skips the rest of
        // the scene.
        if (false == IsVideoPlaying())
        {
            if (LevelBaseMenu.LoadState == LevelLoadState.LOAD_STATE__SHOW_LOADING)
            {
                // Busy-waits until any texture load in progress finishes, then forbids new loads
                // until the end of Draw.
                while (MyContentManager.LoadingTexture) { }

                MyContentManager.CanLoadTexture = false;
                GraphicMgr.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

                LevelMgr.DrawLoadingMessage(time, 1);

                // Each loading-screen frame sleeps 48 ms.
                Thread.Sleep(48);
            }
            // The level renders only when its threads are running and loading is done; otherwise
            // the menus draw.
            if (LevelBaseMenu.UpdateThreadRunning)
            {
                if (LevelBaseMenu.LoadState == LevelLoadState.LOAD_DONE)
                {
                    ((OutsideLevelMenu)LevelMgr).RenderFrame();
                }
            }
            else
            {
                menuMgr.Draw();
            }
        }

        // The three message overlays draw every frame, even during the video.
        ConfirmMessage.Draw();
        MessagePump.Draw();
        ErrorMessage.Draw();

        base.Draw(time);

        MyContentManager.CanLoadTexture = true;
    }

    private bool IsVideoPlaying()
    {
        if (LogoDonePlayed == false)
        {
            // Clears the screen, then draws the current video frame into a viewport the size of
            // the render target. The previous viewport is restored afterward. Returns true while
            // the video plays, even when no texture is available.
            if (videoPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Playing)
            {
                GraphicMgr.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);
                videoTexture = videoPlayer.GetTexture();

                if (videoTexture != null)
                {
                    Viewport save = GraphicsDevice.Viewport;

                    Viewport videoViewport = GraphicsDevice.Viewport;
                    videoViewport.X = 0;
                    videoViewport.Y = 0;
                    videoViewport.Width = GameSettings.RenderTargetSizeX;
                    videoViewport.Height = GameSettings.RenderTargetSizeY;

                    GraphicsDevice.Viewport = videoViewport;
                    Menu.spriteBatch.Begin();       
                    Menu.spriteBatch.Draw(videoTexture, LogoVideoDstRectangle, LogoVideoSrcRectangle, Color.White);
                    Menu.spriteBatch.End();
                    GraphicsDevice.Viewport = save;
                }

                return true;
            }
        }

        return false;
    }

    private bool IsVideoBeingPlayed()
    {
        // The first call starts the splash and reports it as playing. Later calls mark it done
        // once the player reports Stopped, and only from then does this return false.
        if (LogoPlayed == false)
        {
            LogoPlayed = true;
            videoPlayer.Play(ContentMgr.Load<Microsoft.Xna.Framework.Media.Video>("Video/Level/splash"));
        }
        else if (videoPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Stopped)
        {
            LogoDonePlayed = true;
        }
        if (LogoPlayed && LogoDonePlayed)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Static, so the storage device prompt is shown at most once per process.
    /// </summary>
    private static bool didSelectStorageDevice = false;
    private bool IsControllerSetUp()
    {
        // Wait until the player has selected a controller
        // before we continue updating the menu etc.
        if (!controllingPlayer.HasValue)
        {
            // The controller is requested only after the video stops. The flag set here lets
            // Update start the level threads later.
            if (videoPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Stopped)
            {
                GetControllingPlayer();
                StartInLevelMenuUpdate = true;
            }
            return false;
        }

        // If someone is signing in, wait until they are done.
        if (GamerSigningIn || Guide.IsVisible)
        {
            // While sign-in runs or the Guide is open, updates wait. The wait ends once the gamer
            // for the controlling index appears or the Guide closes.
            SignedInGamer gamer = Gamer.SignedInGamers[(PlayerIndex)controllingPlayer];

            if (gamer != null)
            {
                GamerSigningIn = false;
            }
            else if (!Guide.IsVisible)
            {
                GamerSigningIn = false;
            }
            return false;
        }
        if (didSelectStorageDevice == false)
        {
            didSelectStorageDevice = true;
            Storage.SetStorageDevice((PlayerIndex)controllingPlayer, GameSettings.GameName);
        }
        // Runs on every update where storage selection is done and the first menu is active. It
        // resets the level's assets and activates the start menu.
        if (Storage.DoneStorageDeviceSelect && menuMgr.MenuList[0].state == MenuState.ACTIVE)
        {
            ((OutsideLevelMenu)LevelMgr).ResetReloadAssets();
            LevelMgr.UpdateMenuReset();
            menuMgr.MakeActive(GameMenus.START_MENU);
        }
        return true;
    }

    public override void HandleInput()
    {
        base.HandleInput();
    }

    #endregion
}
