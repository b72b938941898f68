namespace IxdaTra
{
    /// <summary>
    /// An arrow on the HUD pointing to where a hit came from; it fades as AlphaTimer falls to 0.
    /// </summary>
    public struct HitIndicator
    {
        public float AlphaTimer;
        public float DirectionAngle;
    }
}
