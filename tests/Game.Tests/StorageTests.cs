/*
 * Round-trips the leaderboard through Storage in the fixture's storage folder. It sets the device,
 * writes and reads the file, rejects a malformed file, and saves a player's score under the
 * gamertag. Tests delete the file wherever a later test would otherwise read it.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using IxdaTra;
using Xunit;

[Collection("Game")]
public sealed class StorageTests
{
    private readonly GameFixture fixture;

    public StorageTests(GameFixture fixture)
    {
        this.fixture = fixture;
    }

    /// <summary>
    /// The file sits under the fixture's storage folder and the game name. The folder is created
    /// first, so File.Delete and File.WriteAllText on this path do not fail on a missing directory.
    /// </summary>
    public static string LeaderboardPath(GameFixture fixture)
    {
        string folder = Path.Combine(fixture.StorageFolder, EndGameEngine.GameSettings.GameName);
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, Storage.MyLeaderboardName);
    }

    [Fact]
    public void LeaderboardSurvivesASaveAndARead()
    {
        fixture.Run(delegate
        {
            Storage.SetStorageDevice(PlayerIndex.One, EndGameEngine.GameSettings.GameName);
            Assert.True(Storage.DoneStorageDeviceSelect);
            File.Delete(LeaderboardPath(fixture));
            // With the file deleted the read still succeeds and leaves an empty leaderboard.
            Assert.True(Storage.ReadMyLeaderboardFile(Storage.MyLeaderboardName));
            Assert.Empty(Storage.Leaderboard);

            // Ann keeps 120 because the lower 80 does not replace it, and Bob's 0 adds no entry,
            // so exactly one entry is saved.
            Storage.SetLeaderboardScore("Ann", 120);
            Storage.SetLeaderboardScore("Ann", 80);
            Storage.SetLeaderboardScore("Bob", 0);
            Storage.Leaderboard[0].Uploaded = true;
            Storage.SaveMyLeaderboardFile(Storage.MyLeaderboardName);
            Storage.Leaderboard.Clear();

            Assert.True(Storage.ReadMyLeaderboardFile(Storage.MyLeaderboardName));
            Assert.Single(Storage.Leaderboard);
            Assert.Equal("Ann", Storage.Leaderboard[0].Name);
            Assert.Equal(120, Storage.Leaderboard[0].Score);
            // Uploaded is saved and read back, and MyLeaderboardResetUpload clears it.
            Assert.True(Storage.Leaderboard[0].Uploaded);
            Storage.MyLeaderboardResetUpload();
            Assert.False(Storage.Leaderboard[0].Uploaded);
        });
    }

    [Fact]
    public void UnreadableLeaderboardFailsTheReadAndKeepsTheScores()
    {
        fixture.Run(delegate
        {
            Storage.SetStorageDevice(PlayerIndex.One, EndGameEngine.GameSettings.GameName);
            Storage.Leaderboard.Clear();
            Storage.SetLeaderboardScore("Ann", 50);
            // "many" is not a number, so the read fails and the 50 already in memory stays.
            File.WriteAllText(LeaderboardPath(fixture), "Ann\tmany\tTrue\n");
            Assert.False(Storage.ReadMyLeaderboardFile(Storage.MyLeaderboardName));
            Assert.Equal(50, Storage.Leaderboard[0].Score);
            File.Delete(LeaderboardPath(fixture));
        });
    }

    [Fact]
    public void PlayerStatisticsGoOnTheLeaderboardUnderTheGamerTag()
    {
        fixture.Run(delegate
        {
            Storage.SetStorageDevice(PlayerIndex.One, EndGameEngine.GameSettings.GameName);
            Storage.Leaderboard.Clear();
            Guide.ShowSignIn(1, false);
            PlayerBase player = LevelBaseMenu.Players[0];
            player.playerIndex = PlayerIndex.One;
            player.CurrentTargetScore = 300;
            // SavePlayerStatistics writes to the file. Clearing the list before the read shows the
            // entry came from disk under the signed-in gamertag.
            player.SavePlayerStatistics();
            Storage.Leaderboard.Clear();
            Assert.True(Storage.ReadMyLeaderboardFile(Storage.MyLeaderboardName));
            Assert.Equal(Gamer.SignedInGamers[PlayerIndex.One].Gamertag, Storage.Leaderboard[0].Name);
            Assert.Equal(300, Storage.Leaderboard[0].Score);
            player.CurrentTargetScore = 0;
            File.Delete(LeaderboardPath(fixture));
        });
    }
}
