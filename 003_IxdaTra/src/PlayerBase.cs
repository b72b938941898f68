using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace IxdaTra
{
    /// <summary>
    /// A local player: its pad, camera, weapons and scores.
    /// </summary>
    public class PlayerBase
    {
        public PlayerIndex playerIndex;
        public bool IsValid;
        public GamePadState currentGamePadState;
        public GamePadState lastGamePadState;

        public int CurrentTargetScore;

        /// <summary>
        /// Puts this player's best target score on the leaderboard under their gamer tag and saves
        /// the leaderboard.
        /// </summary>
        public void SavePlayerStatistics()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
            string name = gamer != null ? gamer.Gamertag : "Player" + ((int)playerIndex + 1);
            Storage.SetLeaderboardScore(name, CurrentTargetScore);
            Storage.SaveMyLeaderboardFile(Storage.MyLeaderboardName);
        }
    }
}
