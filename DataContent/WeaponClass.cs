namespace DataContent
{
    /// <summary>
    /// What kind of weapon fired a shot.
    /// </summary>
    public class WeaponClass
    {
        public WeaponType WepType;
    }
}
