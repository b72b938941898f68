using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DataContent;

namespace IxdaTra
{
    /// <summary>
    /// The outside level: its model, drawn in each render pass, the sun that lights it, and its
    /// collision geometry, which rays and spheres are tested against.
    /// </summary>
    public static class LevelOutside
    {
        public const string LevelModelName = "models/environment/notexturemesh";

        public static Model LevelModel;
        public static Vector3 SunPosition;
        public static Vector4 SunColor;
        public static Vector4 SunShadowColor;
        public static float VideoBrightness;

        static LevelOutside()
        {
            Reset();
        }

        public static void LoadContent(ContentManager content)
        {
            LevelModel = content.Load<Model>(LevelModelName);
            LoadCollision(LevelModel);
        }

        /// <summary>
        /// A fresh level: the morning sun, no bullet marks, grenades or rockets left.
        /// </summary>
        public static void Reset()
        {
            SunPosition = new Vector3(20000.0f, 40000.0f, 10000.0f);
            SunColor = new Vector4(1.0f, 0.95f, 0.85f, 1.0f);
            SunShadowColor = new Vector4(0.35f, 0.35f, 0.4f, 1.0f);
            VideoBrightness = 1.0f;
            Stickers.Marks.Clear();
            GrenadeBase.Clear();
        }

        /// <summary>
        /// From the player's view in this queue slot: the camera's position and inverse, and the
        /// sun's shadow camera, centred on the player.
        /// </summary>
        public static void Update(int queue, PlayerBase player, int index)
        {
            DataQueue data = player.mDataQueue[queue];
            Matrix inverseView = Matrix.Invert(data.view);
            data.cameraPos = inverseView.Translation;
            data.invViewProj = Matrix.Invert(data.view * data.projection);
            data.lightPos = new Vector4(SunPosition, 1.0f);
            data.lightView = Matrix.CreateLookAt(data.cameraPos + Vector3.Normalize(SunPosition) * 10000.0f, data.cameraPos, Vector3.Up);
            data.lightProj = Matrix.CreateOrthographic(8000.0f, 8000.0f, 1.0f, 20000.0f);
            if (EndGameEngine.LevelMgr != null && EndGameEngine.LevelMgr.mDataQueue != null)
            {
                EndGameEngine.LevelMgr.mDataQueue[queue].lightPos = data.lightPos;
            }
        }

        /// <summary>
        /// Draws the level's meshes for a pass with the material effect, whose view and projection
        /// the caller has set: see-through ("Alpha...") meshes in the post pass, the others in the
        /// rest. Markers are not drawn.
        /// </summary>
        public static void Draw(PlayerBase.RenderPass pass, PlayerBase player, int index, int queue)
        {
            Effect effect = EndGameEngine.MaterialEffect;
            GraphicsDevice device = effect.GraphicsDevice;
            EndGameEngine.MaterialParams.matWorld.SetValue(Matrix.Identity);
            bool post = pass == PlayerBase.RenderPass.Pass5_Post;
            for (int m = 0; m < LevelModel.Meshes.Count; m++)
            {
                ModelMesh mesh = LevelModel.Meshes[m];
                if (IsMarker(mesh.Name) || mesh.Name.StartsWith("Alpha", StringComparison.Ordinal) != post)
                {
                    continue;
                }
                for (int p = 0; p < mesh.MeshParts.Count; p++)
                {
                    ModelMeshPart part = mesh.MeshParts[p];
                    device.SetVertexBuffer(part.VertexBuffer, part.VertexOffset);
                    device.Indices = part.IndexBuffer;
                    effect.CurrentTechnique.Passes[0].Apply();
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, part.StartIndex, part.PrimitiveCount);
                }
            }
        }
        public static List<CollisionTriangle> CollisionTriangles = new List<CollisionTriangle>();

        /// <summary>
        /// Takes the triangles of every mesh of the collision model, in world space. Meshes whose
        /// name starts with a marker prefix are markers, not geometry; a mesh named "Detail..." is
        /// only hit by rays that do not ask for walkable geometry only. A mesh named after a
        /// material (Metal, Dirt, Wood) is of that material, any other of concrete.
        /// </summary>
        public static void LoadCollision(Model model)
        {
            CollisionTriangles.Clear();
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            for (int m = 0; m < model.Meshes.Count; m++)
            {
                ModelMesh mesh = model.Meshes[m];
                if (IsMarker(mesh.Name))
                {
                    continue;
                }
                MaterialType material = MaterialType.Concrete;
                for (MaterialType t = MaterialType.Concrete; t <= MaterialType.Wood; t++)
                {
                    if (mesh.Name.StartsWith(t.ToString(), StringComparison.Ordinal))
                    {
                        material = t;
                    }
                }
                bool detail = mesh.Name.StartsWith("Detail", StringComparison.Ordinal);
                for (int p = 0; p < mesh.MeshParts.Count; p++)
                {
                    AddPart(mesh.MeshParts[p], transforms[mesh.ParentBone.Index], material, detail);
                }
            }
        }

        public static bool IsMarker(string name)
        {
            return name.StartsWith("spawn_", StringComparison.Ordinal) || name.StartsWith("trigger_", StringComparison.Ordinal)
                || name.StartsWith("cover_", StringComparison.Ordinal) || name.StartsWith("popout_", StringComparison.Ordinal);
        }

        private static void AddPart(ModelMeshPart part, Matrix world, MaterialType material, bool detail)
        {
            VertexDeclaration declaration = part.VertexBuffer.VertexDeclaration;
            int offset = 0;
            VertexElement[] elements = declaration.GetVertexElements();
            for (int i = 0; i < elements.Length; i++)
            {
                if (elements[i].VertexElementUsage == VertexElementUsage.Position)
                {
                    offset = elements[i].Offset;
                }
            }
            Vector3[] positions = new Vector3[part.NumVertices];
            part.VertexBuffer.GetData(part.VertexOffset * declaration.VertexStride + offset, positions, 0, part.NumVertices, declaration.VertexStride);

            int[] indices = new int[part.PrimitiveCount * 3];
            if (part.IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
            {
                short[] shorts = new short[indices.Length];
                part.IndexBuffer.GetData(part.StartIndex * 2, shorts, 0, shorts.Length);
                for (int i = 0; i < shorts.Length; i++)
                {
                    indices[i] = (ushort)shorts[i];
                }
            }
            else
            {
                part.IndexBuffer.GetData(part.StartIndex * 4, indices, 0, indices.Length);
            }

            for (int i = 0; i < indices.Length; i += 3)
            {
                CollisionTriangle triangle = new CollisionTriangle();
                triangle.A = Vector3.Transform(positions[indices[i]], world);
                triangle.B = Vector3.Transform(positions[indices[i + 1]], world);
                triangle.C = Vector3.Transform(positions[indices[i + 2]], world);
                triangle.Normal = Vector3.Cross(triangle.B - triangle.A, triangle.C - triangle.A);
                if (triangle.Normal.LengthSquared() <= 0.0f)
                {
                    continue;
                }
                triangle.Normal.Normalize();
                triangle.Bounds.Min = Vector3.Min(triangle.A, Vector3.Min(triangle.B, triangle.C));
                triangle.Bounds.Max = Vector3.Max(triangle.A, Vector3.Max(triangle.B, triangle.C));
                triangle.Material = material;
                triangle.Walkable = !detail;
                CollisionTriangles.Add(triangle);
            }
        }

        public static MaterialType RayCast(int queue, ref IntersectSegmentParams segment)
        {
            return RayCast(queue, ref segment, false);
        }

        /// <summary>
        /// The material of the nearest triangle the segment hits, None if it hits nothing; the
        /// segment's hit position, normal and distance are set. A marked hit leaves a bullet mark.
        /// </summary>
        public static MaterialType RayCast(int queue, ref IntersectSegmentParams segment, bool markHit)
        {
            MaterialType hit = MaterialType.None;
            segment.hitDistance = segment.SegmentLength;
            segment.hitPosition = segment.SegmentEnd;
            for (int i = 0; i < CollisionTriangles.Count; i++)
            {
                CollisionTriangle triangle = CollisionTriangles[i];
                if ((segment.OnlyWalkable && !triangle.Walkable) || triangle.Bounds.Intersects(segment.SegmentBounds) == false)
                {
                    continue;
                }
                float distance;
                if (IntersectTriangle(ref segment.SegmentStart, ref segment.SegmentDirection, ref triangle, out distance)
                    && distance <= segment.hitDistance)
                {
                    segment.hitDistance = distance;
                    segment.hitNormal = triangle.Normal;
                    hit = triangle.Material;
                }
            }
            if (hit != MaterialType.None)
            {
                segment.hitPosition = segment.SegmentStart + segment.SegmentDirection * segment.hitDistance;
                if (markHit)
                {
                    Stickers.Add(segment.hitPosition, segment.hitNormal);
                }
            }
            return hit;
        }

        /// <summary>
        /// Moller-Trumbore: the distance along the ray to the triangle, either face.
        /// </summary>
        private static bool IntersectTriangle(ref Vector3 origin, ref Vector3 direction, ref CollisionTriangle triangle, out float distance)
        {
            distance = 0.0f;
            Vector3 edge1 = triangle.B - triangle.A;
            Vector3 edge2 = triangle.C - triangle.A;
            Vector3 p = Vector3.Cross(direction, edge2);
            float determinant = Vector3.Dot(edge1, p);
            if (Math.Abs(determinant) < 1e-6f)
            {
                return false;
            }
            float inverse = 1.0f / determinant;
            Vector3 t = origin - triangle.A;
            float u = Vector3.Dot(t, p) * inverse;
            if (u < 0.0f || u > 1.0f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(t, edge1);
            float v = Vector3.Dot(direction, q) * inverse;
            if (v < 0.0f || u + v > 1.0f)
            {
                return false;
            }
            distance = Vector3.Dot(edge2, q) * inverse;
            return distance >= 0.0f;
        }

        /// <summary>
        /// Pushes the sphere out of every triangle it overlaps; push gets the total move. Faces are
        /// resolved before edges and corners, so a sphere against a flat wall is not knocked
        /// sideways by the edges its triangles share. True if it overlapped any.
        /// </summary>
        public static bool SphereIntersect(ref BoundingSphere sphere, ref Vector3 push)
        {
            bool hit = false;
            push = Vector3.Zero;
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < CollisionTriangles.Count; i++)
                {
                    CollisionTriangle triangle = CollisionTriangles[i];
                    if (!triangle.Bounds.Intersects(sphere))
                    {
                        continue;
                    }
                    Vector3 closest = ClosestPoint(ref sphere.Center, ref triangle);
                    Vector3 onPlane = sphere.Center - triangle.Normal * Vector3.Dot(sphere.Center - triangle.A, triangle.Normal);
                    bool face = (closest - onPlane).LengthSquared() < 1e-4f;
                    Vector3 away = sphere.Center - closest;
                    float distanceSqr = away.LengthSquared();
                    if (face != (pass == 0) || distanceSqr >= sphere.Radius * sphere.Radius)
                    {
                        continue;
                    }
                    float distance = (float)Math.Sqrt(distanceSqr);
                    Vector3 normal = distance > 1e-4f ? away / distance : triangle.Normal;
                    Vector3 move = normal * (sphere.Radius - distance);
                    sphere.Center += move;
                    push += move;
                    hit = true;
                }
            }
            return hit;
        }

        /// <summary>
        /// The point of the triangle nearest to p (Ericson, Real-Time Collision Detection 5.1.5).
        /// </summary>
        private static Vector3 ClosestPoint(ref Vector3 p, ref CollisionTriangle t)
        {
            Vector3 ab = t.B - t.A;
            Vector3 ac = t.C - t.A;
            Vector3 ap = p - t.A;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0.0f && d2 <= 0.0f)
            {
                return t.A;
            }
            Vector3 bp = p - t.B;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0.0f && d4 <= d3)
            {
                return t.B;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0.0f && d1 >= 0.0f && d3 <= 0.0f)
            {
                return t.A + ab * (d1 / (d1 - d3));
            }
            Vector3 cp = p - t.C;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0.0f && d5 <= d6)
            {
                return t.C;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0.0f && d2 >= 0.0f && d6 <= 0.0f)
            {
                return t.A + ac * (d2 / (d2 - d6));
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0.0f && (d4 - d3) >= 0.0f && (d5 - d6) >= 0.0f)
            {
                return t.B + (t.C - t.B) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            }
            float denominator = 1.0f / (va + vb + vc);
            return t.A + ab * (vb * denominator) + ac * (vc * denominator);
        }
    }
}
