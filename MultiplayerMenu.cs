/*
 * Multiplayer lobby menu built on Menu. It lists three entries, and each one picks a network match
 * type and hands control to the gamer card menu. MakeActive clears any earlier network session,
 * saves the leaderboard and player statistics, resets the net players and registers the
 * invite-accepted handler once. Update lets the Start input jump to the press-start screen and
 * keeps the menu music going. Draw renders a shadowed title, the base button controls and an info
 * panel whose text depends on SelectedEntry, so the entry order built in InitalizeMenuEntries must
 * match the cases in Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using IxdaTra;

public sealed class MultiplayerMenu : Menu
{
    /// <summary>
    /// Static, so the InviteAccepted subscription is added at most once, however many times this
    /// menu is created or activated.
    /// </summary>
    private static bool IsInviteHandlerAdded ;

    /// <summary>
    /// Filled in by InitalizeMenuEntries and added to menuEntryList in the order play, match,
    /// battle, which gives SelectedEntry values 0, 1 and 2.
    /// </summary>
    private MenuEntry MenuItemPlay = new MenuEntry();
    private MenuEntry MenuItemMatch = new MenuEntry();
    private MenuEntry MenuItemBattle = new MenuEntry();

    public MultiplayerMenu(GameMenus type)
        : base(type)
    {
    }

    public override void LoadContent()
    {
        base.LoadContent();
        InitalizeMenuEntries();
    }

    public override void  Update(float dt)
    {
        if (State == MenuState.Active)
        {
            // The Start input is reset to None before switching, so base.Update and later frames
            // do not act on the same press again.
            if (LevelBaseMenu.InputUpdate.menuInput == MenuInput.Start)
            {
                LevelBaseMenu.InputUpdate.menuInput = MenuInput.None;
                Manager.MakeActive(GameMenus.PressStart);
            }
        }
        base.Update(dt);

        Menu.PlayMusic(BackgroundMusic.MenuMusic);
    }

    public override void Draw()
    {
        spriteBatch.Begin();

        Color shadowColor = Color.Black;
        // transitionDelta scales the alpha so the title fades with the menu transition; at 0.5 the
        // shadow alpha is (byte)127.5, which is 127.
        shadowColor.A = (byte)(255*transitionDelta);

        Color textColor = Color.Black;
        // Text channels cap at 220 instead of 255, giving a light grey; with transitionDelta at 1
        // the color is (220, 220, 220, 220).
        textColor.R = (byte)(220 * transitionDelta);
        textColor.G = (byte)(220 * transitionDelta);
        textColor.B = (byte)(220 * transitionDelta);
        textColor.A = (byte)(220 * transitionDelta);

        Vector2 titlePosition = new Vector2(520, EndGameEngine.DefualtViewport.TitleSafeArea.Top + 32);
        spriteBatch.DrawString(Menu.defaultFont, ResourceStrings.LookupString(2105198359), titlePosition, shadowColor, 0.0f,
                        Vector2.Zero, 1.5f, SpriteEffects.None, 0);

        // The black copy is drawn first at the base position and the text two pixels up and left,
        // so the black one shows as a drop shadow.
        titlePosition.X -= 2;
        titlePosition.Y -= 2;
        spriteBatch.DrawString(Menu.defaultFont, ResourceStrings.LookupString(2105198359), titlePosition, textColor, 0.0f,
                        Vector2.Zero, 1.5f, SpriteEffects.None, 0);

        spriteBatch.Draw(texGradientVertical, menuGradientRec, bgTextureColor);
        DrawButtonControl(EndGameEngine.GraphicMgr.GraphicsDevice.Viewport, true, true, false);
        
        // Info panel on the right: its heading sits at Y 220 and the text for the selected entry
        // starts at Y 280 below it.
        spriteBatch.Draw(LevelBaseMenu.texBrown, new Rectangle(640, 200, 420, 340), bgTextureColor);
        titlePosition.X = 660;
        titlePosition.Y = 220;
        string infoText = ResourceStrings.LookupString(2105198374);
        spriteBatch.DrawString(Menu.defaultFont, infoText, titlePosition, textColor, 0.0f,
                        Vector2.Zero, 1.2f, SpriteEffects.None, 0);
        titlePosition.Y = 280; 
        // Indices follow the add order in InitalizeMenuEntries; any other value leaves only the
        // panel heading.
        if (SelectedEntry == 0)
        {
            // The description is joined from several resource strings and drawn as one string at
            // 0.8 scale.
            infoText = ResourceStrings.LookupString(2105198402);
            infoText += ResourceStrings.LookupString(2105198432);
            infoText += ResourceStrings.LookupString(2105198209);
            infoText += ResourceStrings.LookupString(2105198238);
            infoText += ResourceStrings.LookupString(2105198278);
            infoText += ResourceStrings.LookupString(2105198305);
            infoText += ResourceStrings.LookupString(2105198080);

            spriteBatch.DrawString(Menu.defaultFont, infoText, titlePosition, textColor, 0.0f,
                                   Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        }
        else if (SelectedEntry == 1)
        {           
            infoText = ResourceStrings.LookupString(2105198100);
            infoText += ResourceStrings.LookupString(2105198305);
            infoText += ResourceStrings.LookupString(2105198080);
            spriteBatch.DrawString(Menu.defaultFont, infoText, titlePosition, textColor, 0.0f,
                                   Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        }
        else if (SelectedEntry == 2)
        {
             infoText = ResourceStrings.LookupString(2105198146);
             infoText += ResourceStrings.LookupString(2105198100);
             infoText += ResourceStrings.LookupString(2105198168);
             spriteBatch.DrawString(Menu.defaultFont, infoText, titlePosition, textColor, 0.0f,
                                   Vector2.Zero, 0.8f, SpriteEffects.None, 0);
         }

        spriteBatch.End();
        base.Draw();
    }

    public override void MakeActive(MenuMgr manager)
    {

        // Base activation runs first, then the earlier network state is torn down before any new
        // join can begin.
        base.MakeActive(manager);

        // Stop network sessions, if any.
         EGENetWork.DisposeSession();

        // The leaderboard is written back only when reading it reports success.
        if (Storage.ReadMyLeaderboardFile(Storage.MyLeaderboardName))
        {
            Storage.SaveMyLeaderboardFile(Storage.MyLeaderboardName);
        }

        LevelBaseMenu.Players[0].SavePlayerStatistics();

        LevelBaseMenu.ResetNetPlayers();

        EGENetWork.ResetNetwork();

        if (!IsInviteHandlerAdded)
        {
            IsInviteHandlerAdded = true;
            // Hooks the static XNA NetworkSession.InviteAccepted event to the network helper's
            // handler.
            NetworkSession.InviteAccepted += EGENetWork.InviteAcceptedEventHandler;
        }
        EndGameEngine.UpdatePresence((GamerPresenceMode)46);
    }

    /// <summary>
    /// Initializes the menu contents.
    /// </summary>
    private void InitalizeMenuEntries()
    {
        Vector2 position = Vector2.Zero;
     
        // Entries start 12% across and 20% down the title-safe area and stack downward by each
        // entry's textHeight.
        position.X = titleSafeArea.X + titleSafeArea.Width * 0.12f;
        position.Y = titleSafeArea.Y + titleSafeArea.Height * 0.20f;
        menuEntryList.Add(MenuItemPlay.Set(ResourceStrings.LookupString(2105197957),MenuTextJustify.Left, position, EventMenuItemPlayMenu, EndGameEngine.GameAssetMgr));
        // Within this method, match is the only entry flagged as selected.
        MenuItemPlay.isSelected = false;

        position.Y = position.Y + MenuItemPlay.textHeight;
        menuEntryList.Add(MenuItemMatch.Set(ResourceStrings.LookupString(2105197972),MenuTextJustify.Left, position, EventMenuItemMatch, EndGameEngine.GameAssetMgr));
        MenuItemMatch.isSelected = true;

        position.Y = position.Y + MenuItemMatch.textHeight;
        menuEntryList.Add(MenuItemBattle.Set(ResourceStrings.LookupString(2105197972),MenuTextJustify.Left, position, EventMenuItemBattle, EndGameEngine.GameAssetMgr));
        MenuItemBattle.isSelected = false;
        
        position.Y = position.Y + MenuItemBattle.textHeight;
    }

    void EventMenuItemPlayMenu(object sender, MenuEntry e)
    {
        JoinGame(NetGameMode.PlayMenu);
    }


    void EventMenuItemMatch(object sender, MenuEntry e)
    {
        JoinGame(NetGameMode.Match);
    }

    void EventMenuItemBattle(object sender, MenuEntry e)
    {
        JoinGame(NetGameMode.Battle);
    }

    /// <summary>
    /// Shared by all three entry handlers: it records the match type and loads the players. It also
    /// sets a back handler so that leaving the gamer card menu goes to the title menu, not back
    /// here.
    /// </summary>
    private void JoinGame(NetGameMode matchType)
    {
        EGENetWork.SetMatchType(matchType);
        LevelBaseMenu.LoadPlayers();
        Manager.SetBackMenuFunction(GameMenus.GamerCardMenu, EventBackGamerCardMenu);
        Manager.MakeActive(GameMenus.GamerCardMenu);
        LevelBaseMenu.gameMode = GameMode.MultiPlayer;
    }

    private void EventBackGamerCardMenu(object sender, MenuEntry e)
    {
        Manager.MakeActive(GameMenus.TitleMenu);
    }
}
