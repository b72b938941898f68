namespace IxdaTra
{
    /// <summary>
    /// Which game logic the level runs. The single-player campaign is the waves mode, so
    /// AVR_SINGLEPLAYER and OnlineCombat_Waves are one value.
    /// </summary>
    public enum GameMode
    {
        CAMPAIGN,
        SinglePlayer_Mission,
        MultiPlayer,
        OnlineCombat_FFA,
        OnlineCombat_CleanUp,
        OnlineCombat_Waves,

        AVR_SINGLEPLAYER = OnlineCombat_Waves
    }
}
