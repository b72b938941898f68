namespace IxdaTra
{
    /// <summary>
    /// What dealt a blow.
    /// </summary>
    public enum DamegePacketType
    {
        Bullet,
        Explosion,
        Ship
    }
}
