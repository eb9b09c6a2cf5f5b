/*
 * Computes the reflected CRC-32 of a stream and can copy every byte it reads to a second stream in
 * the same pass. The constructor fills a 256-entry lookup table once. GetCrc32AndCopy then reads
 * in 8192-byte chunks and folds each byte through the table. It records how many bytes it consumed
 * in TotalBytesRead, which each call resets.
 */
using System.Security.Cryptography;
using System.IO;

namespace ionic.utils.zip
{
    public class CRC32
    {
        private const int BUFFER_SIZE = 8192;
        private uint[] crc32Table;
                
        private int _TotalBytesRead;
        public int TotalBytesRead
        {
            get { return this._TotalBytesRead; }
        }

        public uint GetCrc32(System.IO.Stream input)
        {
            return GetCrc32AndCopy(input, null);
        }

        public uint GetCrc32AndCopy(System.IO.Stream input, System.IO.Stream output)
        {
            unchecked
            {
                uint crc32Result;
                // The register starts as all ones and is inverted on return, so leading zero bytes
                // still change the result.
                crc32Result = 0xFFFFFFFF;
                byte[] buffer = new byte[BUFFER_SIZE];
                int readSize = BUFFER_SIZE;

                _TotalBytesRead = 0;
                int count = input.Read(buffer, 0, readSize);
                if (output != null) output.Write(buffer, 0, count);
                _TotalBytesRead += count;
                while (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // The low byte of the register XORed with the input byte picks a table
                        // entry that stands for eight shift steps at once.
                        crc32Result = ((crc32Result) >> 8) ^ crc32Table[(buffer[i]) ^ ((crc32Result) & 0x000000FF)];
                    }
                    count = input.Read(buffer, 0, readSize);
                    if (output != null) output.Write(buffer, 0, count);
                    _TotalBytesRead += count;
                }

                return ~crc32Result;
            }
        }
    

        public CRC32()
        {
            unchecked
            {
                // This is the official polynomial used by CRC32 in PKZip.
                // Often the polynomial is shown reversed as 0x04C11DB7.
                uint dwPolynomial = (uint)0xEDB88320;
                uint i, j;

                this.crc32Table = new uint[256];

                uint dwCrc;
                for (i = 0; i < 256; i++)
                {
                    // Each entry is the register after shifting byte value i eight times, XORing
                    // in the polynomial whenever a 1 bit falls out. Entry 0 stays 0 because no bit
                    // is ever set.
                    dwCrc = i;
                    for (j = 8; j > 0; j--)
                    {
                        if ((dwCrc & 1) == 1)
                        {
                            dwCrc = (dwCrc >> 1) ^ dwPolynomial;
                        }
                        else
                        {
                            dwCrc >>= 1;
                        }
                    }
                    crc32Table[i] = dwCrc;
                }
            }
        }

    }
}
