namespace IxdaTra
{
    /// <summary>
    /// A Menu entry carries help lines, drawn under it while it is selected.
    /// </summary>
    public enum MenuEntryAttribute
    {
        None,
        Menu
    }
}
