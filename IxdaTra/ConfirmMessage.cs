using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// A yes/no prompt over the menus. Accept runs the handler with an entry whose text is the
    /// prompt's text; back closes the prompt.
    /// </summary>
    public static class ConfirmMessage
    {
        private static MenuEntry entry;

        public static void AddMessage(string text, EventHandler<MenuEntry> handler)
        {
            entry = new MenuEntry();
            entry.text = text;
            entry.handler = handler;
        }

        /// <summary>
        /// Answers the prompt from the menu input; true while a prompt is up, so the menus get no
        /// input.
        /// </summary>
        public static bool Update()
        {
            if (entry == null)
            {
                return false;
            }
            MenuInput input = LevelBaseMenu.InputUpdate.menuInput;
            if (input == MenuInput.ACCEPT)
            {
                MenuEntry accepted = entry;
                entry = null;
                accepted.Accept(accepted);
            }
            else if (input == MenuInput.BACK)
            {
                entry = null;
            }
            return true;
        }

        public static void Draw()
        {
            if (entry == null)
            {
                return;
            }
            MessageBox.Draw(entry.text + "?", "A: Yes    B: No");
        }
    }
}
