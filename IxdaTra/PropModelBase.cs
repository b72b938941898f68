using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// A prop: a model drawn with the prop effect, with a world matrix for each of the two update
    /// queues. The mesh and part being drawn and the view-projection are shared by all props.
    /// </summary>
    public class PropModelBase
    {
        public static ModelMesh drawMesh;
        public static ModelMeshPart drawMeshPart;
        public static Matrix matViewProj = Matrix.Identity;
        protected static Particles particles = EndGameEngine.particles;

        public Model propModel;
        public Matrix[] propTransforms;
        public Matrix[] matWorld = new Matrix[] { Matrix.Identity, Matrix.Identity };
        public Vector3 eyePosition = Vector3.Zero;

        /// <summary>
        /// Loads the prop's model, its bone transforms, and the effect handles of every mesh part.
        /// </summary>
        public void Load(string assetName)
        {
            propModel = EndGameEngine.GameAssetMgr.Load<Model>(assetName);
            propTransforms = new Matrix[propModel.Bones.Count];
            propModel.CopyAbsoluteBoneTransformsTo(propTransforms);
            for (int m = 0; m < propModel.Meshes.Count; m++)
            {
                for (int p = 0; p < propModel.Meshes[m].MeshParts.Count; p++)
                {
                    ModelMeshPart part = propModel.Meshes[m].MeshParts[p];
                    part.Tag = new PropEffectParams(part.Effect);
                }
            }
        }

        /// <summary>
        /// A plain prop stands still.
        /// </summary>
        public virtual void Update(float elapsed, int id)
        {
        }

        /// <summary>
        /// Draws every mesh at the prop's world matrix for that queue.
        /// </summary>
        public virtual void Draw(PlayerBase player, int id)
        {
            matViewProj = player.mDataQueue[id].view * player.mDataQueue[id].projection;
            for (int m = 0; m < propModel.Meshes.Count; m++)
            {
                drawMesh = propModel.Meshes[m];
                for (int p = 0; p < drawMesh.MeshParts.Count; p++)
                {
                    drawMeshPart = drawMesh.MeshParts[p];
                    PropEffectParams parameters = (PropEffectParams)drawMeshPart.Tag;
                    parameters.eyePosition.SetValue(player.vecPosition);
                    parameters.matWorld.SetValue(propTransforms[drawMesh.ParentBone.Index] * matWorld[id]);
                    parameters.matViewProj.SetValue(matViewProj);
                    drawMeshPart.Effect.GraphicsDevice.SetVertexBuffer(drawMeshPart.VertexBuffer, drawMeshPart.VertexOffset);
                    drawMeshPart.Effect.GraphicsDevice.Indices = drawMeshPart.IndexBuffer;
                    drawMeshPart.Effect.CurrentTechnique.Passes[0].Apply();
                    drawMeshPart.Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        drawMeshPart.NumVertices, drawMeshPart.StartIndex, drawMeshPart.PrimitiveCount);
                }
            }
        }

        /// <summary>
        /// A plain prop has no see-through parts.
        /// </summary>
        public virtual void DrawAlpha(PlayerBase player, int id)
        {
        }

        /// <summary>
        /// A plain prop shows nothing on the HUD.
        /// </summary>
        public virtual void DrawPost(PlayerBase player, int id)
        {
        }
    }
}
