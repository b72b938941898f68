// Stand-in for the content reader of XNA's Video. MonoGame's own reader builds a Video through a
// constructor that throws on this platform, and there is no decoder here, so this reader keeps
// only what the stand-in player needs: the duration, size and frame rate.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace VideoStandIn
{
    public sealed class VideoReader : ContentTypeReader<Video>
    {
        /// <summary>
        /// Makes content loads of a Video use this reader; call before the first one.
        /// </summary>
        public static void Register()
        {
            ContentTypeReaderManager.AddTypeCreator("Microsoft.Xna.Framework.Content.VideoReader", delegate { return new VideoReader(); });
        }

        protected override Video Read(ContentReader input, Video existingInstance)
        {
            input.ReadObject<string>();
            int milliseconds = input.ReadObject<int>();
            int width = input.ReadObject<int>();
            int height = input.ReadObject<int>();
            float framesPerSecond = input.ReadObject<float>();
            input.ReadObject<int>();

            // The Video is made without its constructor, marked disposed so that unloading it
            // frees nothing, and given its values through its non-public setters.
            Video video = (Video)RuntimeHelpers.GetUninitializedObject(typeof(Video));
            GC.SuppressFinalize(video);
            typeof(Video).GetField("_disposed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(video, true);
            Set(video, "Duration", TimeSpan.FromMilliseconds(milliseconds));
            Set(video, "Width", width);
            Set(video, "Height", height);
            Set(video, "FramesPerSecond", framesPerSecond);
            return video;
        }

        private static void Set(Video video, string property, object value)
        {
            typeof(Video).GetProperty(property).GetSetMethod(true).Invoke(video, new object[] { value });
        }
    }
}
