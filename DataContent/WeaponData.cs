namespace DataContent
{
    /// <summary>
    /// A weapon's stats and ammunition. MaxRangeRatio scales the longest range, 5800 units.
    /// </summary>
    public class WeaponData : WeaponClass
    {
        public int BulletsMagMax;
        public int BulletsInMag;
        public int MaxAmmo;
        public int BulletsTotal;
        public float FireDelay;
        public float ReloadTime;
        public int Damage;
        public float MaxRangeRatio;
        public bool NaderToggled;

        /// <summary>
        /// Magazine, reserve, seconds between shots, seconds to reload, damage a hit, range ratio;
        /// one row a weapon type.
        /// </summary>
        private static readonly float[,] stats = new float[,]
        {
            { (float)WeaponType.AssaultRifle, 32, 320, 0.10f, 2.0f, 20, 0.60f },
            { (float)WeaponType.M1911, 8, 80, 0.30f, 1.5f, 30, 0.35f },
            { (float)WeaponType.Laser, 10, 50, 0.50f, 2.5f, 80, 1.00f },
            { (float)WeaponType.SMG, 40, 400, 0.07f, 2.0f, 12, 0.40f },
            { (float)WeaponType.DualSMG, 60, 480, 0.06f, 2.5f, 12, 0.40f },
            { (float)WeaponType.SniperRifle, 4, 24, 1.20f, 3.0f, 150, 1.00f },
            { (float)WeaponType.Shotgun, 6, 36, 0.90f, 3.0f, 90, 0.25f },
            { (float)WeaponType.PlasmaLauncher, 1, 8, 1.50f, 3.0f, 200, 0.80f },
            { (float)WeaponType.Grenade, 1, 4, 1.00f, 1.0f, 200, 0.30f },
            { (float)WeaponType.MA5D, 36, 360, 0.09f, 2.0f, 22, 0.60f }
        };

        /// <summary>
        /// A full weapon of that type; a type with no row of stats gets the MA5D's.
        /// </summary>
        public static WeaponData Create(WeaponType type)
        {
            int row = stats.GetLength(0) - 1;
            for (int i = 0; i < stats.GetLength(0); i++)
            {
                if ((WeaponType)(int)stats[i, 0] == type)
                {
                    row = i;
                }
            }
            WeaponData data = new WeaponData();
            data.WepType = type;
            data.BulletsMagMax = (int)stats[row, 1];
            data.MaxAmmo = (int)stats[row, 2];
            data.FireDelay = stats[row, 3];
            data.ReloadTime = stats[row, 4];
            data.Damage = (int)stats[row, 5];
            data.MaxRangeRatio = stats[row, 6];
            data.BulletsInMag = data.BulletsMagMax;
            data.BulletsTotal = data.MaxAmmo;
            return data;
        }
    }
}
