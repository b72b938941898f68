using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace IxdaTra
{
    /// <summary>
    /// The game's network session: hosting, searching and joining player matches, the list of
    /// sessions found, and the error that ended the last attempt.
    /// </summary>
    public partial class EGENetWork
    {
        public const int MaxGamers = 8;

        public static NetworkSession networkSession;
        public static NetworkState MyNetworkState = NetworkState.HOST;
        public static List<AvailableSession> MyAvailableSessions = new List<AvailableSession>();

        private static NetGameMode matchType = NetGameMode.PlayMenu;
        private static string networkError;
        private static IAsyncResult findResult;

        /// <summary>
        /// The IPv4 address this machine is reached on, as a number; 0 when it has none.
        /// </summary>
        private static ulong LookupLocalAddress()
        {
            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
            for (int i = 0; i < addresses.Length; i++)
            {
                if (addresses[i].AddressFamily == AddressFamily.InterNetwork)
                {
                    return BitConverter.ToUInt32(addresses[i].GetAddressBytes(), 0);
                }
            }
            return 0;
        }

        public static bool IsNetworkError()
        {
            return networkError != null;
        }

        public static void ClearNetworkError()
        {
            networkError = null;
        }

        private static void SetNetworkError(string message)
        {
            networkError = message;
            MyNetworkState = NetworkState.HOST;
            ErrorMessage.AddMessage(message, true);
        }

        public static void SetMatchType(NetGameMode mode)
        {
            matchType = mode;
        }

        private static NetworkSessionProperties MatchProperties()
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = (int)matchType;
            return properties;
        }

        /// <summary>
        /// Starts a search for sessions of the chosen match type, unless one is running.
        /// </summary>
        public static void FindMatchSession()
        {
            if (findResult != null)
            {
                return;
            }
            findResult = NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, 1, MatchProperties(), null, null);
        }

        /// <summary>
        /// Once the running search has finished, rebuilds MyAvailableSessions from what it found.
        /// </summary>
        public static void EndFindSessionUpdate()
        {
            if (findResult == null)
            {
                return;
            }
            if (!findResult.IsCompleted)
            {
                return;
            }
            AvailableNetworkSessionCollection found = NetworkSession.EndFind(findResult);
            findResult = null;
            MyAvailableSessions.Clear();
            for (int i = 0; i < found.Count; i++)
            {
                AvailableSession entry = new AvailableSession();
                entry.session = found[i];
                entry.gamerTag = found[i].HostGamertag;
                entry.numPlayers = found[i].CurrentGamerCount + "/" + (found[i].CurrentGamerCount + found[i].OpenPublicGamerSlots);
                entry.quality = QualityText(found[i].QualityOfService);
                MyAvailableSessions.Add(entry);
            }
        }

        private static string QualityText(QualityOfService quality)
        {
            if (!quality.IsAvailable)
            {
                return "Unknown";
            }
            double ms = quality.AverageRoundtripTime.TotalMilliseconds;
            return ms < 100 ? "Good" : (ms < 250 ? "Fair" : "Poor");
        }

        /// <summary>
        /// Forgets a running search.
        /// </summary>
        public static void ResetNetworkTimers()
        {
            findResult = null;
        }

        /// <summary>
        /// Hosts a session of the chosen match type and waits in its lobby.
        /// </summary>
        public static void CreateSession()
        {
            DisposeSession();
            try
            {
                networkSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, MaxGamers, 0, MatchProperties());
                HookSessionEvents();
                MyNetworkState = NetworkState.LOBBY;
            }
            catch (NetworkException e)
            {
                SetNetworkError(e.Message);
            }
        }

        /// <summary>
        /// Joins the session at that index of MyAvailableSessions.
        /// </summary>
        public static void JoinMatch(int index)
        {
            if (index < 0 || index >= MyAvailableSessions.Count)
            {
                return;
            }
            DisposeSession();
            MyNetworkState = NetworkState.JOINING;
            try
            {
                networkSession = NetworkSession.Join(MyAvailableSessions[index].session);
                HookSessionEvents();
                MyNetworkState = NetworkState.LOBBY;
            }
            catch (NetworkException e)
            {
                SetNetworkError(e.Message);
            }
        }

        /// <summary>
        /// An invitation accepted from the Guide leaves the current session for the invited one.
        /// </summary>
        public static void InviteAcceptedEventHandler(object sender, InviteAcceptedEventArgs e)
        {
            if (e.IsCurrentSession)
            {
                return;
            }
            DisposeSession();
            MyNetworkState = NetworkState.JOINING;
            try
            {
                networkSession = NetworkSession.JoinInvited(1);
                HookSessionEvents();
                MyNetworkState = NetworkState.LOBBY;
            }
            catch (NetworkException ex)
            {
                SetNetworkError(ex.Message);
            }
        }

        private static void HookSessionEvents()
        {
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedEventHandler);
            networkSession.SessionEnded += new EventHandler<EventArgs>(SessionEndedEventHandler);
        }

        private static void GamerJoinedEventHandler(object sender, GamerJoinedEventArgs e)
        {
            MessagePump.AddMessage(e.Gamer.Gamertag + " joined");
        }

        private static void SessionEndedEventHandler(object sender, EventArgs e)
        {
            DisposeSession();
            SetNetworkError("The session has ended.");
        }

        /// <summary>
        /// Leaves the session; a host leaving ends it for everybody.
        /// </summary>
        public static void DisposeSession()
        {
            if (networkSession != null)
            {
                networkSession.Dispose();
                networkSession = null;
            }
        }

        /// <summary>
        /// Leaves any session and forgets found sessions, the search and the error.
        /// </summary>
        public static void ResetNetwork()
        {
            DisposeSession();
            MyAvailableSessions.Clear();
            ResetNetworkTimers();
            networkError = null;
            MyNetworkState = NetworkState.HOST;
        }

        /// <summary>
        /// Ends a running match and takes the session back to its lobby.
        /// </summary>
        public static void EnterLobby()
        {
            if (networkSession != null && networkSession.IsHost)
            {
                networkSession.EndGame();
            }
            MyNetworkState = NetworkState.LOBBY;
        }

        /// <summary>
        /// Pumps the session so its events arrive. In the level (not the menu loop) the host
        /// starts the match once the level asks for it.
        /// </summary>
        public static void Update(float elapsed, bool menuLoop)
        {
            if (networkSession == null)
            {
                return;
            }
            networkSession.Update();
            if (networkSession != null && !menuLoop && networkSession.IsHost && NetworkMatchClass.State == NetworkState.StartLevel
                && networkSession.SessionState == NetworkSessionState.Lobby)
            {
                networkSession.StartGame();
            }
        }

        /// <summary>
        /// Shows the last network error over the level.
        /// </summary>
        public static void Draw()
        {
            if (networkError == null)
            {
                return;
            }
            Rectangle safe = EndGameEngine.DefualtViewport.TitleSafeArea;
            Vector2 position = new Vector2(safe.Left, safe.Bottom - Menu.defaultFont.LineSpacing);
            Menu.spriteBatch.Begin();
            Menu.spriteBatch.DrawString(Menu.defaultFont, networkError, position + new Vector2(2, 2), Color.Black);
            Menu.spriteBatch.DrawString(Menu.defaultFont, networkError, position, Color.Red);
            Menu.spriteBatch.End();
        }
    }
}
