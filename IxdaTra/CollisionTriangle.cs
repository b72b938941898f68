using Microsoft.Xna.Framework;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// One triangle of the level's collision geometry, in world space.
    /// </summary>
    public struct CollisionTriangle
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;
        public Vector3 Normal;
        public BoundingBox Bounds;
        public MaterialType Material;
        public bool Walkable;
    }
}
