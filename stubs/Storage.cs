// Stand-in for Microsoft.Xna.Framework.Storage (XNA's storage device), which MonoGame does not have.
// A device is a folder on disk; each container is a subfolder of it named after the container.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        readonly string folder;

        public StorageDevice(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Set to false to tell the device that it was disconnected.
        /// </summary>
        public bool IsConnected { get; set; } = true;

        /// <summary>
        /// Completes at once: the callback runs before this returns.
        /// </summary>
        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            var result = Task.FromResult(displayName);
            callback?.Invoke(result);
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            CheckConnected();
            string path = Path.Combine(folder, ((Task<string>)result).Result);
            Directory.CreateDirectory(path);
            return new StorageContainer(this, path);
        }

        internal void CheckConnected()
        {
            if (!IsConnected)
                throw new InvalidOperationException("The storage device is not connected.");
        }
    }

    public class StorageContainer : IDisposable
    {
        readonly StorageDevice device;
        readonly string folder;

        internal StorageContainer(StorageDevice device, string folder)
        {
            this.device = device;
            this.folder = folder;
        }

        string resolve(string name)
        {
            device.CheckConnected();
            return Path.Combine(folder, name);
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(resolve(file), mode);
        }

        public bool FileExists(string file)
        {
            return File.Exists(resolve(file));
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(resolve(directory));
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(resolve(directory));
        }

        public void Dispose()
        {
        }
    }
}
