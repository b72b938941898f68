/*
 * Multiplayer lobby menu with four text entries (quick play, find, create, profile) and a session
 * list overlay. While the menu is active, Update counts time since the last search. It starts a
 * new matchmaking search when the timeout passes, or after a sixth of it when no sessions are
 * available. The back input leaves for the start or main menu unless a join is in progress.
 * MakeActive resets the network and presets the delay to the timeout, so a search starts on the
 * first active update. Picking a session in the list joins it through OnFindJoined.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using IxdaTra;
using DataContent;
#endregion

/// -------------------------------------------------------------------------------------
/// <summary>
/// The Multiplayer guffer menu
/// </summary>
/// -------------------------------------------------------------------------------------
public sealed class OnlineLobbyMenu : Menu
{
    #region Public Methods and Functions

    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// BaseClass Constructor
    /// </summary>
    /// <param name="type"></param>
    /// --------------------------------------------------------------------------------------------
    public OnlineLobbyMenu(GameMenus type) : base(type)
    {
        
    }
    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// Load graphics and assets for this Menu
    /// </summary>
    /// --------------------------------------------------------------------------------------------
    public override void LoadContent()
    {
        base.LoadContent();
        // Each LoadContent call appends the four entries to menuEntryList.
        ReloadMenuText();

        sessionList.Reset();
        sessionList.AddSessionChosenHandler(new EventHandler<SessionEventArgs>(OnFindJoined));
    }
    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// Update the contents of the menu
    /// </summary>
    /// <param name="elapsedTimeSec"></param>
    /// --------------------------------------------------------------------------------------------
    public override void Update(float elapsedTimeSec)
    {
        base.UpdateTransition(elapsedTimeSec);

        // A positive override limits how many entries are updated, so it must not exceed the
        // list's count.
        int max = (menuListCountOverride > 0) ? menuListCountOverride : menuEntryList.Count;
        for (int i = 0; i < max; i++)
        {
            menuEntryList[i].Update(elapsedTimeSec, transitionDelta);
        }

        if (State == MenuState.ACTIVE)
        {
            m_fMatchmakingDelay += elapsedTimeSec;
            if (LevelBaseMenu.InputUpdate.menuInput == MenuInput.BACK)
            {
                // While joining, the back input is consumed and ignored.
                if (EGENetWork.MyNetworkState == NetworkState.JOINING)
                {
                    LevelBaseMenu.InputUpdate.menuInput = MenuInput.NONE;
                }
                else
                {
                    // The input is cleared before switching, so the next menu does not also act on
                    // it.
                    LevelBaseMenu.InputUpdate.menuInput = MenuInput.NONE;
                    sessionList.IsListActive = false;
                    // After a network error, the error is cleared and the player goes to the start
                    // menu rather than the main menu.
                    if (EGENetWork.IsNetworkError())
                    {
                        EGENetWork.ClearNetworkError();
                        EndGameEngine.menuMgr.MakeActive(GameMenus.START_MENU);
                    }
                    else
                    {
                        EndGameEngine.menuMgr.MakeActive(GameMenus.MAIN_MENU);
                    }
                }
            }
            else if (m_fMatchmakingDelay > searchTimeout || (EGENetWork.MyAvailableSessions.Count < 1 && m_fMatchmakingDelay > searchTimeout / 6.0f))
            {
                // With the default 20-second timeout, a search starts every 20 seconds, or after
                // about 3.3 seconds when no sessions are listed. The return skips the session
                // list, input and music for that update.
                m_fMatchmakingDelay = 0.0f;
                EGENetWork.FindMatchSession();
                return;
            }
            // The find-session step runs on every other active update, including after a back
            // press.
            EGENetWork.EndFindSessionUpdate();
        }

        //we need input for menu bg to fade back in
        if (sessionList.Update(elapsedTimeSec) == false)
        {
            // Menu input is handled only on updates when sessionList.Update returns false.
            HandleInput();
        }

        Menu.PlayMusic(BackgroundMusic.START_MENU);
    }

    public override void Draw()
    {
        // Draws the gradient and button prompts first, then the session list, then the entries.
        // Entries are drawn with a false flag while the list overlay is active.
        spriteBatch.Begin();
        spriteBatch.Draw(texGradientVertical, menuGradientRec, bgTextureColor);
        DrawButtonControl(EndGameEngine.GraphicMgr.GraphicsDevice.Viewport, true, true, false);
        spriteBatch.End();

        sessionList.TextColor = QuickPlay.diffuse;
        sessionList.ShadowColor = QuickPlay.shadow;
        sessionList.RowColor = bgTextureColor;
        sessionList.Draw();

        int max = (menuListCountOverride > 0) ? menuListCountOverride : menuEntryList.Count;
        for (int i = 0; i < max; i++)
        {
            menuEntryList[i].Draw(!sessionList.IsListActive);
        }
    }

    public override void MakeActive(MenuMgr manager)
    {
        base.MakeActive(manager);

        //Turn off Overlay
        sessionList.IsListActive = false;
        // Hides and clears the session list before the network is reset.
        sessionList.Reset();

        //make sure we close out anything open
        EGENetWork.ResetNetworkTimers();
        EGENetWork.ResetNetwork();
        //turn FPS mode off
        LevelBaseMenu.FPSCameraActive = false;

        if (true == IsBackDelegateNull())
        {
            // A back handler is added only when none is set, so repeated activation does not stack
            // handlers.
            BackMenuDelegate += new EventHandler<MenuEntry>(BackMainMenu);
        }

        IxdaTra.Storage.MyLeaderboardResetUpload();
        //-- Set timer up so we can go into matchmaking
        m_fMatchmakingDelay = searchTimeout;

        EndGameEngine.UpdatePresence(GamerPresenceMode.Multiplayer);

    }

    #endregion

    #region Protected Methods

    protected void ReloadMenuText()
    {
        Vector2 pos = Vector2.Zero;

        // Entries start 12% across and 20% down the title-safe area. Each following entry sits one
        // text height below the one before.
        pos.X = titleSafeArea.X + (titleSafeArea.Width * 0.12f);
        pos.Y = titleSafeArea.Y + (titleSafeArea.Height * 0.2f);
        menuEntryList.Add(QuickPlay.Set(EndGameEngine.strLocalize[(int)StringHandleIndex.QUICK_PLAY], MenuTextJustify.LEFT, pos, new EventHandler<MenuEntry>(QuickPlayMenuEntry), EndGameEngine.GameAssetMgr));
        QuickPlay.isSelected = true;
        pos.Y += QuickPlay.textHeight;
        menuEntryList.Add(FindGame.Set(EndGameEngine.strLocalize[(int)StringHandleIndex.FIND_GAME], MenuTextJustify.LEFT, pos, new EventHandler<MenuEntry>(FindMenuEntry), EndGameEngine.GameAssetMgr));
        FindGame.isSelected = false;
        pos.Y += FindGame.textHeight;
        menuEntryList.Add(CreateGame.Set(EndGameEngine.strLocalize[(int)StringHandleIndex.CREATE_GAME], MenuTextJustify.LEFT, pos, new EventHandler<MenuEntry>(CreateMenuEntry), EndGameEngine.GameAssetMgr));
        CreateGame.isSelected = false;
        pos.Y += CreateGame.textHeight;
        menuEntryList.Add(PlayerProfile.Set(EndGameEngine.strLocalize[(int)StringHandleIndex.PLAYER_PROFILE], MenuTextJustify.LEFT, pos, new EventHandler<MenuEntry>(ProfileMenuEntry), EndGameEngine.GameAssetMgr));
        PlayerProfile.isSelected = false;
        pos.Y += PlayerProfile.textHeight;
    }

    void QuickPlayMenuEntry(object sender, MenuEntry e)
    {
        // Creates a session only when the network state is HOST.
        if (EGENetWork.MyNetworkState == NetworkState.HOST)
        {
            EGENetWork.CreateSession();
        }
    }

    void FindMenuEntry(object sender, MenuEntry e)
    {
        // The same handler is also registered as the back function of the stats menu. Called with
        // the back entry, it returns to the multiplayer menu; otherwise it opens the stats menu.
        if (Menu.BackDelegateEntry == e)
        {
            EndGameEngine.menuMgr.MakeActive(GameMenus.MULTIPLAYER_MENU);
        }
        else
        {
            EndGameEngine.menuMgr.SetBackMenuFunction(GameMenus.CHECK_GAME_STATS_MENU, new EventHandler<MenuEntry>(FindMenuEntry));
            EndGameEngine.menuMgr.MakeActive(GameMenus.CHECK_GAME_STATS_MENU);
        }
    }

    void ProfileMenuEntry(object sender, MenuEntry e)
    {
        // Registered as its own back function, in the same way as the find entry, for the profile
        // menu.
        if (Menu.BackDelegateEntry == e)
        {
            EndGameEngine.menuMgr.MakeActive(GameMenus.MULTIPLAYER_MENU);
        }
        else
        {
            EndGameEngine.menuMgr.SetBackMenuFunction(GameMenus.PROFILE_MENU, new EventHandler<MenuEntry>(ProfileMenuEntry));
            EndGameEngine.menuMgr.MakeActive(GameMenus.PROFILE_MENU);
        }
    }

    void CreateMenuEntry(object sender, MenuEntry e)
    {
        // Registered as its own back function, in the same way as the find entry, for the create
        // menu.
        if (Menu.BackDelegateEntry == e)
        {
            EndGameEngine.menuMgr.MakeActive(GameMenus.MULTIPLAYER_MENU);
        }
        else
        {
            EndGameEngine.menuMgr.SetBackMenuFunction(GameMenus.CREATE_MENU, new EventHandler<MenuEntry>(CreateMenuEntry));
            EndGameEngine.menuMgr.MakeActive(GameMenus.CREATE_MENU);
        }
    }

    /// --------------------------------------------------------------------------------------------
    /// <summary>
    /// Session Joined
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// --------------------------------------------------------------------------------------------
    void OnFindJoined(object sender, SessionEventArgs e)
    {
        // Joins the chosen session only when the network state is HOST, clearing the list first.
        if (EGENetWork.MyNetworkState == NetworkState.HOST)
        {
            sessionList.Reset();
            EGENetWork.JoinMatch(e.SessionIndex);
        }
    }

    void BackMainMenu(object sender, MenuEntry e)
    {
        EndGameEngine.menuMgr.MakeActive(GameMenus.MAIN_MENU);
    }

    #endregion

    #region Private and Protected Data Members

    /// <summary>
    /// Seconds since the last search started, counted only while the menu is active.
    /// </summary>
    private float m_fMatchmakingDelay;

    private MenuEntry QuickPlay = new MenuEntry();
    private MenuEntry FindGame = new MenuEntry();
    private MenuEntry CreateGame = new MenuEntry();
    private MenuEntry PlayerProfile = new MenuEntry();

    /// <summary>
    /// Public and static, so a change applies to every lobby instance.
    /// </summary>
    public static float searchTimeout = 20.0f;

    private SessionListMenu sessionList = new SessionListMenu();

    #endregion
}
