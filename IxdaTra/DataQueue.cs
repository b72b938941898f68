using Microsoft.Xna.Framework;

namespace IxdaTra
{
    /// <summary>
    /// One slot of the double buffer between the update thread and the render: the camera and
    /// light matrices an update worked out, for the render to draw with. status is 1 once the
    /// update has filled the slot.
    /// </summary>
    public sealed class DataQueue
    {
        public int status;
        public Vector3 cameraPos;
        public Vector3 cameralookAt;
        public Vector3 cameraUp;
        public Matrix world = Matrix.Identity;
        public Matrix view = Matrix.Identity;
        public Matrix projection = Matrix.Identity;
        public Matrix invViewProj = Matrix.Identity;
        public Vector4 lightPos;
        public Matrix lightView = Matrix.Identity;
        public Matrix lightProj = Matrix.Identity;
    }
}
