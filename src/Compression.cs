/*
 * Wraps the framework's GZip stream to turn a byte array into gzip-compressed bytes and back, each
 * in one in-memory pass. The async methods only run the synchronous ones on a thread-pool task, so
 * both paths share the same logging and error behaviour. Any failure is written to the logger
 * taken from the LogConfig at construction and then thrown again to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelviRex.Modules.Logging;

namespace SelviRex.Modules.Encryption
{
    public class Compression
    {
        readonly Logger _logger;

        public Compression(LogConfig LogConfig) => _logger = LogConfig.GetLogger();

        /// <summary>
        /// This function takes a byte array of data and compresses it asynchronously.
        /// </summary>
        /// <param name="data">The uncompressed data to be compressed.</param>
        /// <returns>byte[] of data that has been compressed.</returns>
        /// <exception cref="Exception"></exception>
        public async Task<byte[]> CompressAsync(byte[] data)
        {
            // Task.Run moves the CPU-bound work off the caller's thread; an exception from
            // Compress surfaces when the returned task is awaited.
            return await Task.Run(() => Compress(data));
        }


        /// <summary>
        /// This function takes a byte array of data and compresses it.
        /// </summary>
        /// <param name="data">The uncompressed data to be compressed.</param>
        /// <returns>byte[] of data that has been compressed.</returns>
        /// <exception cref="Exception"></exception>
        public byte[] Compress(byte[] data)
        {
            try
            {
                byte[] comp;
                using (var ms = new MemoryStream(data))
                {
                    using (var outStream = new MemoryStream())
                    {
                        // The gzip stream writes compressed bytes into outStream as ms is copied
                        // into it, and closing the gzip stream also closes outStream.
                        using (GZipStream gzipStream = new GZipStream(outStream, CompressionMode.Compress))
                        {
                            ms.CopyTo(gzipStream);
                            // Closing here, before ToArray, writes the final deflate block and the
                            // gzip footer; reading outStream earlier would give truncated output.
                            // MemoryStream.ToArray still works after outStream has been closed.
                            gzipStream.Close();
                            comp = outStream.ToArray();
                        }
                    }
                    return comp;
                }
            }
            catch (Exception E)
            {
                // Errors are logged and then rethrown, so callers still see the failure.
                _logger.Error(E);
                throw E;
            }
        }

        /// <summary>
        /// This function takes a byte array of compressed data and decompresses it asynchronously
        /// </summary>
        /// <param name="data">The compressed data to be decompressed.</param>
        /// <returns>byte[] of data that has been decompressed.</returns>
        /// <exception cref="Exception"></exception>
        public async Task<byte[]> DecompressAsync(byte[] data)
        {
            // Same thread-pool wrapper as CompressAsync; a failure from Decompress is raised when
            // the task is awaited.
            return await Task.Run(() => Decompress(data));
        }

        /// <summary>
        /// This function takes a byte array of compressed data and decompresses it.
        /// </summary>
        /// <param name="data">The compressed data to be decompressed.</param>
        /// <returns>byte[] of data that has been decompressed.</returns>
        /// <exception cref="Exception"></exception>
        public byte[] Decompress(byte[] data)
        {
            try
            {
                byte[] decomp;
                using (var inStream = new MemoryStream(data))
                {
                    using (var outStream = new MemoryStream())
                    {
                        // Here the gzip stream reads from inStream; input that is not valid gzip
                        // data makes the copy throw, which the catch below logs and rethrows.
                        using (GZipStream gzipStream = new GZipStream(inStream, CompressionMode.Decompress))
                        {
                            // Copying until the gzip stream ends gathers the whole decompressed
                            // payload in outStream, however much larger it is than the input.
                            gzipStream.CopyTo(outStream);
                            decomp = outStream.ToArray();
                        }
                    }

                    return decomp;
                }
            }
            catch (Exception E)
            {
                _logger.Error(E);
                throw E;
            }
        }
    }
}
