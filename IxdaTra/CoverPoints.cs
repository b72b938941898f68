using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// The level's cover points ("cover_Spot_01" markers, each with a "popout_Spot_01" marker
    /// where the bot steps out to shoot). A cover faces the nearest wall, which shields it, and
    /// faces a target when the target lies within 45 degrees of that facing, seen from where the
    /// bot steps out. Bots ask for cover; the asks are answered in Update, one cover point to a bot.
    /// </summary>
    public static class CoverPoints
    {
        /// <summary>
        /// How far a cover's wall may be.
        /// </summary>
        public const float WallReach = 300.0f;

        public static List<PropPlacement> Points = new List<PropPlacement>();
        private static List<BaseData> requests = new List<BaseData>();
        private static List<bool> requestFacing = new List<bool>();

        public static void LoadContent(Model model)
        {
            Points.Clear();
            requests.Clear();
            requestFacing.Clear();
            List<LevelMarker> covers = LevelMarker.Read(model, "cover");
            List<LevelMarker> popouts = LevelMarker.Read(model, "popout");
            for (int i = 0; i < covers.Count; i++)
            {
                PropPlacement point = new PropPlacement();
                point.index = i;
                point.position = covers[i].Position;
                point.offset = covers[i].Position;
                for (int j = 0; j < popouts.Count; j++)
                {
                    if (popouts[j].Number == covers[i].Number)
                    {
                        point.offset = popouts[j].Position;
                    }
                }
                point.direction = WallDirection(point.position);
                Points.Add(point);
            }
        }

        /// <summary>
        /// The level direction, of eight, in which the nearest wall stands at chest height.
        /// </summary>
        private static Vector3 WallDirection(Vector3 position)
        {
            IntersectSegmentParams segment = new IntersectSegmentParams();
            Vector3 best = Vector3.UnitZ;
            float nearest = float.MaxValue;
            for (int i = 0; i < 8; i++)
            {
                float angle = MathHelper.PiOver4 * i;
                segment.OnlyWalkable = true;
                segment.SegmentStart = position + new Vector3(0, 80, 0);
                segment.SegmentDirection = new Vector3((float)System.Math.Sin(angle), 0, (float)System.Math.Cos(angle));
                segment.SegmentLength = WallReach;
                segment.SegmentEnd = segment.SegmentStart + segment.SegmentDirection * WallReach;
                segment.PreComputeParameters();
                if (LevelOutside.RayCast(0, ref segment) != MaterialType.None && segment.hitDistance < nearest)
                {
                    nearest = segment.hitDistance;
                    best = segment.SegmentDirection;
                }
            }
            return best;
        }

        /// <summary>
        /// Queues the bot's ask for cover; a bot repositioning keeps the cover it holds until
        /// Update grants another. With facingTarget only a cover facing the bot's target will do.
        /// False when the bot has an ask waiting already.
        /// </summary>
        public static bool RequestCoverPosition(BaseData bot, bool reposition, bool facingTarget)
        {
            if (bot.coverPositionRequested || requests.Contains(bot))
            {
                return false;
            }
            requests.Add(bot);
            requestFacing.Add(facingTarget);
            return true;
        }

        /// <summary>
        /// Drops the bot's waiting ask, if it has one.
        /// </summary>
        public static void CancelRequest(BaseData bot)
        {
            int index = requests.IndexOf(bot);
            if (index >= 0)
            {
                requests.RemoveAt(index);
                requestFacing.RemoveAt(index);
            }
        }

        public static void SetOccupiedFlag(int index, bool occupied)
        {
            if (index >= 0 && index < Points.Count)
            {
                Points[index].State(occupied ? 1 : 0);
            }
        }

        /// <summary>
        /// Frees every cover point and drops the waiting asks.
        /// </summary>
        public static void ResetCoverPoints()
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i].State(0);
            }
            requests.Clear();
            requestFacing.Clear();
        }

        /// <summary>
        /// Answers the waiting asks while this update's route budget lasts: each bot gets the
        /// nearest free cover (facing its target when it asked so) and a route to it, or is told
        /// that none was found. Asks left over wait for the next update.
        /// </summary>
        public static void Update(GameTime time)
        {
            while (requests.Count > 0 && dtStatNavMesh.MaxRoutesThisUpdate > 0)
            {
                BaseData bot = requests[0];
                bool facing = requestFacing[0];
                requests.RemoveAt(0);
                requestFacing.RemoveAt(0);
                int best = -1;
                float bestDistance = float.MaxValue;
                for (int i = 0; i < Points.Count; i++)
                {
                    PropPlacement point = Points[i];
                    if (point.State() > 0 || (bot.coverRePosition && i == bot.coverPositionIndex))
                    {
                        continue;
                    }
                    Vector3 toTarget = bot.TargetPosition - point.offset;
                    toTarget.Y = 0.0f;
                    if (facing && (toTarget.LengthSquared() <= 0.0f || Vector3.Dot(Vector3.Normalize(toTarget), point.direction) < 0.7f))
                    {
                        continue;
                    }
                    float distance = (point.position - bot.Position).LengthSquared();
                    if (distance < bestDistance)
                    {
                        best = i;
                        bestDistance = distance;
                    }
                }

                bot.coverPositionRequested = false;
                bot.coverRePosition = false;
                if (best < 0)
                {
                    bot.coverPositionFailed = true;
                    continue;
                }
                if (bot.coverPositionAquired)
                {
                    SetOccupiedFlag(bot.coverPositionIndex, false);
                }
                PropPlacement chosen = Points[best];
                chosen.State(1);
                bot.coverPositionFailed = false;
                bot.coverPositionAquired = true;
                bot.coverPositionIndex = best;
                bot.coverPosition = chosen.position;
                bot.popoutPosition = chosen.offset;
                bot.coverDirection = chosen.direction;
                bot.NavMeshStart = 0;
                bot.NavMeshCount = LevelBaseMenu.NavigationMesh.GetPath(ref bot.Position, ref chosen.position, BaseData.routePolys, bot.NavMeshRoute, true);
            }
        }
    }
}
