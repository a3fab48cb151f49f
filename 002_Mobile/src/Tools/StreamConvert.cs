/*
 * Copies a stream from its current position to the end into a new byte array, returning an empty
 * array for null.
 */
using System.IO;

namespace Mobile.Tools
{
    public class StreamConvert
    {
        public static byte[] ToByteArray(Stream input)
        {
            if (input == null)
            {
                return new byte[0];
            }

            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
