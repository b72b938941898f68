// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, marketplace, presence),
// which MonoGame does not have. Nobody is ever signed in to LIVE: a sign-in gives a local offline
// profile. The game counts as a trial (unpaid) and the marketplace never sells.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPrivilegeSetting
    {
        Blocked
    }

    public enum GamerPresenceMode
    {
        AtMenu,
        Multiplayer
    }

    public sealed class GamerPrivileges
    {
        public bool AllowPurchaseContent;
        public GamerPrivilegeSetting AllowUserCreatedContent = GamerPrivilegeSetting.Blocked;
    }

    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode;
    }

    public class Gamer
    {
        public string Gamertag;
        public static SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
    }

    /// <summary>
    /// A local offline profile; it is never on LIVE, so it may not buy content.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive = false;
        public GamerPrivileges Privileges = new GamerPrivileges();
        public GamerPresence Presence = new GamerPresence();
    }

    public sealed class SignedInGamerCollection
    {
        private Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        /// <summary>
        /// The gamer signed in on that controller, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                SignedInGamer gamer;
                gamers.TryGetValue(index, out gamer);
                return gamer;
            }
        }

        internal void SignIn(PlayerIndex index)
        {
            if (!gamers.ContainsKey(index))
            {
                SignedInGamer gamer = new SignedInGamer();
                gamer.Gamertag = "Player" + ((int)index + 1);
                gamers[index] = gamer;
            }
        }
    }

    public static class Guide
    {
        /// <summary>
        /// Always true: there is no purchase here.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return true; }
        }

        /// <summary>
        /// The stand-in shows no Guide screen, so it is never visible.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs the first paneCount controllers in to local offline profiles. A LIVE-only sign-in
        /// cannot succeed here, so it signs nobody in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (onlineOnly)
            {
                return;
            }
            for (int i = 0; i < paneCount && i < 4; i++)
            {
                Gamer.SignedInGamers.SignIn((PlayerIndex)i);
            }
        }

        /// <summary>
        /// There is no marketplace here: the store never opens, nothing is bought and the trial
        /// stays in force.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }
}
