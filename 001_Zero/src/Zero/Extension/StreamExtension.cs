/*
 * Extension methods that copy a stream's whole content into a byte array or a string, rewinding
 * seekable streams to the start first, and that wrap a string's encoded bytes in a new memory
 * stream.
 */
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace Zero.Extension
{
    public static class StreamExtension
    {
        /// <summary>
        /// 将stream转换成byte[]   
        /// </summary>
        public static byte[] ToBytes(this Stream source)
        {
            // A null source yields an empty array instead of throwing.
            if (source == null)
                return new byte[0];
            // The buffer is sized from Length, so the stream must report its length.
            byte[] bytes = new byte[source.Length];
            //设置当前流的位置为流的开始   
            if (source.CanSeek)
                source.Seek(0, SeekOrigin.Begin);
            source.ReadExactly(bytes, 0, bytes.Length);
            // Rewinds after reading so callers can read the same stream again.
            source.Seek(0, SeekOrigin.Begin);
            return bytes;

        }

        public static string ReadToEnd(this Stream source)
        {
            if (source.CanSeek)
                source.Seek(0, SeekOrigin.Begin);
            // StreamReader decodes from the current position, defaulting to UTF-8.
            return new StreamReader(source).ReadToEnd();
        }

        public static async Task<string> ReadToEndAsync(this Stream source)
        {
            if (source.CanSeek)
            {
                source.Seek(0, SeekOrigin.Begin);
            }
            return await new StreamReader(source).ReadToEndAsync();
        }

        /// <summary>
        /// 默认编码:UTF8
        /// </summary>
        public static Stream ToStream(this string str, Encoding encoding)
        {
            // A null encoding falls back to UTF-8.
            if (encoding == null) encoding = Encoding.UTF8;
            return new MemoryStream(encoding.GetBytes(str));
        }
    }
}
