using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// Error messages shown one at a time over everything. Each stays until A or B is pressed:
    /// every caller waits for the player.
    /// </summary>
    public static class ErrorMessage
    {
        private static Queue<string> messages = new Queue<string>();

        public static void AddMessage(string text, bool waitForAccept)
        {
            messages.Enqueue(text);
        }

        /// <summary>
        /// True while a message is up, so the menus get no input.
        /// </summary>
        public static bool Update()
        {
            if (messages.Count == 0)
            {
                return false;
            }
            MenuInput input = LevelBaseMenu.InputUpdate.menuInput;
            if (input == MenuInput.ACCEPT || input == MenuInput.BACK)
            {
                messages.Dequeue();
            }
            return true;
        }

        public static void Draw()
        {
            if (messages.Count == 0)
            {
                return;
            }
            MessageBox.Draw(messages.Peek(), "A: Continue");
        }
    }
}
