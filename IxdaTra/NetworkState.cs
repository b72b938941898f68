namespace IxdaTra
{
    /// <summary>
    /// HOST is the resting state, free to host or join; JOINING while a join runs; LOBBY once in
    /// a session; StartLevel asks the session's level to start.
    /// </summary>
    public enum NetworkState
    {
        HOST,
        JOINING,
        LOBBY,
        StartLevel
    }
}
