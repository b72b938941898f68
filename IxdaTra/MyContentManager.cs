using System;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxdaTra
{
    /// <summary>
    /// Content manager that keeps texture loads from starting while the loading screen draws: a
    /// texture load waits for CanLoadTexture. MonoGame itself runs every device call of a load
    /// thread on the main thread between frames, so LoadingTexture only marks a texture load made
    /// on the main thread.
    /// </summary>
    public sealed class MyContentManager : ContentManager
    {
        public static volatile bool LoadingTexture = false;
        public static volatile bool CanLoadTexture = true;

        private static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        public MyContentManager(IServiceProvider services, string rootDirectory)
            : base(services, rootDirectory)
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public override T Load<T>(string assetName)
        {
            if (!typeof(Texture).IsAssignableFrom(typeof(T)))
            {
                return base.Load<T>(assetName);
            }
            if (Thread.CurrentThread.ManagedThreadId != mainThreadId)
            {
                while (!CanLoadTexture)
                {
                    Thread.Sleep(1);
                }
                return base.Load<T>(assetName);
            }
            LoadingTexture = true;
            try
            {
                return base.Load<T>(assetName);
            }
            finally
            {
                LoadingTexture = false;
            }
        }
    }
}
