namespace IxdaTra
{
    /// <summary>
    /// The one menu action read from the controllers this frame.
    /// </summary>
    public enum MenuInput
    {
        None,
        UP,
        DOWN,
        LEFT,
        RIGHT,
        ACCEPT,
        BACK,
        Start,
        ExitLevel,

        NONE = None,
        Right = RIGHT
    }
}
