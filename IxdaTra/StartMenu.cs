/*
 * Draws the start screen: an optional picture stretched over the default viewport and, until
 * StartControllerSelected is set, a shadowed "Press Start" prompt near the bottom of the
 * title-safe area. Both fade with the menu's transitionDelta.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// The start screen, the first menu: the background picture unless the game replaces it, and
    /// until a controller is chosen a "Press Start" prompt over it.
    /// </summary>
    public sealed class StartMenu : Menu
    {
        public static Texture2D BackGroundOverride;
        public static bool StartControllerSelected = false;

        public StartMenu(GameMenus type)
            : base(type)
        {
        }

        public override void DrawBackground()
        {
            // With no override nothing is drawn, and the base background is not drawn either.
            if (BackGroundOverride != null)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(BackGroundOverride, EndGameEngine.DefualtViewport.Bounds, Color.White * transitionDelta);
                spriteBatch.End();
            }
        }

        public override void Draw()
        {
            if (StartControllerSelected)
            {
                return;
            }
            Viewport viewport = EndGameEngine.DefualtViewport;
            Vector2 size = defaultFont.MeasureString("Press Start");
            // The prompt is centred horizontally with its bottom one text height above the safe
            // bottom, e.g. safe bottom 680 and height 30 put its top at 620.
            Vector2 position = new Vector2(viewport.Width * 0.5f - size.X * 0.5f, viewport.TitleSafeArea.Bottom - size.Y * 2.0f);
            spriteBatch.Begin();
            // A black copy offset by two pixels gives the white text a drop shadow.
            spriteBatch.DrawString(defaultFont, "Press Start", position + new Vector2(2, 2), Color.Black * transitionDelta);
            spriteBatch.DrawString(defaultFont, "Press Start", position, Color.White * transitionDelta);
            spriteBatch.End();
        }
    }
}
