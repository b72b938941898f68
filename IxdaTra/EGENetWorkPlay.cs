namespace IxdaTra
{
    /// <summary>
    /// The remote players of a network match.
    /// </summary>
    public static class EGENetWorkPlay
    {
        /// <summary>
        /// Draws every remote player that has been set up, as the viewer sees them.
        /// </summary>
        public static void DrawNetPlayers(int queue, PlayerBase viewer)
        {
            for (int i = 0; i < LevelBaseMenu.MaxNetPlayers; i++)
            {
                if (LevelBaseMenu.NetPlayers[i].Used && LevelBaseMenu.NetPlayers[i].Player != null)
                {
                    LevelBaseMenu.NetPlayers[i].Player.DrawPlayer(queue, viewer);
                }
            }
        }
    }
}
