/*
 * Runs the start flow and the main menu against live game state. It covers whole frames of
 * fixture.Game from the logo to the main menu and the mapping of keyboard and pad into MenuInput.
 * It also covers claiming the controlling player, and what activating MainMenu does to the
 * viewport, the leaderboard file, the network and presence. ActiveMainMenu and Choose drive the
 * main menu directly through EndGameEngine.menuMgr. Statics the tests change, such as
 * Menu.TransitionTime, LevelBaseMenu.LoadState or the controlling player, are set back at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxdaTra;
using DataContent;
using Xunit;

[Collection("Game")]
public sealed class StartTests
{
    private readonly GameFixture fixture;

    public StartTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Replaces the manager with one holding only a MainMenu under id START_MENU. It updates it for
    /// 1.0 s so the menu takes input by the first press.
    /// </summary>
    private static MainMenu ActiveMainMenu()
    {
        EndGameEngine.menuMgr = new MenuMgr();
        MainMenu menu = new MainMenu(GameMenus.START_MENU);
        EndGameEngine.menuMgr.AddMenu(menu);
        EndGameEngine.menuMgr.Update(1.0f);
        return menu;
    }

    /// <summary>
    /// Marks the entry at the given index as the only selected one, then sends ACCEPT through the
    /// manager in a single update.
    /// </summary>
    private static void Choose(MainMenu menu, int entry)
    {
        for (int i = 0; i < menu.menuEntryList.Count; i++)
        {
            menu.menuEntryList[i].isSelected = i == entry;
        }
        GameFixture.Press(MenuInput.ACCEPT);
        EndGameEngine.menuMgr.Update(0.1f);
    }

    [Fact]
    public void StartOnTheKeyboardSignsInChoosesStorageAndOpensTheMainMenuOnce()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            EndGameEngine.menuMgr = fixture.StartMenus;
            EndGameEngine.controllingPlayer = null;
            // Clearing these makes the start screen go through sign-in and storage selection
            // again.
            Storage.DoneStorageDeviceSelect = false;
            // Taken as loading already, so the start does not begin the level's load on a thread.
            LevelBaseMenu.LoadState = LevelLoadState.LevelUpdate;
            // A 0.1 s transition lets the menus finish changing within the 20 frames allowed
            // below.
            Menu.TransitionTime = 0.1f;
            Stopwatch clock = Stopwatch.StartNew();
            // The 5 s wall-clock limit stops the loop if the logo never reports done.
            while (!fixture.Game.LogoDonePlayed && clock.Elapsed.TotalSeconds < 5)
            {
                fixture.Game.RunOneFrame();
            }
            // MenuList[0] is the start screen, and the main menu is found by its START_MENU id.
            Menu start = EndGameEngine.menuMgr.MenuList[0];
            Menu main = EndGameEngine.menuMgr.Find(GameMenus.START_MENU);
            // Space is held for exactly one frame, so it counts as a single Start press, then
            // released.
            GameFixture.HoldKeys(Keys.Space);
            fixture.Game.RunOneFrame();
            GameFixture.HoldKeys();
            for (int i = 0; i < 20 && main.State != MenuState.ACTIVE; i++)
            {
                fixture.Game.RunOneFrame();
            }
            // The keyboard user becomes PlayerIndex.One, storage is chosen, the main menu is
            // active and the start screen is inactive.
            Assert.Equal(PlayerIndex.One, EndGameEngine.controllingPlayer);
            Assert.True(Storage.DoneStorageDeviceSelect);
            Assert.Equal(MenuState.ACTIVE, main.State);
            Assert.Equal(MenuState.Inactive, start.State);

            // The one-time block does not run again: the main menu is not made active anew.
            string file = StorageTests.LeaderboardPath(fixture);
            File.Delete(file);
            // Activating the main menu writes the leaderboard file. The file still being absent
            // after ten more frames shows the main menu was not activated again.
            for (int i = 0; i < 10; i++)
            {
                fixture.Game.RunOneFrame();
            }
            Assert.False(File.Exists(file));
            Menu.TransitionTime = 0.5f;
            LevelBaseMenu.LoadState = LevelLoadState.LevelLoading;
        });
    }

    [Fact]
    public void KeyboardGivesAcceptBackStartAndExitLevel()
    {
        fixture.Run(delegate
        {
            EndGameEngine.controllingPlayer = PlayerIndex.One;
            Keys[] keys = new Keys[] { Keys.Enter, Keys.Escape, Keys.Space, Keys.Back };
            MenuInput[] inputs = new MenuInput[] { MenuInput.ACCEPT, MenuInput.BACK, MenuInput.Start, MenuInput.ExitLevel };
            for (int i = 0; i < keys.Length; i++)
            {
                // Keys are released and sampled first, so the next sample sees each key as a fresh
                // press. Enter gives ACCEPT, Escape BACK, Space Start and Back ExitLevel.
                GameFixture.HoldKeys();
                ControllerBase.Update(new GameTime());
                GameFixture.HoldKeys(keys[i]);
                ControllerBase.Update(new GameTime());
                LevelBaseMenu.InputUpdate.BeginUpdate(new GameTime());
                Assert.Equal(inputs[i], LevelBaseMenu.InputUpdate.menuInput);
            }
            GameFixture.HoldKeys();
            // Two samples with no keys leave both the last and the current keyboard state empty
            // for later tests.
            ControllerBase.Update(new GameTime());
            ControllerBase.Update(new GameTime());
        });
    }

    [Fact]
    public void FirstPadToPressStartTakesControlAndIsAskedToSignIn()
    {
        fixture.Run(delegate
        {
            PlayerIndex? before = EndGameEngine.controllingPlayer;
            EndGameEngine.controllingPlayer = null;
            // Slot 2 is PlayerIndex.Three. A fresh Start there claims control and sets
            // GamerSigningIn.
            ControllerBase.LastState[2] = new GamePadState();
            ControllerBase.CurrentState[2] = ScreenTests.Holding(Buttons.Start);
            fixture.Game.GetControllingPlayer();
            Assert.Equal(PlayerIndex.Three, EndGameEngine.controllingPlayer);
            Assert.True(EndGameEngine.GamerSigningIn);

            // A button held from before is no press.
            EndGameEngine.controllingPlayer = null;
            ControllerBase.LastState[2] = ScreenTests.Holding(Buttons.Start);
            fixture.Game.GetControllingPlayer();
            Assert.Null(EndGameEngine.controllingPlayer);

            // Puts back the pad slot, the sign-in flag and the controlling player saved at the
            // start.
            ControllerBase.CurrentState[2] = new GamePadState();
            ControllerBase.LastState[2] = new GamePadState();
            EndGameEngine.GamerSigningIn = false;
            EndGameEngine.controllingPlayer = before;
        });
    }

    [Fact]
    public void MainMenuSavesTheLeaderboardDropsTheNetworkAndShowsPresence()
    {
        fixture.Run(delegate
        {
            // Sets up a signed-in player with storage, an open session, an online game mode and a
            // 64×64 viewport, so each can be seen reset when the main menu becomes active.
            EndGameEngine.controllingPlayer = PlayerIndex.One;
            Guide.ShowSignIn(1, false);
            Storage.SetStorageDevice(PlayerIndex.One, EndGameEngine.GameSettings.GameName);
            string file = StorageTests.LeaderboardPath(fixture);
            File.Delete(file);
            EGENetWork.CreateSession();
            LevelBaseMenu.gameMode = GameMode.OnlineCombat_FFA;
            EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = new Viewport(0, 0, 64, 64);

            ActiveMainMenu();
            Assert.Equal(EndGameEngine.DefualtViewport.Bounds, EndGameEngine.GraphicMgr.GraphicsDevice.Viewport.Bounds);
            Assert.True(File.Exists(file));
            Assert.Null(EGENetWork.networkSession);
            Assert.Equal(GameMode.CAMPAIGN, LevelBaseMenu.gameMode);
            Assert.Equal(GamerPresenceMode.AtMenu, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
        });
    }

    [Fact]
    public void ExitAsksFirstAndTrainingFindsNoMenuToOpen()
    {
        fixture.Run(delegate
        {
            MainMenu menu = ActiveMainMenu();
            Assert.Equal("Campaign", menu.menuEntryList[0].text);
            // Entry 1 leaves the main menu active. Entry 2 opens a confirm prompt, which BACK
            // closes without leaving the menu.
            Choose(menu, 1);
            Assert.Equal(MenuState.ACTIVE, menu.State);

            Choose(menu, 2);
            GameFixture.Press(MenuInput.None);
            Assert.True(ConfirmMessage.Update());
            GameFixture.Press(MenuInput.BACK);
            EndGameEngine.menuMgr.Update(0.1f);
            GameFixture.Press(MenuInput.None);
            Assert.False(ConfirmMessage.Update());
            Assert.Equal(MenuState.ACTIVE, menu.State);
        });
    }

    [Fact]
    public void CampaignSetsUpTheWavesGameAndStopsWhereTheWaveControllerLacksItsHiddenParts()
    {
        fixture.Run(delegate
        {
            fixture.LoadLevel();
            MainMenu menu = ActiveMainMenu();
            // DeathTimer starts at 5, so its change to -1 shows that the campaign choice reset
            // player 2.
            LevelBaseMenu.Players[2].DeathTimer = 5;
            Assert.Throws<NullReferenceException>(delegate { Choose(menu, 0); });
            Assert.Equal(GameMode.OnlineCombat_Waves, LevelBaseMenu.gameMode);
            Assert.True(PlayerBase.AvR_Hack);
            Assert.Equal(-1.0f, LevelBaseMenu.Players[2].DeathTimer);
            Assert.True(LevelBaseMenu.Players[2].AvRStartMessage);
            Assert.Equal(4, ((PlayerBaseState)LevelBaseMenu.Players[0]).NumberLives);
            Assert.Equal(WeaponType.MA5D, LevelBaseMenu.Players[0].fpsWeapon.CurWeaponType);
            Assert.False(OutsideLevelMenu.waveController.WavesEnabled);

            // Puts the game mode and player 0's weapon back for later tests.
            LevelBaseMenu.gameMode = GameMode.CAMPAIGN;
            LevelBaseMenu.Players[0].SetPrimaryWeapon(WeaponType.AssaultRifle);
        });
    }
}
