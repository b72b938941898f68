using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// Error messages shown one at a time over everything. A message that waits for the player
    /// stays until A or B is pressed; any other goes after a few seconds.
    /// </summary>
    public static class ErrorMessage
    {
        public static float ShowTime = 4.0f;

        private static Queue<string> messages = new Queue<string>();
        private static Queue<bool> waitForPlayer = new Queue<bool>();
        private static float shownFor;

        public static void AddMessage(string text, bool waitForAccept)
        {
            messages.Enqueue(text);
            waitForPlayer.Enqueue(waitForAccept);
        }

        /// <summary>
        /// True while a message is up, so the menus get no input.
        /// </summary>
        public static bool Update(float dt)
        {
            if (messages.Count == 0)
            {
                return false;
            }
            shownFor += dt;
            MenuInput input = LevelBaseMenu.InputUpdate.menuInput;
            bool dismissed = waitForPlayer.Peek()
                ? (input == MenuInput.ACCEPT || input == MenuInput.BACK)
                : shownFor > ShowTime;
            if (dismissed)
            {
                messages.Dequeue();
                waitForPlayer.Dequeue();
                shownFor = 0.0f;
            }
            return true;
        }

        public static void Draw()
        {
            if (messages.Count == 0)
            {
                return;
            }
            MessageBox.Draw(messages.Peek(), waitForPlayer.Peek() ? "A: Continue" : string.Empty);
        }
    }
}
