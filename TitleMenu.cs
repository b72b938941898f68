/*
 * Title screen that draws a full-screen background with two button prompts. Outside trial mode, an
 * active title menu moves straight on to the press-start screen. Update only advances the
 * transition and fades the background color, and input is handled from Draw through HandleInput.
 * Its single entry opens the purchase flow after checking sign-in and privileges. The back action
 * either exits the game when IsExitMode is set or returns to press-start.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using IxdaTra;


public sealed class TitleMenu : Menu
{
    /// <summary>
    /// Static flag: when set, the B prompt text changes and the back handler exits the game.
    /// </summary>
    public static bool IsExitMode = false;
    /// <summary>
    /// Not assigned in this class; Draw stretches it over the whole 1280x720 screen.
    /// </summary>
    public static Texture2D BackgroundTexture ;

    public TitleMenu(GameMenus type)
        : base(type)
    {
    }

    public override void LoadContent()
    {
        base.LoadContent();
        InitMenuItem();
    }
    public override void Update(float dt)
    {
        // base.Update is not called here, so only the transition state and the background fade
        // advance.
        UpdateTransition(dt);

        // All four channels follow transitionDelta; at 0.5 the color is (127, 127, 127, 127),
        // which fades the background with the transition.
        bgTextureColor.R = (byte)(255 * transitionDelta);
        bgTextureColor.G = (byte)(255 * transitionDelta);
        bgTextureColor.B = (byte)(255 * transitionDelta);
        bgTextureColor.A = (byte)(255 * transitionDelta);

        Menu.PlayMusic(BackgroundMusic.MenuMusic);
       
    }

    public override void Draw()
    {
        // Nothing is drawn until level loading reports Loaded, and HandleInput is skipped in that
        // case too.
        if (LevelBaseMenu.LoadState != LevelLoadState.Loaded)
            return;

        // The viewport is reset to the default before drawing at fixed 1280x720 coordinates.
        EndGameEngine.GraphicMgr.GraphicsDevice.Viewport = EndGameEngine.DefualtViewport;
        spriteBatch.Begin();
        spriteBatch.Draw(BackgroundTexture, new Rectangle(0, 0, 1280, 720), bgTextureColor);
        Vector2 textPosition = Vector2.Zero;
        Rectangle buttonImageRec ;
        buttonImageRec = new Rectangle();
        Rectangle titleSafeArea = EndGameEngine.DefualtViewport.TitleSafeArea;

        // Prompts sit 96 px in from the safe-area left and 34 px above its bottom. Each label sits
        // 38 px right of its 32 px icon and 4 px lower, and the second prompt is 260 px further
        // right.
        textPosition.X = titleSafeArea.Left + 96;
        textPosition.Y = (EndGameEngine.DefualtViewport.TitleSafeArea.Bottom - 34);
        buttonImageRec.X = (int)textPosition.X;
        buttonImageRec.Y = (int)textPosition.Y;
        buttonImageRec.Width = 32;
        buttonImageRec.Height = 32;
        textPosition.X += 38;
        textPosition.Y += 4;
        spriteBatch.Draw(aButton, buttonImageRec, buttonColor);
        spriteBatch.DrawString(Menu.defaultFont, ResourceStrings.LookupString(2105197993), textPosition, buttonColor, 0.0f,
            Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        textPosition.X += 260;
        buttonImageRec.X += 260;
        spriteBatch.Draw(bButton, buttonImageRec, buttonColor);
        if (IsExitMode)
        {
            spriteBatch.DrawString(Menu.defaultFont, ResourceStrings.LookupString(2105198018), textPosition, buttonColor, 0.0f,
                            Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        }
        else
        {
            spriteBatch.DrawString(Menu.defaultFont, ResourceStrings.LookupString(2105198034), textPosition, buttonColor, 0.0f,
                            Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        }
        // In the full game, an active title menu hands over to press-start from Draw, so this
        // screen passes straight through.
        if (!Guide.IsTrialMode)
        {
            if (State == MenuState.Active)
            {
                Manager.MakeActive(GameMenus.PressStart);
            }
        }


        spriteBatch.End();
        // Input is handled after the batch ends, once per drawn frame.
        HandleInput();
    }

    public override void DrawBackground()
    {
       
    }

    public override void MakeActive(MenuMgr manager)
    {
        base.MakeActive(manager);
    
        BackMenuDelegate += EventBackPlayMenu;
    }
    private void InitMenuItem()
    {
        Vector2 position = Vector2.Zero;

        position.X = titleSafeArea.X + titleSafeArea.Width * 0.2f;
        position.Y = titleSafeArea.Y + titleSafeArea.Height * 0.25f;

        // These fixed values replace the safe-area position and place the buy entry at (560, 480).
        position.X = 480 + 80;
        position.Y = 96+384;
        MenuEntry MenuItemBuy = new MenuEntry();
        MenuEntry MenuItemProfile = new MenuEntry();
        menuEntryList.Add(MenuItemBuy.Set(MenuEntryType.Title, MenuEntryAttribute.Menu,ResourceStrings.LookupString(2105198047), position, null, Color.DarkGray, 
            ResourceStrings.LookupString(2105198056), ResourceStrings.LookupString(2105197827), ResourceStrings.LookupString(2105197846),EventMenuItemBuy, EndGameEngine.GameAssetMgr));
        MenuItemBuy.isSelected = true;
        position.Y = position.Y + MenuItemBuy.textHeight;
        position.X += 30;
    }
    void EventMenuItemBuy(object sender, MenuEntry e)
    {
        // controllingPlayer is read through .Value, so it must have a value when this runs.
        SignedInGamer gamer = Gamer.SignedInGamers[EndGameEngine.controllingPlayer.Value];

        // A player who is not signed in to Live gets the sign-in guide (one pane, online only)
        // unless the guide is already showing.
        if ((gamer == null) || (!gamer.IsSignedInToLive))
        {

            if (!Guide.IsVisible)
            {
                Guide.ShowSignIn(1, true);
            }
        }
        else if (gamer != null)
        {
            if ((gamer.Privileges.AllowPurchaseContent == false)
            || (gamer.Privileges.AllowUserCreatedContent == GamerPrivilegeSetting.Blocked))
            {
                // We need to clear all of the input we have queued up
                LevelBaseMenu.InputUpdate.menuInput = MenuInput.None;
                LevelBaseMenu.InputUpdate.menuInputContinuos = MenuInput.None;
                LevelBaseMenu.InputUpdate.menuInputRightStick = MenuInput.None;

                GamePad.GetState(EndGameEngine.controllingPlayer.Value);

                // When privileges block purchases, an error message is shown instead of the
                // marketplace.
                ErrorMessage.AddMessage(ResourceStrings.LookupString(2105197865), true);
            }
            else
            {
                if (!Guide.IsVisible)
                {
                    Guide.ShowMarketplace(EndGameEngine.controllingPlayer.Value);
                }
            }
        }

    }
    void EventBackPlayMenu(object sender, MenuEntry e)
    {
        // In exit mode, both thread run flags are cleared before the game is asked to exit.
        if (IsExitMode)
        {
            LevelBaseMenu.ThreadMenuRunning = false;
            LevelBaseMenu.UpdateThreadRunning = false;

            EndGameEngine.EGEGame.Exit();
        }
        else
        {
            Manager.MakeActive(GameMenus.PressStart);
        }
    }
}
