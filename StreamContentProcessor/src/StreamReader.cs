/*
 * Loads a Stream asset: reuses a supplied stream rewound to the start, or else copies the reader's
 * base stream to its end into a new memory stream.
 */
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace StreamContentProcessor
{
    public class StreamReader : ContentTypeReader<Stream>
    {
        protected override System.IO.Stream Read(ContentReader input, System.IO.Stream existingInstance)
        {
            if (existingInstance != null)
            {
                existingInstance.Position = 0;
                return existingInstance;
            }
            else
            {
                MemoryStream target = new MemoryStream();
                int byteread;
                byte[] buffer = new byte[4096];
                // Copies in 4096-byte chunks until Read returns zero, writing only the bytes
                // actually read.
                while ((byteread = input.BaseStream.Read(buffer, 0, 4096)) > 0)
                {
                    target.Write(buffer, 0, byteread);
                }
                // Rewinds so callers read from the first copied byte.
                target.Position = 0;
                return target;
            }
        }
    }
}
