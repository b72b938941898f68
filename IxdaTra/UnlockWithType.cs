namespace IxdaTra
{
    /// <summary>
    /// What unlocks a weapon: nothing needed, or reaching a rank.
    /// </summary>
    public enum UnlockWithType
    {
        AlwaysUnlocked,
        Rank
    }
}
