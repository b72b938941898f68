#if WINDOWS || XBOX
static class GameStarter
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main()
    {
        MainGame game = new MainGame();
        game.Run();
    }
}
#endif
