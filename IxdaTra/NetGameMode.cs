namespace IxdaTra
{
    /// <summary>
    /// The match type a session is created and searched with.
    /// </summary>
    public enum NetGameMode
    {
        PlayMenu,
        Match,
        Battle,
        FireFight
    }
}
