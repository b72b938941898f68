/*
 * Keeps notices in two parallel lists of text and expiry time. AddMessage stamps each notice with
 * the current time plus ShowTime. Draw first drops expired notices and then stacks the rest
 * downward from the top-left of the title-safe area. Expiry happens only inside Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Short notices (a gamer joined, a session ended) listed at the top of the screen, each for
    /// a few seconds.
    /// </summary>
    public static class MessagePump
    {
        public static TimeSpan ShowTime = TimeSpan.FromSeconds(3);

        private static List<string> notices = new List<string>();
        private static List<DateTime> expires = new List<DateTime>();

        public static void AddMessage(string text)
        {
            notices.Add(text);
            expires.Add(DateTime.Now + ShowTime);
        }

        public static void Draw()
        {
            // Walks backwards so that removals do not skip entries.
            for (int i = notices.Count - 1; i >= 0; i--)
            {
                if (DateTime.Now > expires[i])
                {
                    notices.RemoveAt(i);
                    expires.RemoveAt(i);
                }
            }
            // Expired notices are already removed when drawing is skipped because no sprite batch
            // exists yet.
            if (notices.Count == 0 || Menu.spriteBatch == null)
            {
                return;
            }
            Rectangle safe = EndGameEngine.DefualtViewport.TitleSafeArea;
            Vector2 position = new Vector2(safe.Left, safe.Top);
            Menu.spriteBatch.Begin();
            for (int i = 0; i < notices.Count; i++)
            {
                // A black copy 2 pixels down and right serves as a drop shadow behind the white
                // text.
                Menu.spriteBatch.DrawString(Menu.defaultFont, notices[i], position + new Vector2(2, 2), Color.Black);
                Menu.spriteBatch.DrawString(Menu.defaultFont, notices[i], position, Color.White);
                position.Y += Menu.defaultFont.LineSpacing;
            }
            Menu.spriteBatch.End();
        }
    }
}
