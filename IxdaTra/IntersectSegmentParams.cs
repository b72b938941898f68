using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// A segment to test against the level: its start, unit direction and length (and the end they
    /// give), and, after the test, where and how far along it hit. OnlyWalkable leaves out the
    /// level's detail meshes.
    /// </summary>
    public sealed class IntersectSegmentParams
    {
        public bool OnlyWalkable;
        public Vector3 SegmentStart;
        public Vector3 SegmentEnd;
        public Vector3 SegmentDirection;
        public float SegmentLength;
        public BoundingBox SegmentBounds;

        public Vector3 hitPosition;
        public Vector3 hitNormal;
        public float hitDistance;

        /// <summary>
        /// Works out the segment's bounds, which the level tests first, and resets the hit to the
        /// segment's end.
        /// </summary>
        public void PreComputeParameters()
        {
            SegmentBounds.Min = Vector3.Min(SegmentStart, SegmentEnd);
            SegmentBounds.Max = Vector3.Max(SegmentStart, SegmentEnd);
            hitPosition = SegmentEnd;
            hitNormal = Vector3.Zero;
            hitDistance = SegmentLength;
        }
    }
}
