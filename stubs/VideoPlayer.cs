// Stand-in for XNA's VideoPlayer, whose MonoGame version throws on this platform and which has no
// video decoder here. It "plays" a Video for the video's Duration and gives a blank black frame.
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace VideoStandIn
{
    public sealed class VideoPlayer
    {
        private Stopwatch clock = new Stopwatch();
        private Video video;
        private Texture2D frame;
        private GraphicsDevice device;

        public VideoPlayer(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
            VideoReader.Register();
        }

        public MediaState State
        {
            get
            {
                if (video == null || clock.Elapsed >= video.Duration)
                {
                    return MediaState.Stopped;
                }
                return MediaState.Playing;
            }
        }

        public void Play(Video playVideo)
        {
            video = playVideo;
            clock.Restart();
        }

        /// <summary>
        /// The current frame: a blank frame of the video's size while it plays, null once stopped.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (State != MediaState.Playing)
            {
                return null;
            }
            if (frame == null)
            {
                frame = new Texture2D(device, video.Width > 0 ? video.Width : 1, video.Height > 0 ? video.Height : 1);
                Color[] black = new Color[frame.Width * frame.Height];
                for (int i = 0; i < black.Length; i++)
                {
                    black[i] = Color.Black;
                }
                frame.SetData(black);
            }
            return frame;
        }
    }
}
