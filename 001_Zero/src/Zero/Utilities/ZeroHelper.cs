/*
 * Provides two independent helpers: a fixed-length short hash over a string array and the cosine
 * similarity of two float vectors. ComputeShortHash first asks CalculateBufferSize for the exact
 * byte count. It then fills one buffer with each element's UTF-8 bytes plus a marker, hashes the
 * buffer with MD5 and turns the digest into a 22-character Base64 string. CosineSimilarity checks
 * its inputs, sums the dot product and squared magnitudes in one pass and returns a clamped value.
 */
using System;
using System.Text;

namespace Zero.Utilities
{
    /// <summary>
    /// 基础指导类
    /// </summary>
    public static class ZeroHelper
        {
        /// <summary>
        /// 计算字符串数组的哈希值，长度固定为22字符
        /// * 用于缓存文件重命名
        /// </summary>
        public static string ComputeShortHash(string[] contentArray)
        {
            if (contentArray == null)
                throw new ArgumentNullException("contentArray");

            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // 将字符串数组连接成单个字符串，使用分隔符确保不同组合产生不同哈希
                byte[] bufferBytes = new byte[CalculateBufferSize(contentArray)];
                // Write position in the buffer. After the loop it equals the buffer length, since
                // both follow the same per-element byte rules.
                int offset = 0;

                for (int i = 0; i < contentArray.Length; i++)
                {
                    // A null element is written as a single zero byte with no separator, matching
                    // the 1 byte counted for it in CalculateBufferSize.
                    if (contentArray[i] == null)
                    {
                        bufferBytes[offset++] = 0; // null标记
                        continue;
                    }
                    string content = contentArray[i];
                    offset += Encoding.UTF8.GetBytes(content, 0, content.Length, bufferBytes, offset);
                    // 添加分隔符（使用非法XML字符）
                    bufferBytes[offset++] = 0x1F; // 单元分隔符
                }

                // Example: ["a", "b"] hashes the four bytes 61 1F 62 1F, and an empty array hashes
                // zero bytes.
                byte[] hashBytes = md5.ComputeHash(bufferBytes, 0, offset);
                // A 16-byte digest encodes to 24 Base64 characters ending in "==" padding, so
                // keeping the first 22 drops only the padding. Swapping '+' and '/' for '-' and
                // '_' leaves a string usable in file names.
                string shortHash = Convert
                    .ToBase64String(hashBytes)
                    .Replace('+', '-').Replace('/', '_') // 替换特殊字符
                    .Substring(0, 22); // MD5的Base64固定长度为22

                return shortHash;
            }
        }

        /// <summary>
        /// 计算两个float[]向量的余弦相似度
        /// </summary>
        /// <param name="vectorA">第一个向量</param>
        /// <param name="vectorB">第二个向量</param>
        /// <returns>余弦相似度值 (-1 到 1)</returns>
        public static float CosineSimilarity(float[] vectorA, float[] vectorB)
        {
            if (vectorA == null)
                throw new ArgumentNullException(nameof(vectorA));
            if (vectorB == null)
                throw new ArgumentNullException(nameof(vectorB));
            if (vectorA.Length != vectorB.Length)
                throw new ArgumentException("Vectors must have the same dimensions.", nameof(vectorA));

            double dotProduct = 0;
            double magnitudeA = 0;
            double magnitudeB = 0;

            for (int i = 0; i < vectorA.Length; i++)
            {
                dotProduct += vectorA[i] * vectorB[i];
                magnitudeA += vectorA[i] * vectorA[i];
                magnitudeB += vectorB[i] * vectorB[i];
            }

            magnitudeA = Math.Sqrt(magnitudeA);
            magnitudeB = Math.Sqrt(magnitudeB);

            // Empty vectors or an all-zero vector give a magnitude of 0, which returns 0 instead
            // of dividing by zero.
            if (magnitudeA == 0 || magnitudeB == 0)
                return 0f;

            double similarity = dotProduct / (magnitudeA * magnitudeB);
            // The result is clamped to [-1, 1] in case rounding lands just past the bounds.
            // Example: [1, 0] and [1, 1] give 1 / (1 × √2) ≈ 0.7071.
            return double.IsNaN(similarity) || double.IsInfinity(similarity) ? 0f : (float)Math.Max(-1f, Math.Min(1f, similarity));
        }

        /// <summary>
        /// 计算字符串数组拼接后的总长度（包含分隔符）
        /// </summary>
        private static int CalculateBufferSize(string[] array)
        {
            int size = 0;
            foreach (string s in array)
            {
                size += s == null ? 1 : Encoding.UTF8.GetByteCount(s) + 1; // 字符+分隔符
            }
            return size;
        }
    }
}
