/*
 * Builds the main menu with three entries: Campaign, Training and Exit. LoadContent lays out the
 * entries and loads the logo and background music. Update fades the background colour with the
 * menu transition and keeps the music playing. MakeActive resets leaderboard, network and mode
 * state each time the menu opens. The click handlers move on to other menus or quit the game
 * through a confirmation.
 */
using System;
using IxdaTra;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

public sealed class MainMenu : Menu
{
    public static GraphicsDevice RenderDevice;
    public static GameTime FrameTime;
    public static MusicTrackMenu BackgroundMusic;

    private MenuEntry campaignMenuEntry = new MenuEntry();
    private MenuEntry trainingMenuEntry = new MenuEntry();
    private MenuEntry exitMenuEntry = new MenuEntry();

    public static bool ShowTitleLogo = false;
    public static bool IsPlayConfirmed = false;
    public static bool IsExitPending = false;

    public MainMenu(GameMenus type)
        : base(type)
    {

    }

    public override void LoadContent()
    {
        base.LoadContent();
        setupMenu();
        logoTexture = IxdaTra.EndGameEngine.GameAssetMgr.Load<Texture2D>("MenuScreens/EndGameLogo");
        BackgroundMusic = new MusicTrackMenu();
        BackgroundMusic.LoadMusic();
    }

    public override void Update(float delta)
    {
        base.Update(delta);

        // All four channels follow transitionDelta, so the title fades in colour and alpha
        // together. For example, 0.5 gives 127, because 127.5 is truncated.
        bgTextureColor.R = (byte)(255.0f * transitionDelta);
        bgTextureColor.G = (byte)(255.0f * transitionDelta);
        bgTextureColor.B = (byte)(255.0f * transitionDelta);
        bgTextureColor.A = (byte)(255.0f * transitionDelta);

        BackgroundMusic.PlayMusic(0);
    }

    public override void Draw()
    {
        // Nothing is drawn, not even the base menu, until the level has finished loading.
        if (LevelBaseMenu.LoadState != LevelLoadState.Done)
            return;
        EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = EndGameEngine.DefualtViewport;

        spriteBatch.Begin();
        // A game name that contains "Oil" uses the shaking two-texture draw. Any other game draws
        // the title alone in a fixed 620 by 410 rectangle at (330, 80).
        if (EndGameEngine.GameSettings.GameName.Contains("Oil"))
        {
            DrawMenuTwoTexShake(titleTexture, logoTexture, bgTextureColor);
        }
        else
        {
            spriteBatch.Draw(titleTexture, new Rectangle(330, 80, 620, 410), bgTextureColor);
        }
        spriteBatch.End();

        base.Draw();
        spriteBatch.Begin();
        spriteBatch.End();
    }

    public override void DrawBackground()
    {
    }

    public override void MakeActive(MenuMgr manager)
    {
        Menu.HackSetViewPort = true;
        base.MakeActive(manager);

        // The leaderboard file is saved back only when reading it succeeded.
        if (Storage.ReadMyLeaderboardFile(Storage.MyLeaderboardName))
            Storage.SaveMyLeaderboardFile(Storage.MyLeaderboardName);

        LevelBaseMenu.FPSCameraActive = false;
        // The null check allows this menu to open before a boss ship exists.
        if (ZombieWaveController.BossShip != null)
            ZombieWaveController.BossShip.ResetTimer();
        EGENetWork.ResetNetwork();
        LevelBaseMenu.gameMode = GameMode.CAMPAIGN;
        EndGameEngine.UpdatePresence(GamerPresenceMode.AtMenu);
    }

    void setupMenu()
    {
        // The RGB is replaced with (84, 175, 46), and the alpha stays at LightGray's 255. The
        // colour is static on MenuEntry, so it applies to every menu entry.
        Color textColor = Color.LightGray;
        textColor.R = 84;
        textColor.G = 175;
        textColor.B = 46;
        MenuEntry.MenuColor = textColor;
        Vector2 position = Vector2.Zero;
        
        position.X = titleSafeArea.X + titleSafeArea.Width / 2;
        // The first entry is placed six line heights above the bottom of the title-safe area, each
        // height being 0.9 of the height of "L". Entries are then stacked down by their own text
        // height.
        position.Y = (titleSafeArea.Y + titleSafeArea.Height) - (defaultFont.MeasureString("L").Y * 0.9f) * 6;
        menuEntryList.Add(
            this.campaignMenuEntry.Set("Campaign", MenuTextJustify.Center, position, campaignMenuEntryOnClick, EndGameEngine.GameAssetMgr));
        this.campaignMenuEntry.isSelected = true;
        position.Y += campaignMenuEntry.textHeight;

        menuEntryList.Add(this.trainingMenuEntry.Set("Training", MenuTextJustify.Center, position, trainingMenuEntryOnClick, EndGameEngine.GameAssetMgr));
        this.trainingMenuEntry.isSelected = false;
        position.Y += trainingMenuEntry.textHeight;

        menuEntryList.Add(
            this.exitMenuEntry.Set("Exit", MenuTextJustify.Center, position, exitMenuEntryOnClick, EndGameEngine.GameAssetMgr));
        this.exitMenuEntry.isSelected = false;
        position.Y += exitMenuEntry.textHeight;
    }

    void campaignMenuEntryOnClick(object obj, MenuEntry me)
    {
        // The name-entry menu is activated first. The resets below still run in the same call,
        // before that menu gets an update.
        PlayerBase.AvR_Hack = true;
        LevelBaseMenu.gameMode = GameMode.AVR_SINGLEPLAYER;
        Manager.MakeActive(GameMenus.NAMEENTRY);

        // Four player slots are reset here. This assumes LevelBaseMenu.Players holds at least four
        // entries.
        for ( int index = 0; index < 4; index++)
        {
            FPSGameMenu.TrialTime = 90;
            LevelBaseMenu.Players[index].TargetPraticeMessage = false;
            LevelBaseMenu.Players[index].AvRStartMessage = true;
            LevelBaseMenu.Players[index].DeathTimer = -1.0f;
            LevelBaseMenu.Players[index].ToggledRespawn = true;
            LevelBaseMenu.Players[index].CurrentBulletsHitCount = 0;
            LevelBaseMenu.Players[index].CurrentBulletsFiredCount = 0;
            LevelBaseMenu.Players[index].CurrentTargetScore = 0;
            LevelBaseMenu.Players[index].CurrentRatioScore = 0;
            LevelBaseMenu.Players[index].CurrentTimeScore = 0;
            LevelBaseMenu.Players[index].IsSplitScreen = false;
        }
        LevelOutside.Reset();
        OutsideLevelMenu.waveController.ResetWave();
        OutsideLevelMenu.waveController.WavesEnabled = true;
        TriggerData.TargetsActive = true;
    }

    void trainingMenuEntryOnClick(object obj, MenuEntry me)
    {
        Manager.MakeActive(GameMenus.SINGLEORSPLIT);
    }

    /// <summary>
    /// The same handler serves both steps. Clicking Exit queues a confirmation whose entry is "Exit
    /// Game" and that calls back here. When it is called with that text, both menu thread flags are
    /// cleared and the game exits.
    /// </summary>
    void exitMenuEntryOnClick(object obj, MenuEntry me)
    {
        if (me.text == "Exit Game")
        {
            LevelBaseMenu.ThreadMenuRunning = false;
            LevelBaseMenu.UpdateThreadRunning = false;
            EndGameEngine.EGEGame.Exit();
            return;
        }
        ConfirmMessage.AddMessage("Exit Game", new EventHandler<MenuEntry>(exitMenuEntryOnClick));
    }
}
