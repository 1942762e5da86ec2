/*
 * Holds one file's contents in memory, compressed with Deflate, together with the file name and a
 * SHA-256 checksum. The constructor reads the whole file, compresses it into a byte array and
 * hashes that array. RetrieveData later inflates the array into a new stream on each call. The
 * checksum covers the compressed bytes rather than the file's own bytes, so it will not equal a
 * SHA-256 taken of the file on disk.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Security.Cryptography;

namespace SecureLogs
{
    public class HashedFileData
    {
        // FIELDS & PROPERTIES #############################################

        private byte[] mStoredData;

        public string Name { get; private set; }
        public string Checksum { get; private set; }

        // CONSTRUCTION & DISPOSAL #########################################

        public HashedFileData(string path)
        {
            // This sets only the chunk size used while copying; it does not limit the file size.
            const int bufferSize = 5 * 1024 * 1024;

            // Every caught failure is rethrown as a new SecureLogsException that carries the
            // original message, including the SecureLogsExceptions thrown inside the try block.
            // Callers therefore see only that one exception type from the constructor.
            Action<Exception> errorHandler = delegate(Exception ex)
            {
                throw new SecureLogsException(
                    "Error occurred while " +
                    "creating hashed file data: " +
                    ex.Message);
            };

            try
            {
                if (!File.Exists(path))
                {
                    throw new SecureLogsException(
                        "File \"" + path + "\"" +
                        "does not exist");
                }

                // FileShare.Read lets other readers open the file while it is being copied, but
                // any open that asks for write access is refused.
                using (FileStream fs = File.Open(
                    path, FileMode.Open,FileAccess.Read,FileShare.Read))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // leaveOpen is true so that disposing the DeflateStream flushes its final
                        // compressed block without closing ms. Calling ToArray after the inner
                        // using block therefore captures the complete compressed data.
                        using (DeflateStream ds = new DeflateStream(
                            ms, CompressionMode.Compress, true))
                        {
                            fs.CopyTo(ds, bufferSize);
                        }

                        mStoredData = ms.ToArray();
                    }
                }

                Name = Path.GetFileName(path);
                Checksum = SecureUtils.ComputeSha256(mStoredData);

                // ComputeSha256 returns null only when hashing hits an IOException, so that case
                // is turned into an exception here.
                if (Checksum == null)
                {
                    throw new SecureLogsException(
                        "Failed to compute file checksum");
                }
            }
            catch (IOException ex)
            {
                errorHandler(ex);
            }
            catch (ArgumentException ex)
            {
                errorHandler(ex);
            }
            catch (SecurityException ex)
            {
                errorHandler(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                errorHandler(ex);
            }
            catch (SecureLogsException ex)
            {
                errorHandler(ex);
            }
        }

        // METHODS #########################################################

        public Stream RetrieveData()
        {
            // Each call produces an independent, fully decompressed copy, and the caller owns the
            // returned stream.
            Stream stream = null;

            try
            {
                MemoryStream ms = new MemoryStream(mStoredData);

                using (DeflateStream ds = new DeflateStream(
                    ms, CompressionMode.Decompress, true))
                {
                    stream = new MemoryStream();
                    ds.CopyTo(stream);
                    // CopyTo leaves the position at the end, so the stream is rewound to let
                    // callers read from the first byte.
                    stream.Seek(0, SeekOrigin.Begin);
                }
            }
            catch (IOException ex)
            {
                throw new SecureLogsException(
                    "Error occurred while retrieving data: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                throw new SecureLogsException(
                    "Error occurred while retrieving data: " + ex.Message);
            }

            return stream;
        }
    }
}
