namespace IxdaTra
{
    /// <summary>
    /// The states a state may leave for, by what the bot does next.
    /// </summary>
    public enum ExitCalls
    {
        FIRE = AIBotStates.WALK,
        WAITNOSIGHT = AIBotStates.COVER_POINT
    }
}
