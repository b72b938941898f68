using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// A player's weapon locks, one for each weapon type. A new player has every weapon locked
    /// until rank 1.
    /// </summary>
    public sealed class WeaponLocks
    {
        public WeaponLock[] WeaponsLock = new WeaponLock[(int)WeaponType.NumOf];

        public WeaponLocks()
        {
            for (int i = 0; i < WeaponsLock.Length; i++)
            {
                WeaponsLock[i].eUnlockWith = UnlockWithType.Rank;
                WeaponsLock[i].UnlockedAt = 1;
            }
        }

        /// <summary>
        /// Whether a player of that rank may carry the weapon in that match type.
        /// </summary>
        public bool IsUnlocked(WeaponType weapon, NetGameMode matchMode, int rank)
        {
            WeaponLock weaponLock = WeaponsLock[(int)weapon];
            if (weaponLock.eUnlockWith == UnlockWithType.AlwaysUnlocked)
            {
                return weaponLock.eMatchMode == matchMode;
            }
            return rank >= weaponLock.UnlockedAt;
        }
    }
}
