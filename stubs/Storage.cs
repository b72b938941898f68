// Stand-in for Microsoft.Xna.Framework.Storage (the Xbox storage-device service), which MonoGame
// does not have. The storage device is a folder on disk (SavedGames under the user's home folder,
// or the folder named by the ENDGAME_STORAGE setting); a container is a sub-folder and its files
// are real files.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private string root;

        public bool IsConnected
        {
            get { return Directory.Exists(root); }
        }

        /// <summary>
        /// There is one device, so the selection completes at once without a Guide screen.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            StorageDevice device = new StorageDevice();
            device.root = Environment.GetEnvironmentVariable("ENDGAME_STORAGE");
            if (string.IsNullOrEmpty(device.root))
            {
                device.root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "SavedGames");
            }
            Directory.CreateDirectory(device.root);
            return Complete(device, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((StorageResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            StorageContainer container = new StorageContainer();
            container.Folder = Path.Combine(root, displayName);
            Directory.CreateDirectory(container.Folder);
            return Complete(container, callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((StorageResult)result).Value;
        }

        private static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            StorageResult result = new StorageResult();
            result.Value = value;
            result.AsyncState = state;
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        private sealed class StorageResult : IAsyncResult
        {
            public object Value;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal string Folder;

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(Folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(Folder, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(Folder, file));
        }

        public void Dispose()
        {
            Folder = null;
        }
    }
}
