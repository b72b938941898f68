/*
 * Shows the network sessions from EGENetWork.MyAvailableSessions as a scrolling list of 11 rows
 * and reports which one the player accepts. Update rebuilds the row cache every call from the
 * top-of-window index. It also handles LEFT and RIGHT to activate or deactivate the list, UP and
 * DOWN to scroll, and ACCEPT to raise the chosen-session event. Draw reads only that cache and the
 * animated cursor, so it must follow Update to show current data.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using IxdaTra;

public sealed class SessionEventArgs : EventArgs
{
    /// <summary>
    /// This is the absolute index into the available sessions: the window's top index plus the
    /// highlighted row.
    /// </summary>
    public int SessionIndex = 0;
    public SessionEventArgs() { }
}

/// <summary>
/// Scrolling list of up to 11 visible network sessions; localSessionIndex is the top row and
/// selectedRow is the highlighted row.
/// </summary>
public sealed class SessionListMenu
{
    /// <summary>
    /// The cursor counts from 0 to 6 and sets how many dots follow the scanning text.
    /// </summary>
    private float cursor = 0.0f;
    private int selectedRow = 0;
    private int localSessionIndex = 0;
    private EventHandler<SessionEventArgs> SessionDelegate;
    public bool IsListActive = false;
    public Color TextColor, ShadowColor, RowColor;
    /// <summary>
    /// These cached rows are reused in each update. Name holds the gamer tag, Path the player count
    /// and Hash the quality.
    /// </summary>
    ProfileInfo[] localSession = new ProfileInfo[11];

    public SessionListMenu()
    {
        // index into the local score...
        for (int index = 0; index < 11; index++)
        {
            localSession[index] = new ProfileInfo();
            localSession[index].IsValid = false;
            localSession[index].Name = string.Empty;
            localSession[index].Path = string.Empty;
            localSession[index].Hash = string.Empty;
        }
    }

    public void AddSessionChosenHandler(EventHandler<SessionEventArgs> handler)
    {
        // The handlers are combined into one multicast delegate. Removing the last one leaves
        // null, and Update checks for that before raising.
        SessionDelegate = (EventHandler<SessionEventArgs>)System.Delegate.Combine(SessionDelegate, handler);
    }

    public void RemoveSessionChosenHandler(EventHandler<SessionEventArgs> handler)
    {
        SessionDelegate = (EventHandler<SessionEventArgs>)System.Delegate.Remove(SessionDelegate, handler);
    }

    public void Reset()
    {
        localSessionIndex = 0;
        selectedRow = 0;
        IsListActive = false;
    }

    public bool Update(float delta)
    {
        // The cursor gains 4 per second and wraps to 0 once it passes 6. At 60 frames per second
        // it wraps about every 1.5 seconds.
        cursor += delta * 4.0f;
        cursor = cursor > 6.0f ? 0.0f : cursor;

        // RIGHT leaves the list, and LEFT enters it only when there is at least one session. Both
        // tests read the same input, so a press acts once per update.
        if (IsListActive && LevelBaseMenu.InputUpdate.menuInput == MenuInput.RIGHT)
            IsListActive = false;
        else if (!IsListActive && EGENetWork.MyAvailableSessions.Count > 0 && LevelBaseMenu.InputUpdate.menuInput == MenuInput.LEFT)
            IsListActive = true;

        int sessions = EGENetWork.MyAvailableSessions.Count;

        // Every row is blanked first, so rows past the last session draw as empty strips.
        for ( int index = 0; index < 11; index++)
        {
            localSession[index].IsValid = false;
            localSession[index].Name = string.Empty;
            localSession[index].Path = string.Empty;
            localSession[index].Hash = string.Empty;
        }
        
        if (IsListActive)
        {
            // Sessions may have gone since the last update; the window and highlight are kept on
            // the list.
            if (localSessionIndex + selectedRow >= sessions)
            {
                // For example, 5 sessions give a top index of 0 and row 4, while 20 sessions give
                // a top index of 9 and row 10. Either way the highlight lands on the last session.
                localSessionIndex = Math.Max(0, sessions - 11);
                selectedRow = Math.Max(0, sessions - 1 - localSessionIndex);
            }

            if (LevelBaseMenu.InputUpdate.menuInput == MenuInput.UP)
            {
                selectedRow--;
                // At the top row, UP scrolls the window up instead, and stops at index 0.
                if (selectedRow < 0)
                {
                    selectedRow = 0;
                    localSessionIndex--;
                    if (localSessionIndex < 0)
                        localSessionIndex = 0;
                }
            }
            else if (LevelBaseMenu.InputUpdate.menuInput == MenuInput.DOWN)
            {
                selectedRow++;
                // Past row 10, DOWN scrolls the window. The scroll is undone if it would go past
                // the last session. With fewer sessions than rows, the highlight stays on the last
                // one; for example, with 3 sessions it stays at row 2.
                if (selectedRow >= 11)
                {
                    selectedRow = 10;
                    localSessionIndex++;
                    if (localSessionIndex + selectedRow >= sessions)
                        localSessionIndex--;
                }

                if (selectedRow >= sessions)
                    selectedRow = sessions - 1;
            }

            if (SessionDelegate != null)
            {
                // ACCEPT raises the event only while the list is active, a handler is attached and
                // at least one session exists.
                if (LevelBaseMenu.InputUpdate.menuInput == MenuInput.ACCEPT && sessions > 0)
                {
                    SessionEventArgs hargs = new SessionEventArgs();
                    hargs.SessionIndex = localSessionIndex + selectedRow;
                    SessionDelegate(this, hargs);
                }
            }
        }
        
        // The window fills from localSessionIndex. Rows with no session behind them stay invalid
        // and blank.
        int sessionIndex = localSessionIndex;
        for (int index = 0; index < 11; index++)
        {
            if (sessionIndex < sessions)
            {
                localSession[index].IsValid = true;
                localSession[index].Name = EGENetWork.MyAvailableSessions[sessionIndex].gamerTag;
                localSession[index].Path = EGENetWork.MyAvailableSessions[sessionIndex].numPlayers;
                localSession[index].Hash = EGENetWork.MyAvailableSessions[sessionIndex].quality;
            }
            sessionIndex++;
        }
        return IsListActive;
    }

    public void Draw()
    {
        Viewport viewport = EndGameEngine.DefualtViewport;
        Vector2 pos = Vector2.Zero;
        Rectangle rect = new Rectangle();

        // The panel sits 512 pixels left of the right edge of the title-safe area and 114 below
        // its top. Row height comes from the height of "JS" minus 2, with rows spaced 2 pixels
        // further apart than that.
        pos.X = (viewport.TitleSafeArea.Right) - 512;
        pos.Y = viewport.TitleSafeArea.Top + 114;

        int height = (int)Menu.defaultFont.MeasureString("JS").Y - 2;
        rect.X = (int)pos.X - 4;
        rect.Y = (int)pos.Y - 2;
        rect.Width = 460;
        rect.Height = height;

        Menu.spriteBatch.Begin();
        float scale = 0.85f;
        Color rectColor = RowColor;
        Color color = TextColor;
        // While the list is active, the header is drawn at full scale in light grey (211, 211,
        // 211). Otherwise it is drawn at 0.85 scale.
        if (IsListActive)
        {
            scale = 1.0f;
            color.B = (byte)211;
            color.R = color.G = (byte)211;
        }

        // A negative origin moves the text right and down by that amount times the scale, which
        // makes this a 2-pixel drop shadow.
        Menu.spriteBatch.DrawString(Menu.defaultFont, "Game Status", pos, ShadowColor, 0.0f, new Vector2(-2, -2), scale, SpriteEffects.None, 0);
        Menu.spriteBatch.DrawString(Menu.defaultFont, "Game Status", pos, color, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0);

        if (EGENetWork.MyAvailableSessions.Count < 1)
        {
            string scanTemp = " Scanning ";
            // The dots count is the cursor truncated to a whole number, so from 0 to 6 dots are
            // shown. The -178 origin moves the text to the right of the header.
            for (int index = 0; index < (int)cursor; index++)
            {
                scanTemp += ".";
            }
            color.B = (byte)211;
            color.R = color.G = (byte)211;
            color.A = TextColor.A;
            Menu.spriteBatch.DrawString(Menu.defaultFont, scanTemp, pos, ShadowColor, 0.0f, new Vector2(-180, -2), scale, SpriteEffects.None, 0);
            Menu.spriteBatch.DrawString(Menu.defaultFont, scanTemp, pos, color, 0.0f, new Vector2(-178, 0), scale, SpriteEffects.None, 0);
        }

        rect.Y += (height + 2);
        pos.Y += (height + 2);

        Vector2 gamerTagOffset = Vector2.Zero;
        Vector2 playerCountOffset = new Vector2(210, 0);
        Vector2 qualityOffset = new Vector2(290, 0);

        for (int index = 0; index < 11; index++)
        {
            float tempScale = 0.7f;
            rectColor = RowColor;
            color = TextColor;

            // The highlighted row gets a black strip. Its text has every channel set to
            // TextColor's alpha, so it turns white when that alpha is 255.
            if (IsListActive && this.selectedRow == index)
            {
                tempScale = 0.75f;
                rectColor.R = 0;
                rectColor.G = 0;
                rectColor.B = 0;
                color.R = color.G = color.B = color.A = TextColor.A;
            }

            Menu.spriteBatch.Draw(LevelBaseMenu.texBrown, rect, rectColor);
            // The columns start at offsets 0, 210 and 290 from the row position.
            Menu.spriteBatch.DrawString(Menu.defaultFont, localSession[index].Name, pos + gamerTagOffset, color, 0.0f, Vector2.Zero, tempScale, SpriteEffects.None, 0);
            Menu.spriteBatch.DrawString(Menu.defaultFont, localSession[index].Path, pos + playerCountOffset, color, 0.0f, Vector2.Zero, tempScale, SpriteEffects.None, 0);
            Menu.spriteBatch.DrawString(Menu.defaultFont, localSession[index].Hash, pos + qualityOffset, color, 0.0f, Vector2.Zero, tempScale, SpriteEffects.None, 0);

            rect.Y += (height + 2);
            pos.Y += (height + 2);
        }
        Menu.spriteBatch.End();
    }
}
