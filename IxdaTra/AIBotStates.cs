namespace IxdaTra
{
    /// <summary>
    /// A bot's behaviour, one state machine each. Several names are one state: a spawned bot
    /// walks to cover and pops out of it (PopOut); in cover it waits for sight (COVER_POINT);
    /// without sight it goes on the attack (Combat); close to its target it walks and fires
    /// (WALK); after a combat roll it fires lying down (PRONE).
    /// </summary>
    public enum AIBotStates
    {
        PopOut,
        COVER_POINT,
        Combat,
        WALK,
        PRONE,
        NumOf,

        WalkToCover = PopOut,
        Chase2 = PopOut,
        WAIT_NO_SIGHT = COVER_POINT,
        ATTACK_COVER = Combat,
        CHARGE = WALK,
        Rush = WALK
    }
}
