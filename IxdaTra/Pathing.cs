/*
 * Finds routes over a grid whose cells each hold a uint of walkable bits, one bit per height
 * level. Initialize sets the grid and prepares OpenList. GetPath converts both ends to cells and
 * expands whatever OpenList.GetLowestF returns until the goal cell and level is taken. It then
 * rebuilds the route from parent links, drops points that HasLineOfSight can see past, and turns
 * the rest into world positions. All search state is static and shared between calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    public class Pathing
    {
        private enum PathingMethod
        {
            Undetermined,
            Success,
            Failure
        }

        /// <summary>
        /// Set by Initialize and read by every method here, so Initialize must run before GetPath.
        /// </summary>
        private static DataContent.PathingBase pathingBase;

        public Pathing()
        {
        }

        /// <summary>
        /// Closed set in the same index layout and bit-per-level form as PathingData; a set bit
        /// marks a cell and level already expanded.
        /// </summary>
        private static uint[] temporaryPathingData;
        private static int routeCount = 0;
        public static int RouteBufferMax = 1000;
        public static bool RouteValid = false;
        /// <summary>
        /// Neighbour offsets as (x, z), so Vector2.Y is the Z step; the order matches cost.
        /// </summary>
        private static Vector2[] directions = new Vector2[]
        {
            new Vector2(0, 1), new Vector2(-1, 1),
            new Vector2(-1, 0), new Vector2(-1, -1),
            new Vector2(0, -1), new Vector2(1, -1),
            new Vector2(1, 0), new Vector2(1, 1)
        };
        /// <summary>
        /// Straight steps cost 10 and diagonals 14, close to 10 times the square root of two.
        /// </summary>
        private static int[] cost = new int[] { 10, 14, 10, 14, 10, 14, 10, 14 };
        /// <summary>
        /// Static scratch reused by each GetPath call: staggeredLoop is the item being expanded,
        /// current the neighbour being tested.
        /// </summary>
        private static Vector3 current = Vector3.Zero;
        private static Vector3 staggeredLoop = Vector3.Zero;
        private static Vector3 startPt = Vector3.Zero;
        private static Vector3 endPt = Vector3.Zero;

        public void LoadContent()
        {
        }

        /// <summary>
        /// Sizes the closed set to the grid and prepares OpenList.
        /// </summary>
        public static void Initialize(DataContent.PathingBase pb)
        {
            pathingBase = pb;
            temporaryPathingData = new uint[pathingBase.PathingSizeX * pathingBase.PathingSizeZ];
            for (int i = 0; i < pathingBase.PathingSizeX * pathingBase.PathingSizeZ; i++)
                temporaryPathingData[i] = 0;

            OpenList.Initialize();
        }

        public static void Update(GameTime gameTime)
        {
        }

        public static void Draw(int qIndex, PlayerBase playerRef, Vector3[] routeResult, int routeCount)
        {
        }

        /// <summary>
        /// Truncates each axis by cell size or height step into result. It returns the cell index
        /// if a walkable level is found, trying Y, Y+1, Y-1, Y+2 and Y-2 in turn and moving
        /// result.Y to it; otherwise it returns -1. Example: Min.X 0, CellSize 2 and X 5.9 give
        /// cell 2.
        /// </summary>
        private static int _PosToGrid(ref Vector3 pos, ref Vector3 result)
        {
            result.X = (int)((pos.X - pathingBase.Min.X) / pathingBase.CellSize);
            result.Z = (int)((pos.Z - pathingBase.Min.Z) / pathingBase.CellSize);
            result.Y = (int)((pos.Y - pathingBase.Min.Y) / pathingBase.HieghtStep);
            uint walkableBit = (uint)(pathingBase.Flg_Walkable << (int)result.Y);
            // The index multiplies X by PathingSizeZ and adds Z, so every other index in this file
            // has to use the same formula.
            int i = (int)(result.X * pathingBase.PathingSizeZ + result.Z);
            if ((pathingBase.PathingData[i] & walkableBit) > 0)
                return i;
            else
            {
                if ((pathingBase.PathingData[i] & (walkableBit << 1)) > 0)
                {
                    result.Y += 1;
                    return i;
                }

                if ((pathingBase.PathingData[i] & (walkableBit >> 1)) > 0)
                {
                    result.Y -= 1;
                    return i;
                }

                if ((pathingBase.PathingData[i] & (walkableBit << 2)) > 0)
                {
                    result.Y += 2;
                    return i;
                }

                if ((pathingBase.PathingData[i] & (walkableBit >> 2)) > 0)
                {
                    result.Y -= 2;
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the count of world points written to routeResult, 0 when no route is found, or
        /// -1 when an end has no walkable level within two of its height. routeResult must hold the
        /// raw parent chain, up to 1000 points, before smoothing shrinks it.
        /// </summary>
        public static int GetPath(ref Vector3 start, ref Vector3 end, Vector3[] routeResult)
        {
            RouteValid = false;
            routeCount = 0;
            int startingLocation = _PosToGrid(ref start, ref startPt);

            if (startingLocation < 0) return -1;

            int endingGoal = _PosToGrid(ref end, ref endPt);

            if (endingGoal < 0) return -1;

            staggeredLoop = startPt;

            OpenList.AddToList(ref staggeredLoop, startingLocation, -1, 0);
            OpenList.SetDestination(ref endPt);
            PathingMethod pathing = PathingMethod.Undetermined;
            int parentItem = -1;

            while (pathing == PathingMethod.Undetermined)
            {
                parentItem = OpenList.GetLowestF(ref staggeredLoop);
                // An empty open list means every reachable cell was tried, so there is no route.
                if (parentItem < 0)
                {
                    pathing = PathingMethod.Failure;
                    break;
                }

                startingLocation = (int)(staggeredLoop.X * pathingBase.PathingSizeZ + staggeredLoop.Z);
                temporaryPathingData[startingLocation] |= (uint)pathingBase.Flg_Walkable << (int)staggeredLoop.Y;

                if (startingLocation == endingGoal && staggeredLoop.Y == endPt.Y)
                    pathing = PathingMethod.Success;
                else
                {
                    // Each neighbour is tried one level below, at, and one above the current level
                    // (loop 0, 1, 2); a level change adds 8 to the step cost.
                    for (int i = 0; i < 8; i++)
                    {
                        current.X = staggeredLoop.X + directions[i].X;
                        current.Z = staggeredLoop.Z + directions[i].Y;
                        current.Y = staggeredLoop.Y - 1;
                        for (int loop = 0; loop < 3; loop++)
                        {
                            // X and Z are clamped into the grid and Y at zero, so a step past an
                            // edge tests the edge cell.
                            current.X = current.X < 0 ? 0 : current.X;
                            current.Z = current.Z < 0 ? 0 : current.Z;
                            current.Y = current.Y < 0 ? 0 : current.Y;
                            current.X = current.X >= pathingBase.PathingSizeX ? pathingBase.PathingSizeX - 1 : current.X;
                            current.Z = current.Z >= pathingBase.PathingSizeZ ? pathingBase.PathingSizeZ - 1 : current.Z;

                            int grid = (int)(current.X * pathingBase.PathingSizeZ + current.Z);
                            uint walkableBit = (uint)(pathingBase.Flg_Walkable << (int)current.Y);

                            // A walkable, unclosed level that is already open gets UpdateParent
                            // with the new cost; otherwise it is added.
                            if ((pathingBase.PathingData[grid] & walkableBit) > 0 && (temporaryPathingData[grid] & walkableBit) == 0)
                            {
                                int openListID = OpenList.IsOpen(grid, (int)current.Y);

                                if (openListID >= 0)
                                    OpenList.UpdateParent(parentItem, openListID, loop != 1 ? cost[i] + 8 : cost[i]);
                                else
                                {
                                    int adder = cost[i];

                                    if (loop != 1)
                                        adder += 8;

                                    // A false return fails the search, but break leaves only the
                                    // level loop; the remaining directions still run before the
                                    // while condition ends the search.
                                    if (!OpenList.AddToList(ref current, grid, parentItem, adder))
                                    {
                                        pathing = PathingMethod.Failure;
                                        break;
                                    }
                                }
                            }

                            current.Y += 1;
                        }
                    }
                }
            }

            if (pathing == PathingMethod.Success)
            {
                routeCount = 0;
                // Walks back from the goal item through the parents. Points are written in order
                // from the goal back to the start.
                int index = parentItem;
                // The walk ends at the start's -1 parent or after 1000 points.
                while (index >= 0 && routeCount < 1000)
                {
                    index = OpenList.GetGridPosition(ref routeResult[routeCount], index);
                    routeCount++;
                }

                // Smoothing compacts the array in place: the goal in slot 0 stays, newRouteCount
                // counts kept points and t is the last point passed.
                int newRouteCount = 1;
                for (int t = 0; t < routeCount;)
                {
                    int holderPosition = t;
                    bool pass = false;
                    // The last two points are appended unless equal to the last kept one; with t
                    // at 0 this compares the goal with itself.
                    if ((t + 2) >= routeCount)
                    {
                        if (routeResult[newRouteCount - 1].X != routeResult[t].X ||
                            routeResult[newRouteCount - 1].Y != routeResult[t].Y ||
                            routeResult[newRouteCount - 1].Z != routeResult[t].Z)
                        {
                            routeResult[newRouteCount++] = routeResult[t];
                        }

                        t++;
                    }
                    else
                    {
                        // Each visible point overwrites the same slot, so only the farthest one
                        // before the first blocked point is kept, and t jumps there.
                        for (int j = t + 2; j < routeCount; j++)
                        {
                            if (!HasLineOfSight(ref routeResult[holderPosition], ref routeResult[j]))
                                break;

                            routeResult[newRouteCount] = routeResult[j];
                            pass = true;

                            t = j;
                        }

                        if (pass) newRouteCount++;

                        // Steps on one point at a time until the point two ahead is visible. If
                        // the first scan found nothing, this loop's first check repeats the failed
                        // t to t+2 test, so t always advances and the outer loop ends.
                        for (int k = t + 2; k < routeCount; k++)
                        {
                            if (HasLineOfSight(ref routeResult[t], ref routeResult[k]))
                                break;

                            t += 1;
                            routeResult[newRouteCount++] = routeResult[t];
                        }
                    }
                }

                // Points go back to world space at the cell's minimum corner, with TestOffsetY
                // added to the height. Example: Min.X -50, CellSize 10 and X 2 give -30.
                for (int index2 = 0; index2 < newRouteCount; index2++)
                {
                    routeResult[index2].X = pathingBase.Min.X + routeResult[index2].X * pathingBase.CellSize;
                    routeResult[index2].Z = pathingBase.Min.Z + routeResult[index2].Z * pathingBase.CellSize;
                    routeResult[index2].Y = pathingBase.Min.Y + routeResult[index2].Y * pathingBase.HieghtStep
                        + pathingBase.TestOffsetY;
                }

                routeCount = newRouteCount;
            }

            // Closed marks are zeroed only in Initialize within this class, so this search's marks
            // go to ClearOpenList, which runs after success and failure alike.
            OpenList.ClearOpenList(temporaryPathingData);

            return routeCount;
        }

        /// <summary>
        /// Walks a Bresenham-style line and fails at the first cell that is walkable neither at
        /// start's level nor one above or below; ends more than one level apart fail at once.
        /// Example: (0,0) to (4,2) checks (0,0), (1,1), (2,1), (3,2) and (4,2).
        /// </summary>
        private static bool HasLineOfSight(ref Vector3 start, ref Vector3 end)
        {
            if (start.Y == end.Y || start.Y == end.Y + 1 || start.Y == end.Y - 1)
            {
                int s, i, deltaEnd, slopeValue;
                uint walkableBit = (uint)pathingBase.Flg_Walkable << (int)start.Y;
                int distanceX = (int)Math.Abs(end.X - start.X);
                int distanceZ = (int)Math.Abs(end.Z - start.Z);
                int tempPosX = (int)start.X;
                int tempPosZ = (int)start.Z;
                int incrementX = 1;
                int heightSwitch = 1;
                if (start.X > end.X)
                {
                    incrementX = -1;
                    heightSwitch = -1;
                }

                int incrementZ = 1;
                int heightSwitch2 = 1;
                if (start.Z > end.Z)
                {
                    incrementZ = -1;
                    heightSwitch2 = -1;
                }

                // The longer axis steps every cell via heightSwitch or heightSwitch2, and the
                // shorter via incrementX or incrementZ when i reaches s; the other pair is zeroed.
                if (distanceX >= distanceZ)
                {
                    incrementX = 0;
                    heightSwitch2 = 0;

                    s = distanceX;
                    i = (distanceX / 2);
                    deltaEnd = distanceZ;
                    slopeValue = distanceX;
                }
                else
                {
                    heightSwitch = 0;
                    incrementZ = 0;

                    s = distanceZ;
                    i = (distanceZ / 2);
                    deltaEnd = distanceX;
                    slopeValue = distanceZ;
                }

                // slopeValue + 1 passes cover both end cells.
                for (int c = 0; c <= slopeValue; c++)
                {
                    int result = (int)(tempPosX * pathingBase.PathingSizeZ + tempPosZ);
                    if ((pathingBase.PathingData[result] & walkableBit) == 0
                        && (pathingBase.PathingData[result] & (walkableBit << 1)) == 0
                        && (pathingBase.PathingData[result] & (walkableBit >> 1)) == 0)
                    {
                        return false;
                    }

                    i += deltaEnd;
                    if (i >= s)
                    {
                        i -= s;
                        tempPosX += incrementX;
                        tempPosZ += incrementZ;
                    }

                    tempPosX += heightSwitch;
                    tempPosZ += heightSwitch2;
                }

                return true;
            }

            return false;
        }
    }
}
