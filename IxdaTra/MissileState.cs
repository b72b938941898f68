namespace IxdaTra
{
    /// <summary>
    /// A missile drops and turns from its launcher (Launch), flies out to its waypoint
    /// (Approach), then dives at the player (Attack).
    /// </summary>
    public enum MissileState
    {
        Launch,
        Approach,
        Attack
    }
}
