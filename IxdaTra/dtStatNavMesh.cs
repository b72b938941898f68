using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// The level's navigation mesh: convex walkable polygons, searched for routes between two
    /// points. Its file is plain text: "v x y z" lines give vertices, "p i j k ..." lines give
    /// polygons by vertex index, counter-clockwise seen from above; polygons sharing an edge are
    /// neighbours. Each route costs one of MaxRoutesThisUpdate, which the game sets per update.
    /// </summary>
    public sealed class dtStatNavMesh
    {
        public static int MaxRoutesThisUpdate = 64;

        private List<Vector3> vertices = new List<Vector3>();
        private List<int[]> polygons = new List<int[]>();
        private List<int[]> neighbours = new List<int[]>();
        private List<Vector3> centres = new List<Vector3>();

        public void LoadNavigationMesh(string path)
        {
            vertices.Clear();
            polygons.Clear();
            using (StreamReader reader = new StreamReader(Microsoft.Xna.Framework.TitleContainer.OpenStream(path)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length == 4 && fields[0] == "v")
                    {
                        vertices.Add(new Vector3(Number(fields[1]), Number(fields[2]), Number(fields[3])));
                    }
                    else if (fields.Length >= 4 && fields[0] == "p")
                    {
                        int[] polygon = new int[fields.Length - 1];
                        for (int i = 0; i < polygon.Length; i++)
                        {
                            polygon[i] = int.Parse(fields[i + 1], CultureInfo.InvariantCulture);
                        }
                        polygons.Add(polygon);
                    }
                }
            }
            BuildNeighbours();
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Edge e of a polygon runs from its vertex e to vertex e+1; the neighbour across it is the
        /// polygon with the same edge the other way round, or -1.
        /// </summary>
        private void BuildNeighbours()
        {
            neighbours.Clear();
            centres.Clear();
            for (int p = 0; p < polygons.Count; p++)
            {
                int[] polygon = polygons[p];
                int[] across = new int[polygon.Length];
                Vector3 centre = Vector3.Zero;
                for (int e = 0; e < polygon.Length; e++)
                {
                    centre += vertices[polygon[e]];
                    across[e] = -1;
                    int a = polygon[e];
                    int b = polygon[(e + 1) % polygon.Length];
                    for (int q = 0; q < polygons.Count && across[e] < 0; q++)
                    {
                        int[] other = polygons[q];
                        for (int f = 0; f < other.Length && q != p; f++)
                        {
                            if (other[f] == b && other[(f + 1) % other.Length] == a)
                            {
                                across[e] = q;
                            }
                        }
                    }
                }
                neighbours.Add(across);
                centres.Add(centre / polygon.Length);
            }
        }

        private static float Cross(Vector3 a, Vector3 b, Vector3 c)
        {
            return (b.X - a.X) * (c.Z - a.Z) - (b.Z - a.Z) * (c.X - a.X);
        }

        /// <summary>
        /// The polygon under the point, seen from above; else the one whose centre is nearest.
        /// </summary>
        public int FindPolygon(Vector3 point)
        {
            int nearest = -1;
            float nearestDistance = float.MaxValue;
            for (int p = 0; p < polygons.Count; p++)
            {
                int[] polygon = polygons[p];
                bool inside = true;
                for (int e = 0; e < polygon.Length && inside; e++)
                {
                    inside = Cross(vertices[polygon[e]], vertices[polygon[(e + 1) % polygon.Length]], point) <= 0.0f;
                }
                if (inside)
                {
                    return p;
                }
                Vector3 offset = centres[p] - point;
                offset.Y = 0.0f;
                if (offset.LengthSquared() < nearestDistance)
                {
                    nearestDistance = offset.LengthSquared();
                    nearest = p;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Searches the polygons from start to end (A*, from centre to centre), keeping the
        /// polygon path in polys, and writes the route into route, pulled tight to the corners it
        /// must turn round, then the end. Every caller passes smooth as true.
        /// Returns the number of route points; 0 with no route or no route budget left.
        /// </summary>
        public int GetPath(ref Vector3 start, ref Vector3 end, int[] polys, Vector3[] route, bool smooth)
        {
            if (MaxRoutesThisUpdate <= 0 || polygons.Count == 0)
            {
                return 0;
            }
            MaxRoutesThisUpdate--;
            int first = FindPolygon(start);
            int last = FindPolygon(end);
            int count = SearchPolygons(first, last, polys);
            if (count == 0)
            {
                return 0;
            }

            // Each crossed edge, left and right as seen walking along the path.
            Vector3[] lefts = new Vector3[count + 1];
            Vector3[] rights = new Vector3[count + 1];
            lefts[0] = rights[0] = start;
            for (int i = 1; i < count; i++)
            {
                int[] polygon = polygons[polys[i - 1]];
                int[] across = neighbours[polys[i - 1]];
                for (int e = 0; e < polygon.Length; e++)
                {
                    if (across[e] == polys[i])
                    {
                        lefts[i] = vertices[polygon[e]];
                        rights[i] = vertices[polygon[(e + 1) % polygon.Length]];
                    }
                }
            }
            lefts[count] = rights[count] = end;
            return PullTight(lefts, rights, route);
        }

        /// <summary>
        /// A* over the polygons; the path from first to last goes into polys, its length returned.
        /// </summary>
        private int SearchPolygons(int first, int last, int[] polys)
        {
            int n = polygons.Count;
            float[] cost = new float[n];
            int[] from = new int[n];
            bool[] closed = new bool[n];
            List<int> open = new List<int>();
            for (int i = 0; i < n; i++)
            {
                cost[i] = float.MaxValue;
                from[i] = -1;
            }
            cost[first] = 0.0f;
            open.Add(first);
            while (open.Count > 0)
            {
                int best = 0;
                for (int i = 1; i < open.Count; i++)
                {
                    if (cost[open[i]] + Vector3.Distance(centres[open[i]], centres[last]) <
                        cost[open[best]] + Vector3.Distance(centres[open[best]], centres[last]))
                    {
                        best = i;
                    }
                }
                int current = open[best];
                open.RemoveAt(best);
                if (current == last)
                {
                    break;
                }
                closed[current] = true;
                int[] across = neighbours[current];
                for (int e = 0; e < across.Length; e++)
                {
                    int next = across[e];
                    if (next < 0 || closed[next])
                    {
                        continue;
                    }
                    float nextCost = cost[current] + Vector3.Distance(centres[current], centres[next]);
                    if (nextCost < cost[next])
                    {
                        cost[next] = nextCost;
                        from[next] = current;
                        if (!open.Contains(next))
                        {
                            open.Add(next);
                        }
                    }
                }
            }
            if (cost[last] == float.MaxValue)
            {
                return 0;
            }
            int length = 0;
            for (int p = last; p >= 0; p = from[p])
            {
                length++;
            }
            if (length > polys.Length)
            {
                return 0;
            }
            for (int p = last, i = length - 1; p >= 0; p = from[p], i--)
            {
                polys[i] = p;
            }
            return length;
        }

        /// <summary>
        /// The funnel algorithm: walks the crossed edges keeping the narrowest funnel from the last
        /// corner, and adds a corner each time one side crosses the other.
        /// </summary>
        private static int PullTight(Vector3[] lefts, Vector3[] rights, Vector3[] route)
        {
            int points = 0;
            Vector3 apex = lefts[0];
            Vector3 left = lefts[0];
            Vector3 right = rights[0];
            int leftIndex = 0;
            int rightIndex = 0;
            for (int i = 1; i < lefts.Length && points < route.Length; i++)
            {
                if (Cross(apex, right, rights[i]) >= 0.0f)
                {
                    if (apex == right || Cross(apex, left, rights[i]) < 0.0f)
                    {
                        right = rights[i];
                        rightIndex = i;
                    }
                    else
                    {
                        route[points++] = left;
                        apex = left;
                        right = left;
                        rightIndex = leftIndex;
                        i = leftIndex;
                        continue;
                    }
                }
                if (Cross(apex, left, lefts[i]) <= 0.0f)
                {
                    if (apex == left || Cross(apex, right, lefts[i]) > 0.0f)
                    {
                        left = lefts[i];
                        leftIndex = i;
                    }
                    else
                    {
                        route[points++] = right;
                        apex = right;
                        left = right;
                        leftIndex = rightIndex;
                        i = rightIndex;
                        continue;
                    }
                }
            }
            if (points < route.Length)
            {
                route[points++] = lefts[lefts.Length - 1];
            }
            return points;
        }
    }
}
