/*
 * Configures one menu line through either Set overload, each of which loads the default font and
 * measures the text. Set returns the entry so that calls can be chained. Set must run before Draw,
 * because the font is only loaded there. Each frame the owner calls Update with the frame time and
 * the menu's transition value, which drive the highlight fade and the alpha, and then calls Draw.
 * Accept runs when the entry is chosen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// One line of a menu: its text, where it sits, and the handler run when it is accepted.
    /// </summary>
    public sealed class MenuEntry
    {
        /// <summary>
        /// Colour of every entry's text; the selected entry is drawn brighter.
        /// </summary>
        public static Color MenuColor = Color.LightGray;

        public string text = string.Empty;
        public bool isSelected;
        /// <summary>
        /// Measured in Set at unit scale and multiplied by 1.5 for titles, which matches the title
        /// scale used by Draw.
        /// </summary>
        public float textHeight;
        public Vector2 position;
        public MenuTextJustify justify = MenuTextJustify.Left;
        public MenuEntryType type = MenuEntryType.Text;
        public MenuEntryAttribute attribute = MenuEntryAttribute.None;
        public Texture2D icon;
        public Color diffuse;
        public Color shadow = Color.Black;
        /// <summary>
        /// Starts as an empty array, so Draw's help loop does nothing for entries built with the
        /// short Set.
        /// </summary>
        public string[] helpText = new string[0];
        public EventHandler<MenuEntry> handler;

        private SpriteFont font;
        /// <summary>
        /// Ranges from 0 to 1, where 1 means fully highlighted; Draw uses it to blend colour and
        /// scale.
        /// </summary>
        private float selectionFade;
        private float alpha = 1.0f;

        public MenuEntry Set(string entryText, MenuTextJustify textJustify, Vector2 entryPosition,
            EventHandler<MenuEntry> onAccept, ContentManager content)
        {
            text = entryText;
            justify = textJustify;
            position = entryPosition;
            handler = onAccept;
            // The short Set always resets the colour to MenuColor; the long Set overrides it
            // afterwards.
            diffuse = MenuColor;
            font = content.Load<SpriteFont>(EndGameEngine.DefaultFontName);
            textHeight = font.MeasureString(text).Y;
            return this;
        }

        public MenuEntry Set(MenuEntryType entryType, MenuEntryAttribute entryAttribute, string entryText,
            Vector2 entryPosition, Texture2D entryIcon, Color entryColor, string help1, string help2, string help3,
            EventHandler<MenuEntry> onAccept, ContentManager content)
        {
            // Delegates to the short Set, so entries built this way are always left-justified.
            Set(entryText, MenuTextJustify.Left, entryPosition, onAccept, content);
            type = entryType;
            attribute = entryAttribute;
            icon = entryIcon;
            diffuse = entryColor;
            helpText = new string[] { help1, help2, help3 };
            if (type == MenuEntryType.Title)
            {
                textHeight *= 1.5f;
            }
            return this;
        }

        /// <summary>
        /// Runs the handler, with the menu as sender.
        /// </summary>
        public void Accept(object sender)
        {
            if (handler != null)
            {
                // The handler receives the menu as sender and this entry as the event argument.
                handler(sender, this);
            }
        }

        /// <summary>
        /// The highlight fades in over a quarter second when selected and out when not; the text
        /// fades with the menu.
        /// </summary>
        public void Update(float dt, float transitionDelta)
        {
            if (isSelected)
            {
                // The rate of 4 per second takes the fade from 0 to 1 in a quarter second; for
                // example, dt 0.1 adds 0.4.
                selectionFade = Math.Min(selectionFade + dt * 4.0f, 1.0f);
            }
            else
            {
                selectionFade = Math.Max(selectionFade - dt * 4.0f, 0.0f);
            }
            // The transition value is taken as the alpha directly, with no clamping.
            alpha = transitionDelta;
        }

        /// <summary>
        /// Draws the text; when selectable, the selected entry is brighter and larger, with its
        /// help lines below it.
        /// </summary>
        public void Draw(bool selectable)
        {
            // Non-selectable menus draw no highlight, even if the entry's fade is above zero.
            float highlight = selectable ? selectionFade : 0.0f;
            // Titles draw at 1.5 and grow by up to 10% when fully highlighted, so a selected title
            // reaches 1.65.
            float scale = (type == MenuEntryType.Title ? 1.5f : 1.0f) * (1.0f + highlight * 0.1f);
            // The text is measured at the final scale, so centring and icon size follow the drawn
            // size.
            Vector2 size = font.MeasureString(text) * scale;
            Vector2 at = position;
            if (justify == MenuTextJustify.Center)
            {
                // For centred text, position.X is the centre, so the left edge moves back by half
                // the drawn width.
                at.X -= size.X * 0.5f;
            }
            // A highlight of 0.5 gives a colour halfway between diffuse and white, which is then
            // multiplied by alpha to fade it with the menu.
            Color textColor = Color.Lerp(diffuse, Color.White, highlight) * alpha;

            Menu.spriteBatch.Begin();
            if (icon != null)
            {
                // The icon is a square whose side equals the text height, drawn 4 pixels to the
                // left of the text.
                Menu.spriteBatch.Draw(icon, new Rectangle((int)at.X - (int)size.Y - 4, (int)at.Y, (int)size.Y, (int)size.Y), Color.White * alpha);
            }
            // The shadow is drawn first, 2 pixels down and right, so the text lies on top of it.
            Menu.spriteBatch.DrawString(font, text, at + new Vector2(2, 2), shadow * alpha, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            Menu.spriteBatch.DrawString(font, text, at, textColor, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0);
            // Help lines appear only for Menu-attribute entries and fade in with the highlight.
            if (attribute == MenuEntryAttribute.Menu && highlight > 0.0f)
            {
                Vector2 line = at + new Vector2(0, size.Y);
                for (int i = 0; i < helpText.Length; i++)
                {
                    Menu.spriteBatch.DrawString(font, helpText[i], line, diffuse * (alpha * highlight), 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    // Advances by 0.7 of the line spacing to match the 0.7 scale of the help text.
                    line.Y += font.LineSpacing * 0.7f;
                }
            }
            Menu.spriteBatch.End();
        }
    }
}
