namespace IxdaTra
{
    /// <summary>
    /// A remote player's slot; Player stays null until the player has been set up.
    /// </summary>
    public struct NetPlayer
    {
        public bool Used;
        public PlayerBase Player;
    }
}
