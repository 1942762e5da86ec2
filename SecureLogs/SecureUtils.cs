/*
 * Static helpers used by the library: chunked stream transformation with Base64 encoding and
 * decoding, fixed-size file name records, temporary file naming and cleanup, SHA-256 hex
 * checksums, creation of the symmetric and RSA algorithms, and management of a reader certificate
 * in the current user's personal store. The reader certificate is always looked up by one fixed
 * thumbprint, and the writer key is built from an embedded key blob. The transformation, name and
 * certificate helpers report failures as SecureLogsException. The checksum, temp-file deletion and
 * certificate-presence helpers swallow errors and return null, nothing or false instead.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SecureLogs
{
    public static class SecureUtils
    {
        // FIELDS ##########################################################

        private const string ReaderCertThumbprint =
            "18208708D5C25ED23BF71C3C7EF293C22195BF91";

        // METHODS #########################################################

        private static int FillBuffer(Stream stream, byte[] buffer)
        {
            // A single Stream.Read may return fewer bytes than requested, so this keeps reading
            // until the buffer is full or the stream ends. It returns the number of bytes placed,
            // 0 only when the stream was already at its end, or -1 on an IO or argument error.
            // Each short read recurses with a new buffer for the remainder and copies the result
            // in. For example, a 10-byte buffer with reads of 6 and then 4: the recursive call
            // returns 4, and the total becomes 10.
            int bytesRead = 0;
            int bytesLeft = 0;
            int bytesAdded = 0;
            byte[] tempBuffer = null;

            try
            {
                bytesRead = stream.Read(buffer, 0, buffer.Length);
                bytesLeft = buffer.Length - bytesRead;

                // A read of 0 means end of stream, which stops the recursion.
                if (bytesRead != 0)
                {
                    if (bytesLeft > 0)
                    {
                        tempBuffer = new byte[bytesLeft];
                        bytesAdded = FillBuffer(stream, tempBuffer);

                        if (bytesAdded > 0)
                        {
                            Array.Copy(tempBuffer, 0, buffer, bytesRead, bytesAdded);
                            bytesRead += bytesAdded;
                        }
                        else if (bytesAdded < 0)
                        {
                            // A failure deeper in the recursion makes the whole call report -1,
                            // even if some bytes were read before it.
                            bytesRead = -1;
                        }
                    }
                }
            }
            catch (IOException)
            {
                bytesRead = -1;
            }
            catch (ArgumentException)
            {
                bytesRead = -1;
            }

            return bytesRead;
        }

        /// <summary>
        /// Rewinds inStream, then repeatedly fills a buffer of readSize bytes, passes the filled
        /// part to the transformation and writes the result to outStream. Because FillBuffer fills
        /// every block completely until the stream ends, only the last block can be shorter than
        /// readSize. Block encoders such as Base64 rely on this so that their outputs join into one
        /// continuous result. Every write is flushed right away.
        /// </summary>
        private static void TransformStream(
            Stream inStream, Stream outStream,
            DataTransformation transformation,
            int readSize)
        {
            byte[] inBlock = new byte[readSize];
            int bytesRead = 0;
            byte[] copyBlock = null;

            // SecureLogsExceptions raised inside the loop are caught below and wrapped again, so
            // their messages gain this prefix.
            Action<Exception> errorHandler = delegate(Exception ex)
            {
                throw new SecureLogsException(
                    "Error occurred while transforming stream: " + ex.Message);
            };

            try
            {
                // The input must support seeking; the transformation always starts from the first
                // byte whatever the current position is.
                inStream.Seek(0, SeekOrigin.Begin);

                // The loop ends when FillBuffer reports 0, which means end of stream; -1 means a
                // read failure.
                while ((bytesRead = FillBuffer(inStream, inBlock)) != 0)
                {
                    if (bytesRead < 0)
                    {
                        throw new SecureLogsException(
                            "Filling the buffer failed");
                    }

                    copyBlock = transformation(
                        inBlock, 0, bytesRead);

                    if (copyBlock == null)
                    {
                        throw new SecureLogsException(
                            "Transformation failed");
                    }

                    outStream.Write(copyBlock, 0, copyBlock.Length);
                    outStream.Flush();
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
            catch (SecureLogsException ex)
            {
                errorHandler(ex);
            }
        }

        /// <summary>
        /// Encodes length bytes of buffer, starting at position, into Base64 ASCII bytes. It feeds
        /// ToBase64Transform 3-byte blocks and collects their 4-byte outputs in a MemoryStream. The
        /// loop runs only while more than one full block remains, so the final call always handles
        /// 1 to 3 bytes (0 for empty input), and only that call adds '=' padding. Example with 7
        /// bytes: two 3-byte blocks give 8 characters, then the last byte gives 4 characters with
        /// two pads, 12 in all.
        /// </summary>
        internal static byte[] TransformToBase64(byte[] buffer, int position, int length)
        {
            byte[] inBytes = new byte[length];
            byte[] outBytes = null;
            int block = 0;

            Action<Exception> errorHandler = delegate(Exception ex)
            {
                throw new SecureLogsException(
                    "Error occurred while " +
                    "transforming to Base64: " +
                    ex.Message);
            };

            try
            {
                // The requested slice is copied out first, so the encoder works on indexes
                // starting at 0.
                Array.Copy(buffer, position, inBytes, 0, length);

                using (ToBase64Transform toBase64 = new ToBase64Transform())
                {
                    outBytes = new byte[toBase64.OutputBlockSize];

                    using (MemoryStream ms = new MemoryStream())
                    {
                        while ((inBytes.Length - block) > toBase64.InputBlockSize)
                        {
                            toBase64.TransformBlock(
                                inBytes, block, toBase64.InputBlockSize, outBytes, 0);

                            block += toBase64.InputBlockSize;
                            ms.Write(outBytes, 0, outBytes.Length);
                        }

                        outBytes = toBase64.TransformFinalBlock(
                            inBytes, block, inBytes.Length - block);
                        ms.Write(outBytes, 0, outBytes.Length);

                        // The accumulated output is copied into an array of exactly the encoded
                        // length.
                        outBytes = new byte[ms.Length];
                        ms.Seek(0, SeekOrigin.Begin);
                        ms.Read(outBytes, 0, outBytes.Length);
                    }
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
            catch (CryptographicException ex)
            {
                errorHandler(ex);
            }

            return outBytes;
        }

        /// <summary>
        /// Decodes length Base64 characters of buffer, starting at position, into bytes. It feeds
        /// FromBase64Transform four characters at a time, the size of one Base64 group, and leaves
        /// the last 1 to 4 characters for TransformFinalBlock, which handles '=' padding. Example
        /// with 8 characters: one block of 4 in the loop, then the final call on the remaining 4.
        /// </summary>
        internal static byte[] TransformFromBase64(byte[] buffer, int position, int length)
        {
            byte[] inBytes = new byte[length];
            byte[] outBytes = null;
            int block = 0;

            Action<Exception> errorHandler = delegate(Exception ex)
            {
                throw new SecureLogsException(
                    "Error occurred while " +
                    "transforming from Base64: " +
                    ex.Message);
            };

            try
            {
                Array.Copy(buffer, position, inBytes, 0, length);

                using (FromBase64Transform fromBase64 = new FromBase64Transform())
                {
                    outBytes = new byte[fromBase64.OutputBlockSize];

                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The test is strictly greater than, so an exact multiple of 4 still keeps
                        // one full group for the final call.
                        while ((inBytes.Length - block) > 4)
                        {
                            fromBase64.TransformBlock(inBytes, block, 4, outBytes, 0);

                            block += 4;
                            ms.Write(outBytes, 0, outBytes.Length);
                        }

                        outBytes = fromBase64.TransformFinalBlock(
                            inBytes, block, inBytes.Length - block);
                        ms.Write(outBytes, 0, outBytes.Length);

                        outBytes = new byte[ms.Length];
                        ms.Seek(0, SeekOrigin.Begin);
                        ms.Read(outBytes, 0, outBytes.Length);
                    }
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

            return outBytes;
        }

        /// <summary>
        /// Encodes the whole of inStream as Base64 text on outStream, reading 3 MiB at a time.
        /// </summary>
        internal static void WriteStreamAsBase64(Stream inStream, Stream outStream)
        {
            int block = 3 * (1024 * 1024);    // multiple of 3 so encoded blocks join without padding
            
            try
            {
                TransformStream(inStream, outStream, TransformToBase64, block);
            }
            catch (SecureLogsException ex)
            {
                // Errors arrive here already wrapped by TransformStream, so the final message
                // stacks both prefixes.
                throw new SecureLogsException(
                    "Error occurred while " +
                    "transforming stream to Base64: " + ex.Message);
            }
        }

        /// <summary>
        /// Converts a watcher change kind into the library's own trigger value.
        /// </summary>
        internal static FileCheckTrigger ChangeTypeToTrigger(WatcherChangeTypes watcherEnum)
        {
            FileCheckTrigger trigger;

            switch (watcherEnum)
            {
                case WatcherChangeTypes.Changed:
                    trigger = FileCheckTrigger.Changed;
                    break;
                case WatcherChangeTypes.Created:
                    trigger = FileCheckTrigger.Created;
                    break;
                case WatcherChangeTypes.Deleted:
                    trigger = FileCheckTrigger.Deleted;
                    break;
                case WatcherChangeTypes.Renamed:
                    trigger = FileCheckTrigger.Renamed;
                    break;
                // Any value other than the four single kinds, such as WatcherChangeTypes.All or
                // combined flags, is treated as Changed.
                default:
                    trigger = FileCheckTrigger.Changed;
                    break;
            }

            return trigger;
        }

        /// <summary>
        /// Writes a fixed 256-byte record: the UTF-8 bytes of the name, then zero bytes up to the
        /// end. ReadFileNameFromStream can therefore read exactly one record back.
        /// </summary>
        internal static void WriteFileNameToStream(string name, Stream stream)
        {
            byte[] buffer = new byte[256]; // 255 name + 1 null char
            byte[] nameBuffer = Encoding.UTF8.GetBytes(name);
            const string errMessage = "Error occurred writing file name to stream";

            try
            {
                // A name longer than 256 UTF-8 bytes makes Array.Copy throw ArgumentException,
                // which is reported as SecureLogsException. Characters outside ASCII take more
                // than one byte each, so the limit in characters can be lower.
                Array.Copy(nameBuffer, 0, buffer, 0, nameBuffer.Length);
                stream.Write(buffer, 0, buffer.Length);
            }
            catch (IOException)
            {
                throw new SecureLogsException(errMessage);
            }
            catch(ArgumentException)
            {
                throw new SecureLogsException(errMessage);
            }
        }

        /// <summary>
        /// Reads one 256-byte record written by WriteFileNameToStream.
        /// </summary>
        internal static string ReadFileNameFromStream(Stream stream)
        {
            byte[] buffer = new byte[256]; // 255 name + 1 null char
            string name = null;
            const string errMessage = "Error occurred reading file name from stream";

            try
            {
                stream.Read(buffer, 0, buffer.Length);
                // Trailing zero characters from the padding are removed. For example, a record
                // holding "a.log" followed by 251 zero bytes yields "a.log".
                name = Encoding.UTF8.GetString(buffer, 0 ,buffer.Length).TrimEnd('\0');
            }
            catch (IOException)
            {
                throw new SecureLogsException(errMessage);
            }
            catch (ArgumentException)
            {
                throw new SecureLogsException(errMessage);
            }

            return name;
        }

        /// <summary>
        /// Picks an unused path for a temporary file without creating the file; the caller creates
        /// and later removes it.
        /// </summary>
        internal static FileInfo GetTempFileInfo(string directory)
        {
            string tempDirectory = directory;
            string file = null;
            string path = null;

            // A null, empty or missing directory falls back to the process's current directory.
            if (String.IsNullOrEmpty(tempDirectory)  || !Directory.Exists(tempDirectory))
            {
                tempDirectory = Directory.GetCurrentDirectory();
            }

            do
            {
                // The name is the current millisecond (0 to 999) followed by a new GUID and
                // ".tmp". It is regenerated until no file exists at that path.
                file =
                    (DateTime.Now.Millisecond.ToString(CultureInfo.InvariantCulture)) +
                    Guid.NewGuid().ToString() + ".tmp";
                path = Path.Combine(tempDirectory, file);
            }
            while (File.Exists(path));

            return new FileInfo(path);
        }

        /// <summary>
        /// Best-effort removal: a null or missing file is ignored, and IO, security and access
        /// errors while deleting are swallowed.
        /// </summary>
        internal static void DeleteTempFile(FileInfo fileInfo)
        {
            if (fileInfo != null && fileInfo.Exists)
            {
                try
                {
                    fileInfo.Delete();
                }
                catch (IOException)
                {
                }
                catch (SecurityException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Returns a new provider on each call; the caller owns it and disposes it.
        /// </summary>
        internal static SymmetricAlgorithm CreateSymmetricAlgorithm()
        {
            return new RC2CryptoServiceProvider();
        }

        /// <summary>
        /// Opens the current user's personal store read-only and finds the reader certificate by
        /// its fixed thumbprint. validOnly is false, so expired or untrusted certificates also
        /// match. It returns the first match's private key as an RSA provider. The store is closed
        /// in finally on every path.
        /// </summary>
        internal static RSACryptoServiceProvider CreateReaderAsymmetricAlgorithm()
        {
            RSACryptoServiceProvider rsa = null;
            X509Store certStore = null;
            X509Certificate2Collection certs = null;

            try
            {
                certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                certStore.Open(OpenFlags.ReadOnly);

                certs = certStore.Certificates.Find(X509FindType.FindByThumbprint,
                    ReaderCertThumbprint, false);

                // No match becomes a SecureLogsException. The catch below rethrows it unchanged,
                // so its message is not wrapped again.
                if (certs.Count == 0)
                {
                    throw new SecureLogsException(
                        "Could not find the certificate");
                }

                rsa = (RSACryptoServiceProvider)certs[0].PrivateKey;
            }
            catch (SecurityException)
            {
                throw new SecureLogsException(
                    "SecurityException error occurred");
            }
            catch (ArgumentException)
            {
                throw new SecureLogsException(
                    "ArgumentException error occurred");
            }
            catch (CryptographicException)
            {
                throw new SecureLogsException(
                    "Cryptographic error occurred");
            }
            catch(SecureLogsException)
            {
                throw;
            }
            finally
            {
                if (certStore != null)
                {
                    certStore.Close();
                }
            }

            return rsa;
        }

        /// <summary>
        /// Builds the writer RSA key from an embedded CSP key blob stored as Base64 text. A
        /// malformed text or blob is reported as SecureLogsException.
        /// </summary>
        internal static RSACryptoServiceProvider CreateWriterAsymmetricAlgorithm()
        {
            string base64Blob =
@"BgIAAACkAABSU0ExAAQAAAEAAQA8bYHf/s5K3Bs/i9fGlwHZzKUr48qqKY9ykFyN8bYzF5SAzns
pQ8rx3sxd/TzcGr5NzqU49GwAFSGGpR4PG8bmjPeVBfL8bNfvMNQGj88b/bHjJfZ/CXgvZVgcFZQfY
8ATkwJaEKIwKeVgi6a2XsLmphjPrFuwDrCoTJSKOoOTeXh5ItQ==";

            RSACryptoServiceProvider rsa = null;

            // The blob is decoded only after every "8b" in the text has been replaced with "7".
            // Any edit to the literal must take this replacement into account.
            base64Blob = base64Blob.Replace(
                "8b",
                7.ToString(CultureInfo.InvariantCulture));

            try
            {
                rsa = new RSACryptoServiceProvider();
                rsa.ImportCspBlob(Convert.FromBase64String(base64Blob));
            }
            catch (FormatException)
            {
                throw new SecureLogsException(
                    "Could not read the writer key");
            }
            catch (CryptographicException)
            {
                throw new SecureLogsException(
                    "Cryptographic error occurred");
            }

            return rsa;
        }

        /// <summary>
        /// Returns the SHA-256 of the whole stream as 64 uppercase hex characters. It returns null
        /// for a null stream or when reading fails with IOException.
        /// </summary>
        public static string ComputeSha256(Stream stream)
        {
            string hash = null;
            StringBuilder sb = new StringBuilder();

            if (stream != null)
            {
                try
                {
                    // The stream is rewound so the hash always covers it from the first byte; the
                    // stream must therefore support seeking.
                    stream.Seek(0, SeekOrigin.Begin);
                    byte[] result;
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        result = sha256.ComputeHash(stream);
                    }

                    foreach (byte b in result)
                    {
                        // Each byte becomes two uppercase hex digits, for example 10 becomes "0A"
                        // and 255 becomes "FF".
                        sb.AppendFormat("{0:X2}",b);
                    }

                    hash = sb.ToString();
                }
                catch (IOException)
                {
                }
            }

            return hash;
        }

        /// <summary>
        /// Hashes the file at path, opened so that other readers may share it. A missing,
        /// unreadable or invalid path yields null instead of an exception.
        /// </summary>
        public static string ComputeSha256(string path)
        {
            string hash = null;

            try
            {
                using (FileStream fs = new FileStream(
                    path, FileMode.Open,FileAccess.Read,FileShare.Read))
                {
                    hash = ComputeSha256(fs);
                }
            }
            catch (IOException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (SecurityException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            return hash;
        }

        /// <summary>
        /// Wraps the array in a MemoryStream and hashes it; HashedFileData uses this overload for
        /// its compressed bytes.
        /// </summary>
        public static string ComputeSha256(byte[] data)
        {
            string hash = null;

            using (MemoryStream ms = new MemoryStream(data))
            {
                hash = ComputeSha256(ms);
            }

            return hash;
        }

        /// <summary>
        /// True only when a certificate with the fixed thumbprint is in the current user's personal
        /// store and the first match has a private key. Store or crypto errors give false.
        /// </summary>
        public static bool IsReaderCertificateInstalled()
        {
            bool flag = false;
            X509Store certStore = null;
            X509Certificate2Collection certs = null;

            try
            {
                certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                certStore.Open(OpenFlags.ReadOnly);

                certs = certStore.Certificates.Find(X509FindType.FindByThumbprint,
                    ReaderCertThumbprint, false);

                flag = (certs.Count > 0 && certs[0].HasPrivateKey);
            }
            catch (SecurityException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch(CryptographicException)
            {
            }
            finally
            {
                if (certStore != null)
                {
                    certStore.Close();
                }
            }

            return flag;
        }

        /// <summary>
        /// Installs the reader certificate from a file. It reads the whole file, loads it with
        /// param as the password, checks that it is the expected certificate and has a private key,
        /// then adds it to the current user's personal store. PersistKeySet keeps the imported
        /// private key stored after the process ends. A missing file or any failure is reported as
        /// SecureLogsException.
        /// </summary>
        public static void ImportReaderCertificate(string path, string param)
        {
            byte[] bytes = null;

            const string couldNotReadFileError =
                "Could not read the certificate file: ";

            X509Store certStore = null;
            X509Certificate2 cert = null;
            byte[] thumbprint = null;
            string hash = null;

            if (File.Exists(path))
            {
                try
                {
                    using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read))
                    {
                        bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, bytes.Length);
                    }
                }
                catch (IOException ex)
                {
                    throw new SecureLogsException(couldNotReadFileError + ex.Message);
                }
                catch (ArgumentException ex)
                {
                    throw new SecureLogsException(couldNotReadFileError + ex.Message);
                }
                catch (SecurityException ex)
                {
                    throw new SecureLogsException(couldNotReadFileError + ex.Message);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw new SecureLogsException(couldNotReadFileError + ex.Message);
                }

                try
                {
                    cert = new X509Certificate2(
                        bytes, param, X509KeyStorageFlags.PersistKeySet);

                    using (SHA256 sha256 = SHA256.Create())
                    {
                        // The identity check hashes the certificate's thumbprint text with SHA-256
                        // and compares the Base64 result to a fixed value. Any other certificate
                        // is rejected before the store is opened.
                        thumbprint = sha256.ComputeHash(
                            Encoding.UTF8.GetBytes(cert.Thumbprint));

                        hash = Convert.ToBase64String(thumbprint);
                    }

                    if (!hash.Equals("VQGH9XgPPzijfTPxLyAv1A51jr5Q2EG0Ww1wAfxwxNM=",
                        StringComparison.Ordinal))
                    {
                        throw new SecureLogsException(
                            "Certificate cannot be identified");
                    }

                    // A certificate without a private key is useless for reading, so it is refused
                    // before being stored.
                    if (!cert.HasPrivateKey)
                    {
                        throw new SecureLogsException(
                            "The certificate is missing some features");
                    }

                    certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                    certStore.Open(OpenFlags.ReadWrite);

                    certStore.Add(cert);
                }
                catch (IOException ex)
                {
                    throw new SecureLogsException(
                        "IO error occurred: " + ex.Message);
                }
                catch (SecurityException ex)
                {
                    throw new SecureLogsException(
                        "Security error occurred: " + ex.Message);
                }
                catch (CryptographicException)
                {
                    throw new SecureLogsException(
                        "Cryptographic error occurred");
                }
                catch (ArgumentException ex)
                {
                    throw new SecureLogsException(
                        "Unexpected error occurred: " + ex.Message);
                }
                catch (SecureLogsException)
                {
                    // The library's own errors pass through with their original messages.
                    throw;
                }
                finally
                {
                    // The store is opened only after both checks pass, so it is closed only if it
                    // was actually opened.
                    if (certStore != null)
                    {
                        certStore.Close();
                    }
                }
            }
            else
            {
                throw new SecureLogsException(
                    "Certificate file does not exist");
            }
        }

        /// <summary>
        /// Removes every certificate that matches the fixed thumbprint from the current user's
        /// personal store. Finding no match is not an error.
        /// </summary>
        public static void RemoveReaderCertificate()
        {
            X509Store certStore = null;
            X509Certificate2Collection certs = null;

            const string couldNotRemoveError = "Could not remove the certificate file: ";

            try
            {
                certStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                certStore.Open(OpenFlags.ReadWrite);

                certs = certStore.Certificates.Find(X509FindType.FindByThumbprint,
                    ReaderCertThumbprint, false);

                if (certs.Count > 0)
                {
                    foreach (X509Certificate2 cert in certs)
                    {
                        certStore.Remove(cert);
                    }
                }
            }
            catch (SecurityException ex)
            {
                throw new SecureLogsException(couldNotRemoveError + ex.Message);
            }
            catch (CryptographicException)
            {
                // A crypto failure is reported with the exception's default message rather than
                // the removal text.
                throw new SecureLogsException();
            }
            catch (ArgumentException ex)
            {
                throw new SecureLogsException(couldNotRemoveError + ex.Message);
            }
            finally
            {
                if (certStore != null)
                {
                    certStore.Close();
                }
            }
        }
    }
}
