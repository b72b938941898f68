/*
 * Holds whether a cursor is in use and where it sits on screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public struct CursorState
{
    public bool Active;
    public Vector2 Position;
}
