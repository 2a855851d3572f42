/*
 * Reads up to count bytes, looping because a single Read may return fewer bytes than requested.
 */
using System.IO;
using System.Linq;

namespace PriraTor.IO.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] EnsureReadBytes(this Stream stream, int count)
        {
            var data = new byte[count];

            var offset = 0;
            while (offset < count)
            {
                var read = stream.Read(data, offset, count - offset);
                // A read of 0 means end of stream, so only the bytes read so far are returned.
                if (read == 0) return data.Take(offset).ToArray();
                offset += read;
            }

            return data;
        }
    }
}
