/*
 * Packs strings and byte arrays with gzip and unpacks them again. The string pair uses its own
 * layout: a 4-byte prefix holding the UTF-8 byte count, written by BitConverter in the platform's
 * byte order, followed by the gzip data, all encoded as Base64. DecompressStringGZipInBase64 reads
 * that prefix to size its output, so it expects text produced by CompressStringGZipInBase64. The
 * Try wrappers call these methods, log any exception through TraceHelper and return null. The
 * byte-array pair writes no prefix, so its output is not interchangeable with the string format.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace StandardPure
{
    public static class CompressionHelper
    {
        #region String / Base64

        public static string CompressStringGZipInBase64(string text)
        {
            if (text == null)
            {
                return null;
            }

            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(text);

            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen keeps ms usable after the GZipStream is disposed. Disposal writes the
                // final gzip block and footer, so the zip stream must be closed before ms is read.
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, leaveOpen: true))
                {
                    zip.Write(inputBytes, 0, inputBytes.Length);
                }

                ms.Position = 0;
                byte[] compressed = new byte[ms.Length];
                ms.Read(compressed, 0, compressed.Length);

                // Bytes 0 to 3 hold the original byte count and the gzip data starts at offset 4;
                // for "abc" the prefix holds 3.
                byte[] result = new byte[compressed.Length + 4];
                Buffer.BlockCopy(compressed, 0, result, 4, compressed.Length);
                Buffer.BlockCopy(BitConverter.GetBytes(inputBytes.Length), 0, result, 0, 4);

                return Convert.ToBase64String(result);
            }
        }

        public static string DecompressStringGZipInBase64(string compressedText)
        {
            if (compressedText == null)
            {
                return null;
            }

            byte[] gzBuffer = Convert.FromBase64String(compressedText);

            using (MemoryStream ms = new MemoryStream())
            {
                // The prefix gives the decompressed size, so the buffer is allocated once and only
                // the bytes after the prefix are copied into ms.
                int msgLength = BitConverter.ToInt32(gzBuffer, 0);
                ms.Write(gzBuffer, 4, gzBuffer.Length - 4);

                byte[] buffer = new byte[msgLength];
                ms.Position = 0;
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                {
                    int total = 0;
                    int chunk;
                    // Read may return fewer bytes than asked, so the loop repeats until the buffer
                    // is full or Read returns 0 at the end of the stream.
                    while (total < buffer.Length && (chunk = zip.Read(buffer, total, buffer.Length - total)) > 0)
                    {
                        total += chunk;
                    }
                }

                return System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// gzip в base64 строки; при ошибке возвращается <see langword="null"/>.
        /// </summary>
        public static string TryCompressStringGZipInBase64(string text)
        {
            try
            {
                return CompressStringGZipInBase64(text);
            }
            catch (Exception ex)
            {
                TraceHelper.Ex(ex, typeof(CompressionHelper), false, false);
                return null;
            }
        }

        public static string TryDecompressStringGZipInBase64(string compressedText)
        {
            try
            {
                return DecompressStringGZipInBase64(compressedText);
            }
            catch (Exception ex)
            {
                TraceHelper.Ex(ex, typeof(CompressionHelper), false, false);
                return null;
            }
        }

        #endregion

        #region Byte[]

        public static byte[] CompressBytesGZip(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, leaveOpen: true))
                {
                    zip.Write(data, 0, data.Length);
                }
                // ToArray runs after the GZipStream is disposed, so the returned array includes
                // the gzip footer.
                return ms.ToArray();
            }
        }

        public static byte[] DecompressBytesGZip(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            using (MemoryStream input = new MemoryStream(data))
            using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zip.CopyTo(output);
                return output.ToArray();
            }
        }

        #endregion
    }
}
