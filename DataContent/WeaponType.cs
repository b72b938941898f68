namespace DataContent
{
    /// <summary>
    /// The weapons. The six that drop between waves, and that bots carry, are 7 to 12 (SMG to
    /// Grenade), with MA5D right after them.
    /// </summary>
    public enum WeaponType
    {
        AssaultRifle = 0,
        M1911 = 1,
        Laser = 2,
        SMG = 7,
        DualSMG = 8,
        SniperRifle = 9,
        Shotgun = 10,
        PlasmaLauncher = 11,
        Grenade = 12,
        MA5D = 13,

        NumOf = 39
    }
}
