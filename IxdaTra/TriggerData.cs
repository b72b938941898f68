namespace IxdaTra
{
    /// <summary>
    /// The trigger zones' switch for target zones, which the main menu turns on.
    /// </summary>
    public sealed class TriggerData
    {
        public static bool TargetsActive = false;
    }
}
