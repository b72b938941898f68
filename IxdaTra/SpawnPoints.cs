using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// The level's spawn points ("spawn_AttackPoint_01", "spawn_Gem_01" markers). Attack points
    /// are claimed by one bot at a time, until that bot frees its claim.
    /// </summary>
    public static class SpawnPoints
    {
        private static List<Vector3>[] points = NewLists();
        private static int[] nextPoint = new int[(int)SpawnPointType.NumOf];
        private static bool[] claims = new bool[0];

        private static List<Vector3>[] NewLists()
        {
            List<Vector3>[] lists = new List<Vector3>[(int)SpawnPointType.NumOf];
            for (int i = 0; i < lists.Length; i++)
            {
                lists[i] = new List<Vector3>();
            }
            return lists;
        }

        public static void LoadContent(Model model)
        {
            points = NewLists();
            List<LevelMarker> markers = LevelMarker.Read(model, "spawn");
            for (int i = 0; i < markers.Count; i++)
            {
                SpawnPointType type;
                if (Enum.TryParse(markers[i].Kind, out type) && type != SpawnPointType.NumOf)
                {
                    points[(int)type].Add(markers[i].Position);
                }
            }
            nextPoint = new int[(int)SpawnPointType.NumOf];
            claims = new bool[points[(int)SpawnPointType.AttackPoint].Count];
        }

        public static int GetNumberOfSpawnPoints(SpawnPointType type)
        {
            return points[(int)type].Count;
        }

        /// <summary>
        /// The point at that index; false when there is none. Direction faces the level's centre.
        /// </summary>
        public static bool GetSpawnPointAtIndex(SpawnPointType type, ref Vector3 position, ref Vector3 direction, int index)
        {
            if (index < 0 || index >= points[(int)type].Count)
            {
                return false;
            }
            position = points[(int)type][index];
            direction = -position;
            direction.Y = 0.0f;
            if (direction.LengthSquared() > 0.0f)
            {
                direction.Normalize();
            }
            return true;
        }

        /// <summary>
        /// Hands out the points of a type in turn, starting over after the last.
        /// </summary>
        public static bool GetNextSpawnPoint(SpawnPointType type, ref Vector3 position, ref Vector3 direction)
        {
            int count = points[(int)type].Count;
            if (count == 0)
            {
                return false;
            }
            int index = nextPoint[(int)type] % count;
            nextPoint[(int)type] = index + 1;
            return GetSpawnPointAtIndex(type, ref position, ref direction, index);
        }

        /// <summary>
        /// The unclaimed attack point nearest the target, its position in position; -1 if none.
        /// </summary>
        public static int GetAttackClosestPoint(ref Vector3 target, ref Vector3 position)
        {
            int best = -1;
            float bestDistance = float.MaxValue;
            List<Vector3> attack = points[(int)SpawnPointType.AttackPoint];
            for (int i = 0; i < attack.Count; i++)
            {
                float distance = (attack[i] - target).LengthSquared();
                if (!claims[i] && distance < bestDistance)
                {
                    best = i;
                    bestDistance = distance;
                }
            }
            if (best >= 0)
            {
                position = attack[best];
            }
            return best;
        }

        public static void GetAttackPosition(int index, ref Vector3 position)
        {
            position = points[(int)SpawnPointType.AttackPoint][index];
        }

        /// <summary>
        /// Claims an attack point, or frees it.
        /// </summary>
        public static void ToggleAttackPoint(int index, bool taken)
        {
            claims[index] = taken;
        }

        public static void ResetAttackPoints()
        {
            for (int i = 0; i < claims.Length; i++)
            {
                claims[i] = false;
            }
        }

        /// <summary>
        /// Claims do not lapse: each is freed by the bot that holds it.
        /// </summary>
        public static void Update(GameTime time)
        {
        }
    }
}
