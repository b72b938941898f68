namespace IxdaTra
{
    /// <summary>
    /// The music tracks menus ask for; Menu.PlayMusic maps each to its cue.
    /// </summary>
    public enum BackgroundMusic
    {
        MenuMusic,
        START_MENU
    }
}
