namespace IxdaTra
{
    /// <summary>
    /// What a spawn point is for: where bots gather to attack, or where a weapon drop appears.
    /// </summary>
    public enum SpawnPointType
    {
        AttackPoint,
        Gem,
        NumOf
    }
}
