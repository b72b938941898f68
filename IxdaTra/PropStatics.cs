namespace IxdaTra
{
    /// <summary>
    /// Asset and mesh names of the props.
    /// </summary>
    public static class PropStatics
    {
        public const string PropPowerUP = "models/props/powerup";
        public const string PropPowerUP_Jewel = "Jewel";
    }
}
