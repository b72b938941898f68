using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// One animation clip: its length in frames, frame rate, the ground speed it moves a bot at,
    /// and the texture its bone frames are stored in (one row a frame).
    /// </summary>
    public sealed class AnimationState
    {
        public int FrameCount;
        public float FramesPerSecond;
        public float Speed;
        public Texture2D AnimationTexture;
    }
}
