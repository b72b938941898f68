using Microsoft.Xna.Framework.Net;

namespace IxdaTra
{
    /// <summary>
    /// A found session as the session list shows it: host gamer tag, players as "count/max" and
    /// connection quality as text.
    /// </summary>
    public sealed class AvailableSession
    {
        public string gamerTag;
        public string numPlayers;
        public string quality;
        public AvailableNetworkSession session;
    }
}
