using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// The level's trigger zones. Nothing in the game reacts to a player standing in one, so
    /// neither loading nor updating them does any work.
    /// </summary>
    public static class TriggerPoints
    {
        public static void LoadContent(Model model)
        {
        }

        public static void Update(GameTime time)
        {
        }
    }
}
