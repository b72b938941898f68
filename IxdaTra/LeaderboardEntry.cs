namespace IxdaTra
{
    /// <summary>
    /// A gamer's best score; Uploaded is cleared when it must be shared again.
    /// </summary>
    public sealed class LeaderboardEntry
    {
        public string Name;
        public int Score;
        public bool Uploaded;
    }
}
