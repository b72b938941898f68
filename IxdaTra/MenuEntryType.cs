namespace IxdaTra
{
    /// <summary>
    /// A Title entry is drawn larger than a plain Text entry.
    /// </summary>
    public enum MenuEntryType
    {
        Text,
        Title
    }
}
