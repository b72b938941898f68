using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// The start screen: until a controller is chosen the menus show only a "Press Start" prompt,
    /// over the background picture unless the game replaces it.
    /// </summary>
    public static class StartMenu
    {
        public static Texture2D BackGroundOverride;
        public static bool StartControllerSelected = false;
    }
}
