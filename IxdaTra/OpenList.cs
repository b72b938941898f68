/*
 * Implements an A* open list over one fixed pool of nodes held in static arrays, which every
 * caller shares. Initialize must run first to allocate the pool. SetDestination then sets the
 * target that AddToList uses for each node's heuristic. A search adds nodes with AddToList, takes
 * the cheapest with GetLowestF, finds queued entries with IsOpen, lowers their cost with
 * UpdateParent, and follows parent indices back through GetGridPosition. ClearOpenList resets the
 * pool and the caller's per-cell array before the next search.
 */
namespace IxdaTra
{
    using System;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Unused marks a free pool slot, Open a queued node, and Closed a node that GetLowestF has
    /// removed.
    /// </summary>
    public enum OpenListState
    {
        Closed = 2,
        Open = 1,
        Unused = 0,
    }

    public struct OpenList
    {
        private static OpenList defaultNode;
        private static int maxItems;
        private static int itemCount;
        private static OpenList[] nodes;
        private static int heapCount;
        /// <summary>
        /// heap[1..heapCount] holds node indices, with each slot's fCost not above its children's.
        /// Slot 0 is unused, so the children of slot n are 2n and 2n+1.
        /// </summary>
        private static int[] heap;
        private static Vector3 destination;
        private OpenListState state;
        private int gCost;
        private int hCost;
        private int fCost;
        private int gridX;
        private int gridY;
        private int gridZ;
        /// <summary>
        /// This is a node index, not a heap slot. It holds the parentIndex given to AddToList, so
        /// it is negative for a node added without a parent.
        /// </summary>
        private int parent;
        private int pathingIndex;

        public void SetOpenParams(ref Vector3 s, int i, int p, int g, int h)
        {
            this.state = OpenListState.Open;
            this.gCost = g;
            this.hCost = h;
            this.fCost = this.gCost + this.hCost;
            this.gridX = (int)s.X;
            this.gridY = (int)s.Y;
            this.gridZ = (int)s.Z;
            this.parent = p;
            this.pathingIndex = i;
        }

        /// <summary>
        /// Returns false once maxItems nodes have been added. Node slots are only handed out in
        /// order and never reused until ClearOpenList. gCost is the step from the parent, whose own
        /// cost is added to it.
        /// </summary>
        public static bool AddToList(ref Vector3 gridPos, int pathingIndex, int parentIndex, int gCost)
        {
            if (itemCount >= maxItems)
            {
                return false;
            }

            // The heuristic is a 10/14 diagonal distance on X and Z only; Y is ignored. For
            // example, offsets of 5 and 2 give 14*2 + 10*3 = 58.
            int h = 0;
            int j = (int)Math.Abs(gridPos.X - destination.X);
            int k = (int)Math.Abs(gridPos.Z - destination.Z);
            if (j > k)
            {
                h = 14 * k + 10 * (j - k);
            }
            else
            {
                h = 14 * j + 10 * (k - j);
            }

            // The stored gCost is cumulative: a step of 10 from a parent whose gCost is 24 gives
            // 34.
            nodes[itemCount].SetOpenParams(ref gridPos, pathingIndex, parentIndex,
                parentIndex < 0 ? gCost : nodes[parentIndex].gCost + gCost, h);
            heapCount++;
            int l = heapCount;
            heap[l] = itemCount;
            itemCount++;
            while (true)
            {
                if (l == 1)
                {
                    return true;
                }

                int a = l / 2;
                // Sifting up stops once the parent slot is strictly cheaper. An equal fCost still
                // swaps, so a newer node moves above an older one of equal cost.
                if (nodes[heap[l]].fCost > nodes[heap[a]].fCost)
                {
                    return true;
                }

                int m = heap[a];
                heap[a] = heap[l];
                heap[l] = m;
                l /= 2;
            }
        }

        /// <summary>
        /// Returns -1 when the heap is empty. Otherwise this writes the cheapest node's grid
        /// position to e, marks it Closed and returns its node index.
        /// </summary>
        public static int GetLowestF(ref Vector3 e)
        {
            if (heapCount == 0)
            {
                return -1;
            }

            int a = heap[1];
            e.X = nodes[a].gridX;
            e.Y = nodes[a].gridY;
            e.Z = nodes[a].gridZ;
            nodes[a].state = OpenListState.Closed;
            // The last heap entry fills the root and then sifts down, swapping with the cheaper
            // child while that child's fCost is not above it.
            heap[1] = heap[heapCount];
            heapCount--;
            int b = 1;
            while (true)
            {
                int c = b;
                if (2 * c + 1 <= heapCount)
                {
                    if (nodes[heap[c]].fCost >= nodes[heap[2 * c]].fCost)
                    {
                        b = 2 * c;
                    }

                    // This compares against whichever of the current slot and left child won, so b
                    // ends on the cheapest of the three, and ties favour the child.
                    if (nodes[heap[b]].fCost >= nodes[heap[2 * c + 1]].fCost)
                    {
                        b = 2 * c + 1;
                    }
                }
                else if (2 * c <= heapCount && nodes[heap[c]].fCost >= nodes[heap[2 * c]].fCost)
                {
                    b = 2 * c;
                }

                if (c == b)
                {
                    break;
                }

                int d = heap[c];
                heap[c] = heap[b];
                heap[b] = d;
            }

            return a;
        }

        /// <summary>
        /// Returns the node's parent node index, so repeated calls walk back along the path toward
        /// the node added without a parent.
        /// </summary>
        public static int GetGridPosition(ref Vector3 e, int i)
        {
            e.X = nodes[i].gridX;
            e.Y = nodes[i].gridY;
            e.Z = nodes[i].gridZ;
            return nodes[i].parent;
        }

        /// <summary>
        /// Counts nodes allocated since the last clear, including Closed ones, not just those still
        /// in the heap.
        /// </summary>
        public static int GetNumberOpenItems()
        {
            return itemCount;
        }

        /// <summary>
        /// A linear scan over heap slots only, so Closed nodes are never found. A match needs both
        /// the pathing index and grid Y. It returns the heap slot, not the node index, which is the
        /// testIndex that UpdateParent expects.
        /// </summary>
        public static int IsOpen(int i, int y)
        {
            for (int a = 1; a <= heapCount; a++)
            {
                if (nodes[heap[a]].pathingIndex == i && nodes[heap[a]].gridY == y)
                {
                    return a;
                }
            }

            return -1;
        }

        public static void UpdateParent(int parentIndex, int testIndex, int DirectionCost)
        {
            // testIndex is a heap slot and parentIndex is a node index. The new path is taken only
            // if it is strictly cheaper.
            int j = heap[testIndex];
            if (nodes[parentIndex].gCost + DirectionCost >= nodes[j].gCost)
            {
                return;
            }

            nodes[j].gCost = nodes[parentIndex].gCost + DirectionCost;
            nodes[j].fCost = nodes[j].gCost + nodes[j].hCost;
            nodes[j].parent = parentIndex;
            int k = testIndex;
            while (true)
            {
                if (k == 1)
                {
                    break;
                }

                int a = k / 2;
                // A lowered fCost can only move the entry toward the root, so only a sift up is
                // needed. It swaps on ties too.
                if (nodes[heap[k]].fCost <= nodes[heap[a]].fCost)
                {
                    int l = heap[a];
                    heap[a] = heap[k];
                    heap[k] = l;
                    k /= 2;
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// e is indexed by each used node's pathingIndex and zeroed there, so it must be long
        /// enough for every pathing index added since the last clear.
        /// </summary>
        public static void ClearOpenList(uint[] e)
        {
            heapCount = 0;
            for (int a = 0; a < itemCount; a++)
            {
                nodes[a].state = OpenListState.Unused;
                e[nodes[a].pathingIndex] = 0u;
            }

            itemCount = 0;
        }

        public static void SetDestination(ref Vector3 e)
        {
            destination = e;
        }

        public static void Initialize()
        {
            // maxItems bounds both arrays; the 1-based heap has one slot more for its unused slot 0.
            maxItems = 6000 * 4;
            heapCount = 0;
            itemCount = 0;
            nodes = new OpenList[maxItems];
            heap = new int[maxItems + 1];
            for (int a = 0; a < maxItems; a++)
            {
                nodes[a].state = OpenListState.Unused;
            }
        }
    }
}
