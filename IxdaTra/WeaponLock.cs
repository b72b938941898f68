namespace IxdaTra
{
    /// <summary>
    /// How one weapon is unlocked: by what, in which match type, and at which rank (-1: none).
    /// </summary>
    public struct WeaponLock
    {
        public UnlockWithType eUnlockWith;
        public NetGameMode eMatchMode;
        public int UnlockedAt;
    }
}
