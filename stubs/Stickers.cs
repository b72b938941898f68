// Stand-in for the engine's GPU decals (bullet marks left on the level). It keeps the marks made
// until the level is reset; it draws none.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    public static class Stickers
    {
        public static List<Vector3> Marks = new List<Vector3>();

        public static void Add(Vector3 position, Vector3 normal)
        {
            Marks.Add(position);
        }

        public static void Update(Vector3 cameraPosition, float elapsed, int queue)
        {
        }

        public static void Draw(PlayerBase player, int queue)
        {
        }
    }
}
