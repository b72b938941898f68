/*
 * Drives the menu layer through static game state. Each test builds a fresh EndGameEngine.menuMgr
 * or a standalone menu, sends one MenuInput per frame with GameFixture.Press, and calls Update
 * with a frame time. It then checks the selection, the menu State, the session list or which
 * handler ran. Every test runs its body through fixture.Run. Where later tests would see static
 * state, such as the controller arrays, the controlling player or the network session, the test
 * puts it back at the end. ActiveLobby is public so NetworkTests can build its lobby the same way.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using IxdaTra;
using Xunit;

[Collection("Game")]
public sealed class MenuTests
{
    /// <summary>
    /// xUnit shares one instance of this fixture among every class in the "Game" collection.
    /// </summary>
    private readonly GameFixture fixture;

    public MenuTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Replaces the menu manager so no menu from an earlier test stays registered. It adds the main
    /// menu next to the lobby so a BACK can be seen turning it on, and makes the lobby the active
    /// menu. Press(MenuInput.None) clears any leftover input so the first lobby Update does not act
    /// on it. mainMenu is handed out so callers can check its transition state.
    /// </summary>
    public static OnlineLobbyMenu ActiveLobby(out Menu mainMenu)
    {
        EndGameEngine.menuMgr = new MenuMgr();
        mainMenu = new Menu(GameMenus.MAIN_MENU);
        EndGameEngine.menuMgr.AddMenu(mainMenu);
        OnlineLobbyMenu lobby = new OnlineLobbyMenu(GameMenus.MULTIPLAYER_MENU);
        EndGameEngine.menuMgr.AddMenu(lobby);
        EndGameEngine.menuMgr.MakeActive(GameMenus.MULTIPLAYER_MENU);
        GameFixture.Press(MenuInput.None);
        return lobby;
    }

    /// <summary>
    /// Rebuilds EGENetWork.MyAvailableSessions from scratch with count entries named Host0, Host1
    /// and so on. A count of 0 leaves the list empty, which is how tests make every session go
    /// away.
    /// </summary>
    private static void AddSessions(int count)
    {
        EGENetWork.MyAvailableSessions.Clear();
        for (int i = 0; i < count; i++)
        {
            AvailableSession session = new AvailableSession();
            session.gamerTag = "Host" + i;
            session.numPlayers = "1/8";
            session.quality = "Good";
            EGENetWork.MyAvailableSessions.Add(session);
        }
    }

    [Fact]
    public void SessionListScrollsStopsAtItsEndsAndHandsOnTheAbsoluteIndex()
    {
        fixture.Run(delegate
        {
            AddSessions(14);
            SessionListMenu list = new SessionListMenu();
            // -1 means no session has been chosen, since every real index is 0 or more.
            int chosen = -1;
            list.AddSessionChosenHandler(delegate (object sender, SessionEventArgs e) { chosen = e.SessionIndex; });

            // LEFT opens the list, and Update returns true while the list stays open.
            GameFixture.Press(MenuInput.LEFT);
            Assert.True(list.Update(0.1f));
            GameFixture.Press(MenuInput.UP);
            list.Update(0.1f);
            // Twenty DOWN presses against 14 sessions stop at index 13, the last one, instead of
            // wrapping, and ACCEPT reports that index.
            for (int i = 0; i < 20; i++)
            {
                GameFixture.Press(MenuInput.DOWN);
                list.Update(0.1f);
            }
            GameFixture.Press(MenuInput.ACCEPT);
            list.Update(0.1f);
            Assert.Equal(13, chosen);

            // Sessions that go while the list is open take the highlight onto the last one left.
            AddSessions(5);
            list.Update(0.1f);
            Assert.Equal(4, chosen);

            // Thirty UP presses overshoot the five remaining entries, and the highlight stays at
            // 0.
            for (int i = 0; i < 30; i++)
            {
                GameFixture.Press(MenuInput.UP);
                list.Update(0.1f);
            }
            GameFixture.Press(MenuInput.ACCEPT);
            list.Update(0.1f);
            Assert.Equal(0, chosen);

            // With no sessions left, an update reports nothing, so chosen keeps its -1.
            AddSessions(0);
            chosen = -1;
            list.Update(0.1f);
            Assert.Equal(-1, chosen);

            // RIGHT closes the list, so Update now returns false.
            GameFixture.Press(MenuInput.RIGHT);
            Assert.False(list.Update(0.1f));
        });
    }

    [Fact]
    public void SessionListCannotOpenWithoutSessions()
    {
        fixture.Run(delegate
        {
            // With zero sessions LEFT cannot open the list, so the very first Update already
            // returns false.
            AddSessions(0);
            SessionListMenu list = new SessionListMenu();
            GameFixture.Press(MenuInput.LEFT);
            Assert.False(list.Update(0.1f));
        });
    }

    [Fact]
    public void LobbySearchesWhenItsTimerRunsOutAndGoesBackOnBack()
    {
        fixture.Run(delegate
        {
            Menu mainMenu;
            OnlineLobbyMenu lobby = ActiveLobby(out mainMenu);
            // The other host advertises its mode in property slot 0. That value matches the match
            // type set here, which is what lets the search list it.
            EGENetWork.SetMatchType(NetGameMode.PlayMenu);
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = (int)NetGameMode.PlayMenu;
            NetworkSession otherHost = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 8, 0, properties);

            // After a full second and then one short update, the single advertised session is
            // listed.
            lobby.Update(1.0f);
            lobby.Update(0.1f);
            Assert.Single(EGENetWork.MyAvailableSessions);

            // The next search waits for the timer; then the gone host is no longer found.
            otherHost.Dispose();
            // The updates add up to 0.5 + 0.6 = 1.1 × searchTimeout. The first half is short of
            // the timeout, so the stale entry stays. Only the second part crosses it, and the new
            // search no longer finds the disposed host.
            lobby.Update(OnlineLobbyMenu.searchTimeout * 0.5f);
            lobby.Update(0.1f);
            Assert.Single(EGENetWork.MyAvailableSessions);
            lobby.Update(OnlineLobbyMenu.searchTimeout * 0.6f);
            lobby.Update(0.1f);
            Assert.Empty(EGENetWork.MyAvailableSessions);

            // BACK is ignored while joining, so the lobby stays ACTIVE. As host, BACK leaves: the
            // lobby transitions off and the main menu transitions on.
            EGENetWork.MyNetworkState = NetworkState.JOINING;
            GameFixture.Press(MenuInput.BACK);
            lobby.Update(0.1f);
            Assert.Equal(MenuState.ACTIVE, lobby.State);

            EGENetWork.MyNetworkState = NetworkState.HOST;
            GameFixture.Press(MenuInput.BACK);
            lobby.Update(0.1f);
            Assert.Equal(MenuState.TransitionOff, lobby.State);
            Assert.Equal(MenuState.TransitionOn, mainMenu.State);
        });
    }

    [Fact]
    public void AcceptingQuickPlayHostsASession()
    {
        fixture.Run(delegate
        {
            Menu mainMenu;
            OnlineLobbyMenu lobby = ActiveLobby(out mainMenu);
            // After a second's settling, ACCEPT on the lobby's selected entry hosts a session,
            // seen as state LOBBY with IsHost set.
            lobby.Update(1.0f);
            GameFixture.Press(MenuInput.ACCEPT);
            lobby.Update(0.1f);
            Assert.Equal(NetworkState.LOBBY, EGENetWork.MyNetworkState);
            Assert.True(EGENetWork.networkSession.IsHost);
            // Drops the hosted session so later tests in the collection start without one.
            EGENetWork.ResetNetwork();
        });
    }

    [Fact]
    public void MenuSelectionMovesWrapsAndBackRunsTheBackFunction()
    {
        fixture.Run(delegate
        {
            EndGameEngine.menuMgr = new MenuMgr();
            Menu menu = new Menu(GameMenus.MAIN_MENU);
            EndGameEngine.menuMgr.AddMenu(menu);
            string accepted = null;
            for (int i = 0; i < 3; i++)
            {
                menu.menuEntryList.Add(new MenuEntry().Set("Entry" + i, MenuTextJustify.Left, Vector2.Zero,
                    delegate (object sender, MenuEntry e) { accepted = e.text; }, EndGameEngine.GameAssetMgr));
            }
            // One entry has to start selected; entry 0 is the starting point for the trace below.
            menu.menuEntryList[0].isSelected = true;
            object backSender = null;
            MenuEntry backEntry = null;
            // The back function is registered by menu id, so it is found through
            // GameMenus.MAIN_MENU, the id the menu was built with.
            EndGameEngine.menuMgr.SetBackMenuFunction(GameMenus.MAIN_MENU, delegate (object sender, MenuEntry e) { backSender = sender; backEntry = e; });
            // One second is longer than the 0.5 s Menu.TransitionTime that StartTests restores, so
            // the menu takes input by the first press.
            EndGameEngine.menuMgr.Update(1.0f);

            // Selection trace: UP from 0 wraps to 2, then two DOWN presses go 2 → 0 → 1. ACCEPT
            // therefore runs entry 1's handler, which records "Entry1".
            GameFixture.Press(MenuInput.UP);
            EndGameEngine.menuMgr.Update(0.1f);
            Assert.Equal(2, menu.SelectedEntry);
            GameFixture.Press(MenuInput.DOWN);
            EndGameEngine.menuMgr.Update(0.1f);
            GameFixture.Press(MenuInput.DOWN);
            EndGameEngine.menuMgr.Update(0.1f);
            Assert.Equal(1, menu.SelectedEntry);
            GameFixture.Press(MenuInput.ACCEPT);
            EndGameEngine.menuMgr.Update(0.1f);
            Assert.Equal("Entry1", accepted);

            GameFixture.Press(MenuInput.BACK);
            EndGameEngine.menuMgr.Update(0.1f);
            // BACK calls the back function with the menu as sender and the shared
            // Menu.BackDelegateEntry as the entry, not any entry from the list.
            Assert.Same(menu, backSender);
            Assert.Same(Menu.BackDelegateEntry, backEntry);
        });
    }

    [Fact]
    public void ConfirmPromptTakesTheInputAndRunsItsHandlerOnlyOnAccept()
    {
        fixture.Run(delegate
        {
            EndGameEngine.menuMgr = new MenuMgr();
            Menu menu = new Menu(GameMenus.MAIN_MENU);
            EndGameEngine.menuMgr.AddMenu(menu);
            EndGameEngine.menuMgr.Update(1.0f);
            string confirmed = null;
            EventHandler<MenuEntry> handler = delegate (object sender, MenuEntry e) { confirmed = e.text; };

            // menuMgr.Update hands the ACCEPT to the open prompt, which runs the handler with an
            // entry carrying the prompt's own text.
            ConfirmMessage.AddMessage("Exit Game", handler);
            GameFixture.Press(MenuInput.ACCEPT);
            EndGameEngine.menuMgr.Update(0.1f);
            Assert.Equal("Exit Game", confirmed);
        });
    }

    [Fact]
    public void ErrorMessageWaitsForThePlayer()
    {
        fixture.Run(delegate
        {
            // Update returns true while the message is up. With no input it stays up. On the
            // ACCEPT frame it still returns true, and only the call after that returns false.
            ErrorMessage.AddMessage("first", true);
            GameFixture.Press(MenuInput.None);
            Assert.True(ErrorMessage.Update());
            GameFixture.Press(MenuInput.ACCEPT);
            Assert.True(ErrorMessage.Update());
            Assert.False(ErrorMessage.Update());
        });
    }

    [Fact]
    public void MenuInputReadsPressesNotHeldButtons()
    {
        fixture.Run(delegate
        {
            // PlayerIndex.Two is read from slot 1 of ControllerBase.LastState and CurrentState.
            EndGameEngine.controllingPlayer = PlayerIndex.Two;
            MenuInputReader reader = new MenuInputReader();
            GamePadState a = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.A), new GamePadDPad());
            GamePadState back = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(Buttons.Back), new GamePadDPad());
            GamePadState down = new GamePadState(new GamePadThumbSticks(new Vector2(0, -1), Vector2.Zero), new GamePadTriggers(), new GamePadButtons(), new GamePadDPad());

            // A press means the button is down in CurrentState and up in LastState. A therefore
            // gives ACCEPT once, and the same A held in both states gives None.
            ControllerBase.LastState[1] = new GamePadState();
            ControllerBase.CurrentState[1] = a;
            reader.BeginUpdate(new GameTime());
            Assert.Equal(MenuInput.ACCEPT, reader.menuInput);

            ControllerBase.LastState[1] = a;
            reader.BeginUpdate(new GameTime());
            Assert.Equal(MenuInput.None, reader.menuInput);

            ControllerBase.LastState[1] = new GamePadState();
            // The pad's Back button maps to ExitLevel, not to BACK.
            ControllerBase.CurrentState[1] = back;
            reader.BeginUpdate(new GameTime());
            Assert.Equal(MenuInput.ExitLevel, reader.menuInput);

            // For the left stick pushed down, a fresh push gives DOWN. Once it is held over into
            // LastState, menuInput is None but menuInputContinuos still reports DOWN.
            ControllerBase.CurrentState[1] = down;
            reader.BeginUpdate(new GameTime());
            Assert.Equal(MenuInput.DOWN, reader.menuInput);
            ControllerBase.LastState[1] = down;
            reader.BeginUpdate(new GameTime());
            Assert.Equal(MenuInput.None, reader.menuInput);
            Assert.Equal(MenuInput.DOWN, reader.menuInputContinuos);

            // Clears the static slot 1 and the controlling player so later tests see an idle pad.
            ControllerBase.CurrentState[1] = new GamePadState();
            ControllerBase.LastState[1] = new GamePadState();
            EndGameEngine.controllingPlayer = null;
        });
    }

    [Fact]
    public void MusicTrackKeepsPlayingWithAFreshCue()
    {
        fixture.Run(delegate
        {
            MusicTrackMenu music = new MusicTrackMenu();
            music.LoadMusic();
            music.PlayMusic(0);
            Microsoft.Xna.Framework.Audio.Cue first = music.MusicList[0].Instance;
            Assert.True(first.IsPlaying);

            // The cue is stopped from outside the menu, and AudioEng.Update lets the audio engine
            // process the stop. An XNA Cue cannot be played again once stopped, so PlayMusic(0)
            // has to start a new Cue rather than reuse the old one.
            first.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
            EndGameEngine.AudioEng.Update();
            music.PlayMusic(0);
            Assert.NotSame(first, music.MusicList[0].Instance);
            Assert.True(music.MusicList[0].Instance.IsPlaying);
        });
    }
}
