/*
 * Shows one of six full-screen images with a "Press A to continue." prompt, fading image, button
 * icon and text together by the inherited Timer. Update pauses the level through
 * LevelBaseMenu.GenericPause only while the screen is Active, and a fresh A press moves it to Out.
 * ResetScreen sets it back to the first image and the In state so it can be shown again.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using IxdaTra;

public sealed class ContinuePromptScreen : GameMenuScreenCls
{
    /// <summary>
    /// Indexes pdbImages in DrawPost, so it must stay within 0..5.
    /// </summary>
    public int TextureIndex = 0;

    private Texture2D[] pdbImages = new Texture2D[6];

    public ContinuePromptScreen()
    {
        base.EnableXButton = false;
        // Slots 0..5 are filled in order, so each TextureIndex value maps straight to one loaded
        // image.
        pdbImages[0] = EndGameEngine.GameAssetMgr.Load<Texture2D>(EndGameEngine.AssetsPath + "Screens\\Punderbye0");
        pdbImages[1] = EndGameEngine.GameAssetMgr.Load<Texture2D>(EndGameEngine.AssetsPath + "Screens\\Punderbye1");
        pdbImages[2] = EndGameEngine.GameAssetMgr.Load<Texture2D>(EndGameEngine.AssetsPath + "Screens\\Punderbye2");
        pdbImages[3] = EndGameEngine.GameAssetMgr.Load<Texture2D>(EndGameEngine.AssetsPath + "Screens\\Punderbye3");
        pdbImages[4] = EndGameEngine.GameAssetMgr.Load<Texture2D>(EndGameEngine.AssetsPath + "Screens\\Punderbye4");
        pdbImages[5] = EndGameEngine.GameAssetMgr.Load<Texture2D>(EndGameEngine.AssetsPath + "Screens\\Punderbye5");
    }

    public void ResetScreen()
    {
        TextureIndex = 0;
        State = GameMenuScreenCls.GMSCState.In;
    }

    public override void Update(PlayerBase p, int PlayerIndex)
    {
        // The base update runs first, so the State checked below includes any change it made this
        // frame.
        base.Update(p, PlayerIndex);
        if (State == GameMenuScreenCls.GMSCState.Active)
        {
            // This is set every Active frame, and any other state writes false, so the pause lifts
            // as soon as State leaves Active.
            LevelBaseMenu.GenericPause = true;
            // Only the frame where A goes from up to down counts, so holding A triggers the exit
            // once.
            if (p.currentGamePadState.IsButtonDown(Buttons.A) && p.lastGamePadState.IsButtonUp(Buttons.A))
            {
                State = GameMenuScreenCls.GMSCState.Out;
            }
        }
        else
            LevelBaseMenu.GenericPause = false;
    }

    public override void DrawPost(PlayerBase p, int PlayerIndex)
    {
        if (this.IsActive)
        {

            Viewport viewport = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport;

            // Timer scales byte colour channels below, so it is clamped to 0..1 to keep 255 *
            // Timer inside byte range.
            if (Timer > 1.0f)
            {
                Timer = 1.0f;
            }

            if (Timer < 0.0f)
            {
                Timer = 0.0f;
            }


            Vector2 textPosition = Vector2.Zero;
            int aButtonX;

            textPosition.X = (float)(EndGameEngine.GraphicMgr.GraphicsDevice.Viewport.TitleSafeArea.Center.X);
            // Centres the string on the title-safe centre: with centre 640 and text width 200, X
            // becomes 540.
            textPosition.X = textPosition.X - (Menu.defaultFont.MeasureString("Press A to continue.").X * 0.5f);
            textPosition.Y = EndGameEngine.GraphicMgr.GraphicsDevice.Viewport.TitleSafeArea.Bottom - 42;

            Menu.spriteBatch.Begin();
            // Image and icon share one grey tint equal to Timer, e.g. Timer 0.5 gives 127 in every
            // channel.
            ShadowColor.R = (byte)(255f * Timer);
            ShadowColor.G = (byte)(255f * Timer);
            ShadowColor.B = (byte)(255f * Timer);
            ShadowColor.A = (byte)(255f * Timer);
            Menu.spriteBatch.Draw(pdbImages[TextureIndex], viewport.Bounds, ShadowColor);


            // The 28x28 icon starts where the "A" of the string begins, 2 pixels above the text.
            aButtonX = (int)(textPosition.X + Menu.defaultFont.MeasureString("Press ").X);
            Menu.spriteBatch.Draw(Menu.aButton, new Rectangle(aButtonX, (int)(textPosition.Y - 2), 28, 28), ShadowColor);


            ShadowColor.R = (byte)(92f * Timer);
            ShadowColor.G = (byte)(46f * Timer);
            ShadowColor.B = (byte)(22f * Timer);
            ShadowColor.A = (byte)(255f * Timer);
            // The brown shadow is drawn first, offset by (2,2), so the lighter text drawn next
            // sits on top of it.
            Menu.spriteBatch.DrawString(Menu.defaultFont, "Press A to continue.", textPosition + new Vector2(2, 2), ShadowColor);

            DiffuseColor.R = (byte)(218f * Timer);
            DiffuseColor.G = (byte)(184f * Timer);
            DiffuseColor.B = (byte)(139f * Timer);
            DiffuseColor.A = (byte)(255f * Timer);
            Menu.spriteBatch.DrawString(Menu.defaultFont, "Press A to continue.", textPosition, DiffuseColor);




            Menu.spriteBatch.End();

        }
    }
}
