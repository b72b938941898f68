namespace IxdaTra
{
    /// <summary>
    /// A bot's animation clips. Bots are drawn for the clips from MA5D_Idle up to, not including,
    /// MA5D_RangedMelee, so every clip a living bot plays must lie in that range.
    /// </summary>
    public enum WeaponAnim
    {
        MA5D_Idle,
        Walk,
        Walk_Gun_01,
        Sentry,
        COVER_IDLE_L,
        COVER_IDLE_R,
        COVERLEFT,
        COVERRIGHT,
        COVERUP,
        COVERARMEDFORWARD,
        BROWSEPISTOL,
        FPS_IdleStand,
        Reload_01,
        Roll_Left_01,
        Roll_Right_01,
        Prone_Idle,
        MA5D_RangedMelee,
        MA5D_DyingBack,
        NumOf,

        COVER_LEFT = COVER_IDLE_L,
        COVER_RIGHT = COVER_IDLE_R
    }
}
