using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// Something in the level that updates itself each game update.
    /// </summary>
    public abstract class WorldObject
    {
        public static List<WorldObject> worldObjectList = new List<WorldObject>();

        public abstract void Update(GameTime time);
    }
}
