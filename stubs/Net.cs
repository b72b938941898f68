// Stand-in for Microsoft.Xna.Framework.Net (Xbox LIVE and system-link sessions), which MonoGame
// does not have. Sessions live in this process only: a session one menu creates can be found and
// joined from this machine, and nothing is ever found on a network.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        PlayerMatch
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message) : base(message) { }
    }

    public sealed class NetworkSessionJoinException : NetworkException
    {
        public NetworkSessionJoinException(string message) : base(message) { }
    }

    /// <summary>
    /// Eight integer slots a host publishes and a search must match; null slots match anything.
    /// </summary>
    public sealed class NetworkSessionProperties
    {
        private int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }
    }

    public sealed class NetworkGamer
    {
        public string Gamertag;
    }

    public sealed class GamerJoinedEventArgs : EventArgs
    {
        public NetworkGamer Gamer;
    }

    public sealed class InviteAcceptedEventArgs : EventArgs
    {
        public bool IsCurrentSession;
    }

    public sealed class QualityOfService
    {
        /// <summary>
        /// Always available with a zero round trip; in XNA these are measured, and IsAvailable
        /// stays false until the measurement finishes.
        /// </summary>
        public bool IsAvailable = true;
        public TimeSpan AverageRoundtripTime = TimeSpan.Zero;
    }

    public sealed class AvailableNetworkSession
    {
        internal NetworkSession Session;
        public string HostGamertag;
        public int CurrentGamerCount;
        public int OpenPublicGamerSlots;
        public QualityOfService QualityOfService = new QualityOfService();
    }

    public sealed class AvailableNetworkSessionCollection : List<AvailableNetworkSession>, IDisposable
    {
        public void Dispose()
        {
            Clear();
        }
    }

    public sealed class NetworkSession : IDisposable
    {
        private static List<NetworkSession> openSessions = new List<NetworkSession>();

        private NetworkSession hostSession;
        private NetworkSessionType type;
        private NetworkSessionProperties properties;
        private List<NetworkGamer> gamers = new List<NetworkGamer>();
        private List<NetworkGamer> pendingJoins = new List<NetworkGamer>();
        private NetworkGamer localGamer;
        private bool endedReported;

        public int MaxGamers;
        public bool IsHost;
        public bool IsDisposed;
        public NetworkSessionState SessionState = NetworkSessionState.Lobby;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<EventArgs> SessionEnded;
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        private static NetworkGamer LocalGamer()
        {
            NetworkGamer gamer = new NetworkGamer();
            SignedInGamer signedIn = Gamer.SignedInGamers[PlayerIndex.One];
            gamer.Gamertag = signedIn != null ? signedIn.Gamertag : "Player1";
            return gamer;
        }

        /// <summary>
        /// maxLocalGamers and privateGamerSlots are ignored here; XNA uses them to add the
        /// signed-in local gamers and to keep slots for invited players only.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession();
            session.hostSession = session;
            session.type = sessionType;
            session.properties = sessionProperties != null ? sessionProperties : new NetworkSessionProperties();
            session.MaxGamers = maxGamers;
            session.IsHost = true;
            session.pendingJoins.Add(LocalGamer());
            openSessions.Add(session);
            return session;
        }

        /// <summary>
        /// Searches the sessions open in this process; it completes at once.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            AvailableNetworkSessionCollection found = new AvailableNetworkSessionCollection();
            for (int i = 0; i < openSessions.Count; i++)
            {
                NetworkSession s = openSessions[i];
                if (s.type == sessionType && s.SessionState != NetworkSessionState.Ended && s.Matches(searchProperties))
                {
                    AvailableNetworkSession available = new AvailableNetworkSession();
                    available.Session = s;
                    available.HostGamertag = s.gamers.Count > 0 ? s.gamers[0].Gamertag : "";
                    available.CurrentGamerCount = s.gamers.Count + s.pendingJoins.Count;
                    available.OpenPublicGamerSlots = s.MaxGamers - available.CurrentGamerCount;
                    found.Add(available);
                }
            }
            FindResult result = new FindResult();
            result.AsyncState = asyncState;
            result.Found = found;
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return ((FindResult)result).Found;
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession host = availableSession.Session;
            if (host.IsDisposed || host.SessionState == NetworkSessionState.Ended)
            {
                throw new NetworkSessionJoinException("The session no longer exists.");
            }
            if (host.gamers.Count + host.pendingJoins.Count >= host.MaxGamers)
            {
                throw new NetworkSessionJoinException("The session is full.");
            }
            NetworkSession session = new NetworkSession();
            session.hostSession = host;
            session.type = host.type;
            session.properties = host.properties;
            session.MaxGamers = host.MaxGamers;
            session.localGamer = LocalGamer();
            host.pendingJoins.Add(session.localGamer);
            return session;
        }

        /// <summary>
        /// No invitation can arrive without LIVE, so there is never a session to join.
        /// </summary>
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new NetworkSessionJoinException("There is no invitation to join.");
        }

        private bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; search != null && i < 8; i++)
            {
                if (search[i].HasValue && search[i] != properties[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Delivers the joins and the end of the session since the last update as events.
        /// </summary>
        public void Update()
        {
            // Only the host's object raises GamerJoined, and a session got from Join never does;
            // XNA raises it on every member's session for each gamer, its own local gamers
            // included.
            if (hostSession == this)
            {
                while (pendingJoins.Count > 0)
                {
                    NetworkGamer gamer = pendingJoins[0];
                    pendingJoins.RemoveAt(0);
                    gamers.Add(gamer);
                    if (GamerJoined != null)
                    {
                        GamerJoinedEventArgs args = new GamerJoinedEventArgs();
                        args.Gamer = gamer;
                        GamerJoined(this, args);
                    }
                }
            }
            if (hostSession.SessionState == NetworkSessionState.Ended && !endedReported)
            {
                endedReported = true;
                SessionState = NetworkSessionState.Ended;
                if (SessionEnded != null)
                {
                    SessionEnded(this, EventArgs.Empty);
                }
            }
        }

        public void StartGame()
        {
            // Here any member may start the game, only the caller and the host change state, and
            // no GameStarted event follows; in XNA only the host may call StartGame, and every
            // member's session moves to Playing.
            hostSession.SessionState = NetworkSessionState.Playing;
            SessionState = NetworkSessionState.Playing;
        }

        public void EndGame()
        {
            hostSession.SessionState = NetworkSessionState.Lobby;
            SessionState = NetworkSessionState.Lobby;
        }

        /// <summary>
        /// A host leaving ends the session for everybody in it; a player who joined frees its slot.
        /// </summary>
        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                if (IsHost)
                {
                    SessionState = NetworkSessionState.Ended;
                    openSessions.Remove(this);
                }
                hostSession.gamers.Remove(localGamer);
                hostSession.pendingJoins.Remove(localGamer);
            }
        }

        private sealed class FindResult : IAsyncResult
        {
            public AvailableNetworkSessionCollection Found;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
