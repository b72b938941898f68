using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Base of a level: its players, load state, update threads and render passes. The level's
    /// statics are shared with the menus, which draw over it.
    /// </summary>
    public class LevelBaseMenu : Menu
    {
        public const int MaxNetPlayers = 8;

        public static PlayerBase[] Players = new PlayerBase[] { new PlayerBase(), new PlayerBase(), new PlayerBase(), new PlayerBase() };
        public static NetPlayer[] NetPlayers = new NetPlayer[MaxNetPlayers];
        public static GameMode gameMode = GameMode.CAMPAIGN;
        public static MenuInputReader InputUpdate = new MenuInputReader();
        public static volatile LevelLoadState LoadState = LevelLoadState.LevelLoading;
        public static volatile bool UpdateThreadRunning = false;
        public static volatile bool ThreadMenuRunning = false;
        public static bool FPSCameraActive = false;
        public static bool GenericPause = false;

        public static Texture2D texBlack;
        public static Texture2D texWhite;
        public static Texture2D texBrown;

        public LevelBaseMenu(GameMenus type)
            : base(type)
        {
        }

        /// <summary>
        /// Makes the plain-colour textures the menus and HUD fill boxes with.
        /// </summary>
        public static void LoadStatics(GraphicsDevice device)
        {
            texBlack = PlainTexture(device, Color.Black);
            texWhite = PlainTexture(device, Color.White);
            texBrown = PlainTexture(device, new Color(92, 46, 22));
        }

        private static Texture2D PlainTexture(GraphicsDevice device, Color color)
        {
            Texture2D texture = new Texture2D(device, 1, 1);
            texture.SetData(new Color[] { color });
            return texture;
        }

        /// <summary>
        /// True while something holds the level still, such as a card waiting for the player.
        /// </summary>
        public static bool IsPaused()
        {
            return GenericPause;
        }

        /// <summary>
        /// Gives each pad its player: the controlling pad and every pad with a signed-in gamer
        /// play, the others sit out.
        /// </summary>
        public static void LoadPlayers()
        {
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex index = (PlayerIndex)i;
                Players[i].playerIndex = index;
                Players[i].IsValid = (EndGameEngine.controllingPlayer.HasValue && EndGameEngine.controllingPlayer.Value == index)
                    || Gamer.SignedInGamers[index] != null;
            }
        }

        /// <summary>
        /// Frees every remote player slot.
        /// </summary>
        public static void ResetNetPlayers()
        {
            for (int i = 0; i < MaxNetPlayers; i++)
            {
                NetPlayers[i].Used = false;
                NetPlayers[i].Player = null;
            }
        }
    }
}
