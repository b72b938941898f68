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

    [Fact]
    public void FoundSessionIsJoinedAndItsEndIsReported()
    {
        fixture.Run(delegate
        {
            EGENetWork.ResetNetwork();
            EGENetWork.SetMatchType(NetGameMode.Match);
            EGENetWork.CreateSession();
            Microsoft.Xna.Framework.Net.NetworkSession host = EGENetWork.networkSession;
            EGENetWork.networkSession = null;
            host.Update();

            EGENetWork.SetMatchType(NetGameMode.Battle);
            EGENetWork.FindMatchSession();
            EGENetWork.EndFindSessionUpdate();
            Assert.Empty(EGENetWork.MyAvailableSessions);

            EGENetWork.SetMatchType(NetGameMode.Match);
            EGENetWork.FindMatchSession();
            EGENetWork.EndFindSessionUpdate();
            Assert.Single(EGENetWork.MyAvailableSessions);
            Assert.Equal("1/8", EGENetWork.MyAvailableSessions[0].numPlayers);

            // Each join leaves the last joined session, so its slot is free again.
            for (int i = 0; i < EGENetWork.MaxGamers; i++)
            {
                EGENetWork.JoinMatch(0);
            }
            Assert.Equal(NetworkState.LOBBY, EGENetWork.MyNetworkState);
            Assert.False(EGENetWork.IsNetworkError());

            host.Dispose();
            EGENetWork.Update(0.1f, true);
            Assert.True(EGENetWork.IsNetworkError());
            Assert.Equal(NetworkState.HOST, EGENetWork.MyNetworkState);
            Assert.Null(EGENetWork.networkSession);

            EGENetWork.JoinMatch(0);
            Assert.Equal(NetworkState.HOST, EGENetWork.MyNetworkState);
            EGENetWork.ResetNetwork();
            Assert.False(EGENetWork.IsNetworkError());
            while (ErrorMessage.Update())
            {
                GameFixture.Press(MenuInput.ACCEPT);
            }
        });
    }
}
