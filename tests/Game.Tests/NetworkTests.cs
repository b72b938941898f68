/*
 * Joins and leaves a live NetworkSession through the lobby. A session hosted with
 * NetGameMode.Match in property slot 0 is hidden from a Battle search and then joined through the
 * session list MaxGamers times. Finally its host is disposed to check that EGENetWork reports the
 * loss.
 */
using Microsoft.Xna.Framework.Net;
using IxdaTra;
using Xunit;

[Collection("Game")]
public sealed class NetworkTests
{
    private readonly GameFixture fixture;

    public NetworkTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// Lets the lobby search, then opens its session list and accepts the first entry.
    /// </summary>
    private static void SearchAndJoinFirst(OnlineLobbyMenu lobby)
    {
        // Waiting the whole searchTimeout starts a new search, and the short update after it
        // brings the results in before LEFT opens the list.
        lobby.Update(OnlineLobbyMenu.searchTimeout);
        lobby.Update(0.1f);
        GameFixture.Press(MenuInput.LEFT);
        lobby.Update(0.1f);
        GameFixture.Press(MenuInput.ACCEPT);
        lobby.Update(0.1f);
    }

    [Fact]
    public void SessionChosenInTheLobbyIsJoinedLeftAndItsEndIsReported()
    {
        fixture.Run(delegate
        {
            EGENetWork.ResetNetwork();
            Menu mainMenu;
            OnlineLobbyMenu lobby = MenuTests.ActiveLobby(out mainMenu);
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = (int)NetGameMode.Match;
            NetworkSession host = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, EGENetWork.MaxGamers, 0, properties);

            EGENetWork.SetMatchType(NetGameMode.Battle);
            lobby.Update(OnlineLobbyMenu.searchTimeout);
            lobby.Update(0.1f);
            Assert.Empty(EGENetWork.MyAvailableSessions);

            // Each player who joined and left frees the slot again.
            EGENetWork.SetMatchType(NetGameMode.Match);
            for (int i = 0; i < EGENetWork.MaxGamers; i++)
            {
                // ResetNetwork leaves the last joined session, so each pass searches and joins
                // afresh.
                EGENetWork.ResetNetwork();
                SearchAndJoinFirst(lobby);
                Assert.Equal("1/8", EGENetWork.MyAvailableSessions[0].numPlayers);
                Assert.Equal(NetworkState.LOBBY, EGENetWork.MyNetworkState);
            }
            Assert.False(EGENetWork.IsNetworkError());

            host.Dispose();
            // With the host gone, one network update flags an error, returns the state to HOST and
            // clears networkSession.
            EGENetWork.Update(0.1f, true);
            Assert.True(EGENetWork.IsNetworkError());
            Assert.Equal(NetworkState.HOST, EGENetWork.MyNetworkState);
            Assert.Null(EGENetWork.networkSession);
            EGENetWork.ResetNetwork();
            // Accepts each queued error message until ErrorMessage.Update reports none left, so no
            // message carries over into later tests.
            while (ErrorMessage.Update())
            {
                GameFixture.Press(MenuInput.ACCEPT);
            }
        });
    }
}
