namespace IxdaTra
{
    /// <summary>
    /// A menu fades in (TransitionOn), takes input while ACTIVE, fades out (TransitionOff) and
    /// then rests Inactive.
    /// </summary>
    public enum MenuState
    {
        Inactive,
        TransitionOn,
        ACTIVE,
        TransitionOff,

        Active = ACTIVE
    }
}
