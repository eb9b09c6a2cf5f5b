/*
 * Caches loaded textures, fonts and file contents in one static dictionary keyed by a standardized
 * path, so repeated loads of a path return the cached object. GraphicsDevice must be set before
 * textures are loaded from files. Fonts resolve their texture paths relative to the font file's
 * folder. Without a ContentManager, they load those textures through this same cache. Streams are
 * held as MemoryStreams that LoadStream rewinds on each call, so all callers share one stream
 * object.
 */
using System.IO.Compression;
using System.Collections.Generic;
using System.IO;
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using DorneMex.Fonts;

namespace DorneMex
{
    public static class Resource
    {
        public static GraphicsDevice GraphicsDevice { get; set; }
        static Dictionary<string, object> cache = new Dictionary<string, object>();

        public static void ReloadStream(string key)
        {
            // Overwrites the entry with a fresh stream, so use it only for keys loaded through
            // LoadStream; absent keys are ignored. Like LoadStream it reads the path as given: the
            // standardized key is written with '\', which is no path separator on Linux.
            var keyStandardized = StringHelp.CleanUpRelativeDirs(key);

            if (cache.ContainsKey(keyStandardized))
                cache[keyStandardized] = loadPathIntoMemory(key);
        }

        static T getFromCache<T>(string key, Func<T> loadFunc)
        {
            var keyStandardized = StringHelp.CleanUpRelativeDirs(key);

            // The loader runs only when the key is missing. The key does not include the type, so
            // a path loaded as two different types shares one entry, and the second request fails
            // the cast to T.
            if (!cache.ContainsKey(keyStandardized))
                cache.Add(keyStandardized, loadFunc());

            return (T)cache[keyStandardized];
        }

        public static Texture2D LoadTex(string path)
        {
            return getFromCache(path, () =>
            {
                using (var stream = new FileStream(path, FileMode.Open))
                    return Texture2D.FromStream(GraphicsDevice, stream);
            });
        }

        public static Font LoadFont(string path)
        {
            return getFromCache(path, () =>
            {
                return new Font(
                    XDocument.Load(path),
                    texPath => LoadTex(Path.Combine(Path.GetDirectoryName(path), texPath))
                    );
            });
        }

        public static Font LoadFont(string path, ContentManager content)
        {
            return getFromCache(path, () =>
            {
                return new Font(
                    XDocument.Load(content.LoadStream(path)),
                    p => content.Load<Texture2D>(Path.Combine(Path.GetDirectoryName(path), p))
                    );
            });
        }

        public static Stream LoadStream(string path)
        {
            var stream = getFromCache(path, () =>
            {
                return loadPathIntoMemory(path);
            });
            // Rewinding is needed because each caller gets the same cached stream, left wherever
            // the last reader stopped.
            stream.Position = 0;
            return stream;
        }

        static Stream loadPathIntoMemory(string path)
        {
            var memStream = new MemoryStream();

            // An IOException retries the open and read, unless the file or its folder is missing.
            while (true)
            {
                try
                {
                    using (var fileStream = new FileStream(path, FileMode.Open))
                    {
                        // SetLength grows the internal buffer to the file size, and the single
                        // Read fills that buffer in place through GetBuffer.
                        memStream.SetLength(fileStream.Length);
                        fileStream.Read(memStream.GetBuffer(), 0, (int)fileStream.Length);
                        break;
                    }
                }
                catch (IOException e) when (!(e is FileNotFoundException || e is DirectoryNotFoundException)) { } // somehow that can happen..
            }

            // The position is still 0 here, since neither SetLength nor writing into the buffer
            // moves it.
            return memStream;
        }
    }
}
