using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Draws a message and a button hint on a dark box in the middle of the screen.
    /// </summary>
    public static class MessageBox
    {
        public static void Draw(string text, string hint)
        {
            Viewport viewport = EndGameEngine.DefualtViewport;
            Vector2 textSize = Menu.defaultFont.MeasureString(text);
            Rectangle box = new Rectangle(viewport.Width / 2 - (int)textSize.X / 2 - 24, viewport.Height / 2 - 60,
                (int)textSize.X + 48, 120);
            Menu.spriteBatch.Begin();
            Menu.spriteBatch.Draw(LevelBaseMenu.texBlack, box, Color.Black * 0.8f);
            Menu.spriteBatch.DrawString(Menu.defaultFont, text, new Vector2(box.X + 24, box.Y + 20), Color.White);
            Menu.spriteBatch.DrawString(Menu.defaultFont, hint, new Vector2(box.X + 24, box.Y + 70), Color.LightGray);
            Menu.spriteBatch.End();
        }
    }
}
