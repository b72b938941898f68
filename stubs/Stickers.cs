// Stand-in for the engine's GPU decals (bullet marks left on the level). It keeps the marks made
// and lets them fade; it draws none.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    public static class Stickers
    {
        /// <summary>
        /// Seconds a mark stays.
        /// </summary>
        public const float MarkLife = 20.0f;

        public static List<Vector3> Marks = new List<Vector3>();
        private static List<float> lives = new List<float>();

        public static void Add(Vector3 position, Vector3 normal)
        {
            Marks.Add(position);
            lives.Add(MarkLife);
        }

        public static void Update(Vector3 cameraPosition, float elapsed, int queue)
        {
            for (int i = lives.Count - 1; i >= 0; i--)
            {
                lives[i] -= elapsed;
                if (lives[i] <= 0)
                {
                    lives.RemoveAt(i);
                    Marks.RemoveAt(i);
                }
            }
        }

        public static void Draw(PlayerBase player, int queue)
        {
        }
    }
}
