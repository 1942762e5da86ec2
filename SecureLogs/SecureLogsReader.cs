using System;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SecureLogs
{
/// <summary>
/// Reads a log XML file. It copies everything except the SecureLogs element into memory, decrypts
/// the embedded input summary and stamp, and keeps embedded files encrypted in temp files until
/// SaveFilesAsZip. It then checks the file against the stamp.
/// </summary>
public class SecureLogsReader : IDisposable
{
    Collection<FileInfo> mEncryptedFiles;
    RSACryptoServiceProvider mAsymmetricDecoder;
    Stream mMainXmlStream;
    /// <summary>
    /// Decompressed stamp content: the UTF-8 bytes of the SHA-256 string expected for the file
    /// without its stamp line.
    /// </summary>
    byte[] mStampBytes;

    string mTempLocation;

    #region Properties

    /// <summary>
    /// Each get rewinds the one shared stream and returns a new reader over it, so only one reader
    /// can be used at a time.
    /// </summary>
    public XmlReader MainXmlReader
    {
        get
        {
            XmlReader mainXmlReader = null;

            if(mMainXmlStream != null)
            {
                mMainXmlStream.Seek(0, SeekOrigin.Begin);
                mainXmlReader = new XmlTextReader(mMainXmlStream);
            }

            return mainXmlReader;
        }
    }

    public ReadOnlyCollection<FileStateReport> FileReports { get; private set; }

    public string SecureLogsError { get; private set; }

    public SecureLogsReaderState SecureLogsState { get; private set; }

    #endregion

    #region Constructor, destuctor, methods

    public SecureLogsReader(string path, string tempLocation)
    {
        // Closes the copied XML and rethrows as SecureLogsException. Temp files already written
        // stay listed for Dispose or the finalizer to delete.
        Action<Exception> validateError = (Exception ex) =>
        {
            // Close main XML stream and throw
            if(mMainXmlStream != null)
            {
                mMainXmlStream.Close();
                mMainXmlStream.Dispose();
            }

            throw new SecureLogsException("Error occurred while reading the logs XML file: " + ex.Message);
        };

        // Stays Unknown if parsing throws before the final state is computed.
        SecureLogsState = SecureLogsReaderState.Unknown;
        SecureLogsError = string.Empty;

        mEncryptedFiles = new Collection<FileInfo>();

        mTempLocation = tempLocation;

        mMainXmlStream = new MemoryStream();

        try
        {
            ParseLogsFile(path);
        }
        catch(FileNotFoundException ex)
        {
            validateError(ex);
        }
        catch(IOException ex)
        {
            validateError(ex);
        }
        catch(XmlException ex)
        {
            validateError(ex);
        }
        catch(UnauthorizedAccessException ex)
        {
            validateError(ex);
        }
        catch(SecureLogsException ex)
        {
            validateError(ex);
        }
    }

    /// <summary>
    /// Without Dispose, the finalizer still deletes the temp files.
    /// </summary>
    ~SecureLogsReader() // C# destructor is compiled to be the Finalize() method implementation
    {
        Dispose(false);
    }

    /// <summary>
    /// Temp files are deleted on both the Dispose and finalizer paths; the managed stream only on
    /// Dispose.
    /// </summary>
    void Dispose(bool disposing)
    {
        // Get rid of other managed resources
        if(disposing)
        {
            if(mMainXmlStream != null)
            {
                mMainXmlStream.Close();
                mMainXmlStream.Dispose();
            }
        }

        // Delete files
        foreach(FileInfo fileInfo in mEncryptedFiles)
        {
            SecureUtils.DeleteTempFile(fileInfo);
        }
    }

    void ParseLogsFile(string path)
    {
        bool secureLogsFound = false;
        bool secureLogsParsed = false;
        bool genuine = false;

        // Checked once up front. Without a certificate the SecureLogs element is skipped unread.
        bool certificateFound = SecureUtils.IsReaderCertificateInstalled();

        bool isInRootElement = true;
        bool advanceBack = true;

        if(!File.Exists(path))
        {
            throw new FileNotFoundException("File does not exist", path);
        }

        // Open XML logs file
        using(FileStream mainXmlFileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            using(XmlReader mainXmlReader = XmlReader.Create(mainXmlFileStream))
            {
                // Create XML writer on main XML stream with special settings as they affect the features
                XmlWriter mainXmlWriter = XmlWriter.Create(mMainXmlStream, new XmlWriterSettings
                    {
                        CloseOutput = false,
                        Encoding = Encoding.UTF8
                    });

                try
                {
                    while(!mainXmlReader.EOF)
                    {
                        #region Looking for root element

                        // Nodes before the root element, such as the declaration, comments and
                        // whitespace, are copied as they are. WriteNode already moves the reader
                        // on, so after the first copy advanceBack stays false and the next node is
                        // examined without another Read.
                        if(isInRootElement)
                        {
                            // Read start element or advance, root element found
                            if(advanceBack)
                            {
                                // The first Read moves the reader off its initial state onto the
                                // first node.
                                mainXmlReader.Read();
                            }
                            if(mainXmlReader.NodeType == XmlNodeType.Element)
                            {
                                // Left root element
                                isInRootElement = false;

                                // Register start of root element
                                mainXmlWriter.WriteStartElement(mainXmlReader.Name);
                                // Write attributes of root element
                                if(mainXmlReader.HasAttributes)
                                {
                                    mainXmlWriter.WriteAttributes(mainXmlReader, false);
                                }
                                // Enter reading inside root element
                                mainXmlReader.Read();
                            }
                            else // Any other type of node
                            {
                                // Copy node and look at this node again
                                mainXmlWriter.WriteNode(mainXmlReader, true);
                                advanceBack = false;
                            }
                        }

                        #endregion Looking for root element

                        #region Looking for secure logs element

                        // If this is SecureLogs element and in root element
                        else if(mainXmlReader.Name.Equals("SecureLogs", StringComparison.OrdinalIgnoreCase))
                        {
                            secureLogsFound = true;

                            // Check if reader certificate is installed
                            if(certificateFound)
                            {
                                // Attempt to parse SecureLogs XML in a subtree
                                try
                                {
                                    // The subtree reader confines parsing to this element; the
                                    // Skip below moves past its end.
                                    using(XmlReader secureLogsXmlReader = mainXmlReader.ReadSubtree())
                                    {
                                        ParseSecureLogsXml(secureLogsXmlReader);
                                    }
                                    secureLogsParsed = true;
                                }
                                catch(SecureLogsException ex)
                                {
                                    // Parse failures are recorded rather than thrown, so the rest
                                    // of the file is still copied.
                                    SecureLogsState = SecureLogsReaderState.DataError;
                                    SecureLogsError = ex.Message;
                                }
                            }
                            else
                            {
                                SecureLogsError = "Reader certificate is not installed";
                            }

                            // Done with reading the current element (already finished reading subtree)
                            mainXmlReader.Skip();
                        }

                        #endregion Looking for secure logs element

                        // Normal elements
                        else
                        {
                            // Copy it all over
                            mainXmlWriter.WriteNode(mainXmlReader, true);
                        }
                    }

                    mainXmlWriter.Flush();
                    mMainXmlStream.Seek(0, SeekOrigin.Begin);

                    // Hashes the original file, not the copy, and only when parsing succeeded.
                    genuine = secureLogsParsed && IsGenuine(mainXmlFileStream);

                    SecureLogsState = ConditionsToState(secureLogsFound, certificateFound, secureLogsParsed, genuine);
                }
                finally
                {
                    mainXmlWriter.Close();
                }
            }
        }
    }

    FileInfo GetTempFileInfo()
    {
        return SecureUtils.GetTempFileInfo(mTempLocation);
    }

    /// <summary>
    /// Rebuilds the text that was hashed: the first line, then each following line prefixed with
    /// Environment.NewLine. It stops before the first line that starts with "&lt;Stamp" after
    /// leading spaces. For example, lines "&lt;?xml ...?&gt;", "&lt;Log&gt;" and "  &lt;Stamp&gt;"
    /// give "&lt;?xml ...?&gt;" + NewLine + "&lt;Log&gt;", with no trailing newline and no BOM.
    /// Returns false when no stamp line exists.
    /// </summary>
    bool IsGenuine(Stream stream)
    {
        bool verificationSuccessful = false;
        bool done = false;
        bool firstLine = true;

        FileInfo cleanedXmlFile = GetTempFileInfo();
        string stampBegin = "<Stamp";

        string errorMessage = "Error occurred while validating the XML";
        string lineRead = null;
        string stampString = null;
        byte[] stampStringBytes = null;

        // Start from the beginning
        stream.Seek(0, SeekOrigin.Begin);

        try
        {
            // Write the XML minus the stamp and line feeds between XML nodes to a UTF-8 encoded file
            using(FileStream cleanedXmlFileStream = cleanedXmlFile.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                using(StreamWriter writer = new StreamWriter(cleanedXmlFileStream, new UTF8Encoding(false)))
                {
                    // Disposing this reader also closes the caller's stream, so this must be its
                    // last use.
                    using(StreamReader reader = new StreamReader(stream, new UTF8Encoding(false)))
                    {
                        do
                        {
                            // Read a line from the input XML
                            lineRead = reader.ReadLine();

                            // If we are able to read
                            if(lineRead != null)
                            {
                                // First line is XML declaration itself, see SecureLogsWriter.StampLogs()
                                if(firstLine)
                                {
                                    firstLine = false;
                                    writer.Write(lineRead);
                                }
                                // Other lines, skip stamp
                                else if(lineRead.TrimStart(' ').StartsWith(stampBegin, StringComparison.Ordinal))
                                {
                                    done = true;
                                }
                                // Write separator and node
                                else
                                {
                                    writer.Write(Environment.NewLine);
                                    writer.Write(lineRead);
                                }
                            }
                        }
                        while(!done && lineRead != null);

                        writer.Flush();

                        if(done)
                        {
                            // Compute the SHA 256 hash of the cleaned up XML file
                            stampString = SecureUtils.ComputeSha256(cleanedXmlFileStream);

                            if(stampString == null)
                            {
                                // A null hash counts as failure and is rethrown with the general
                                // message below.
                                throw new SecureLogsException();
                            }

                            // Now we can get the bytes of the SHA256 that may be in the XML stamp and compare with
                            // the computed bytes
                            stampStringBytes = Encoding.UTF8.GetBytes(stampString);

                            // Do comparison
                            verificationSuccessful = stampStringBytes.SequenceEqual(mStampBytes);
                        }
                    }
                }
            }
        }
        catch (IOException)
        {
            throw new SecureLogsException(errorMessage);
        }
        catch (SecurityException)
        {
            throw new SecureLogsException(errorMessage);
        }
        catch (UnauthorizedAccessException)
        {
            throw new SecureLogsException(errorMessage);
        }
        catch (EncoderFallbackException)
        {
            throw new SecureLogsException(errorMessage);
        }
        catch(SecureLogsException)
        {
            throw new SecureLogsException(errorMessage);
        }
        finally
        {
            // Done with the cleaned up XML file anyway
            SecureUtils.DeleteTempFile(cleanedXmlFile);
        }

        return verificationSuccessful;
    }

    /// <summary>
    /// NotPresent without the element, CertificateError without a certificate, DataError when
    /// parsing failed. Otherwise the stamp check decides between PresentGenuine and
    /// PresentTampered.
    /// </summary>
    static SecureLogsReaderState ConditionsToState(bool secureLogsFound, bool certificateFound, bool secureLogsParsed,
        bool genuine)
    {
        // Security message deliberately vague
        SecureLogsReaderState secureLogsState = SecureLogsReaderState.Unknown;

        // Determine secure logs state from conditions
        if(secureLogsFound)
        {
            if(certificateFound)
            {
                // Any cause of failed parsing, data error regardless of validation result
                if(!secureLogsParsed)
                {
                    secureLogsState = SecureLogsReaderState.DataError;
                }
                else
                {
                    if(genuine)
                    {
                        secureLogsState = SecureLogsReaderState.PresentGenuine;
                    }
                    else
                    {
                        secureLogsState = SecureLogsReaderState.PresentTampered;
                    }
                }
            }
            else
            {
                secureLogsState = SecureLogsReaderState.CertificateError;
            }
        }
        else
        {
            secureLogsState = SecureLogsReaderState.NotPresent;
        }

        // Security message deliberately vague
        return secureLogsState;
    }

    static void ReadXmlTextDataToStream(XmlReader xmlReader, Stream stream)
    {
        // 4,194,304 is a multiple of 4, so full chunks of Base64 without whitespace end on a
        // four-character group.
        int bufferSize = 4096 * 1024; // 4M chars = 8M bytes
        char[] buffer = new char[bufferSize];
        int bytesRead = 0;

        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while reading encoded data to stream: " + ex.Message);
        };

        try
        {
            // Move to XML text, within the element
            xmlReader.MoveToContent();
            // Advances to the text content. An empty or end element stops here; nothing is written
            // and the stream stays empty.
            while(xmlReader.NodeType != XmlNodeType.Text && xmlReader.NodeType != XmlNodeType.EndElement && !xmlReader.IsEmptyElement)
            {
                xmlReader.Read();
            }

            // Read clear-text Base64 data in chunks of bufferSize characters, convert it into a byte array in Base64, then into another byte
            // array from binary, and write the array to the stream
            while((bytesRead = xmlReader.ReadValueChunk(buffer, 0, buffer.Length)) > 0)
            {
                // Encode
                byte[] base64Bytes = Encoding.UTF8.GetBytes(buffer, 0, bytesRead); // Character count becomes bytes
                byte[] dataBytes = SecureUtils.TransformFromBase64(base64Bytes, 0, base64Bytes.Length);

                // Write the data that has been interpreted from its Base64 representation
                stream.Write(dataBytes, 0, dataBytes.Length);
            }

            // Done with the element containing Base64 character data
            xmlReader.Skip();
        }
        catch(XmlException ex)
        {
            error(ex);
        }
        catch(InvalidOperationException ex)
        {
            error(ex);
        }
        catch(EncoderFallbackException ex)
        {
            error(ex);
        }
        catch(SecureLogsException ex)
        {
            error(ex);
        }
    }

    /// <summary>
    /// Expects [symmetric ciphertext][128-byte RSA block], and the stream must be seekable and
    /// writable. The block is decrypted with OAEP padding; its plaintext holds the key at the front
    /// and the IV at the end. For example, with a 32-byte key and a 16-byte IV, bytes 0–31 are the
    /// key and bytes 32–47 the IV.
    /// </summary>
    SymmetricAlgorithm PrepareStreamForDecoding(Stream stream)
    {
        SymmetricAlgorithm ivAndKeySymmetricDecoder = SecureUtils.CreateSymmetricAlgorithm();

        byte[] encryptedData = new byte[128]; // Always same size if 1024-bit RSA resists 117 bytes (only), using 128 to be generic
        byte[] buffer = new byte[ivAndKeySymmetricDecoder.IV.Length + ivAndKeySymmetricDecoder.Key.Length];
        byte[] iv = new byte[ivAndKeySymmetricDecoder.IV.Length];
        byte[] key = new byte[ivAndKeySymmetricDecoder.Key.Length];

        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while preparing to interpret data" +
                (ex != null ? ": " + ex.Message : string.Empty));
        };

        try
        {
            // Get key and IV decrypted using asymmetric algorithm
            stream.Seek(-encryptedData.Length, SeekOrigin.End);
            stream.Read(encryptedData, 0, encryptedData.Length);
            buffer = mAsymmetricDecoder.Decrypt(encryptedData, true);

            // Copy the decrypted IV and key to the symmetric algorithm
            Array.Copy(buffer, buffer.Length - iv.Length, iv, 0, iv.Length);
            Array.Copy(buffer, 0, key, 0, key.Length);
            ivAndKeySymmetricDecoder.Key = key;
            ivAndKeySymmetricDecoder.IV = iv;

            // Remove the encrypted key data from the end of the input stream
            stream.SetLength(stream.Length - encryptedData.Length);
            stream.Seek(0, SeekOrigin.Begin);
        }
        catch(IOException ex)
        {
            error(ex);
        }
        catch(CryptographicException)
        {
            // The cryptographic exception's message is not passed on.
            error(null);
        }

        return ivAndKeySymmetricDecoder;
    }

    void DecryptAndDecompressInputSummary(Stream stream)
    {
        FileInfo tempFile = GetTempFileInfo();
        SymmetricAlgorithm ivAndKeySymmetricDecoder = null;

        // General .NET deserializer, restricted to the types an input summary may hold
        BinaryFormatter deserializer = new BinaryFormatter { Binder = new InputSummaryBinder() };
        object result = null;

        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while processing input summary data" +
                (ex != null ? ": " + ex.Message : string.Empty));
        };

        try
        {
            ivAndKeySymmetricDecoder = PrepareStreamForDecoding(stream);

            // Start from the beginning
            stream.Seek(0, SeekOrigin.Begin);

            try
            {
                // Decrypt: read from base64-encoded encrypted (binary) data of input summary, decrypt using symmetric algorithm
                // And decompress: decompress, in binary, using standard algorithm
                using(CryptoStream cryptoStream = new CryptoStream(stream, ivAndKeySymmetricDecoder.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using(FileStream tempFileStream = tempFile.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        // Decrypted bytes go to a temp file before inflating. The copy buffer is
                        // 5,242,880 bytes, i.e. 5 × 1024 × 1024.
                        cryptoStream.CopyTo(tempFileStream, 5242880);

                        // Start from the beginning
                        tempFileStream.Seek(0, SeekOrigin.Begin);

                        // Decompress to the input summary binary object
                        using(DeflateStream decompressionStream = new DeflateStream(tempFileStream, CompressionMode.Decompress))
                        {
                            // Deserialize binary into input summary object
                            result = deserializer.Deserialize(decompressionStream);
                            // Null if the payload was another allowed type, such as
                            // List<FileStateReport>.
                            FileReports = result as ReadOnlyCollection<FileStateReport>;
                        }
                    }
                }
            }
            finally
            {
                // The decrypted temp file is deleted whether or not deserialization succeeded.
                SecureUtils.DeleteTempFile(tempFile);
            }
        }
        catch(IOException ex)
        {
            error(ex);
        }
        catch(ArgumentException ex)
        {
            error(ex);
        }
        catch(CryptographicException)
        {
            error(null);
        }
        catch(SecurityException ex)
        {
            error(ex);
        }
        catch(InvalidOperationException ex)
        {
            error(ex);
        }
        catch(SerializationException ex)
        {
            error(ex);
        }
        catch(SecureLogsException ex)
        {
            error(ex);
        }
    }

    void DecryptAndDecompressStamp(Stream stream)
    {
        FileInfo tempFile = GetTempFileInfo();
        SymmetricAlgorithm ivAndKeySymmetricDecoder = null;

        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while processing stamp data" +
                (ex != null ? ": " + ex.Message : string.Empty));
        };

        try
        {
            ivAndKeySymmetricDecoder = PrepareStreamForDecoding(stream);

            // Start from the beginning
            stream.Seek(0, SeekOrigin.Begin);

            try
            {
                // Decrypt: read from base64-encoded encrypted (binary) data of stamp, decrypt using symmetric algorithm
                // And decompress: decompress, in binary, using standard algorithm
                using(CryptoStream cryptoStream = new CryptoStream(stream, ivAndKeySymmetricDecoder.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using(FileStream tempFileStream = tempFile.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        cryptoStream.CopyTo(tempFileStream, 5242880);

                        // Start from the beginning
                        tempFileStream.Seek(0, SeekOrigin.Begin);

                        // Decompress to the string bytes
                        using(DeflateStream decompressionStream = new DeflateStream(tempFileStream, CompressionMode.Decompress))
                        {
                            using(MemoryStream bytesStream = new MemoryStream())
                            {
                                decompressionStream.CopyTo(bytesStream);

                                // Start from the beginning
                                bytesStream.Seek(0, SeekOrigin.Begin);

                                // Copy to the member array
                                mStampBytes = new byte[bytesStream.Length];
                                bytesStream.Read(mStampBytes, 0, mStampBytes.Length);
                            }
                        }
                    }
                }
            }
            finally
            {
                SecureUtils.DeleteTempFile(tempFile);
            }
        }
        catch(IOException ex)
        {
            error(ex);
        }
        catch(ArgumentException ex)
        {
            error(ex);
        }
        catch(CryptographicException)
        {
            error(null);
        }
        catch(SecurityException ex)
        {
            error(ex);
        }
        catch(InvalidOperationException ex)
        {
            error(ex);
        }
        catch(SerializationException ex)
        {
            error(ex);
        }
        catch(SecureLogsException ex)
        {
            error(ex);
        }
    }

    void ParseInputSummaryXml(XmlReader xmlReader)
    {
        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while parsing input summary XML: " + ex.Message);
        };

        try
        {
            using(MemoryStream sequenceStream = new MemoryStream())
            {
                ReadXmlTextDataToStream(xmlReader, sequenceStream);

                // Start reading from the beginning
                sequenceStream.Seek(0, SeekOrigin.Begin);

                DecryptAndDecompressInputSummary(sequenceStream);
            }
        }
        catch(SecureLogsException ex)
        {
            error(ex);
        }
    }

    void ParseEmbeddedFileXml(XmlReader xmlReader)
    {
        FileInfo tempFile = GetTempFileInfo();

        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while parsing embedded file XML: " + ex.Message);
        };

        try
        {
            // Could do this without a temp file, but requires LARGE amount of RAM (and Base64 stream is XmlReader).
            using(FileStream tempFileStream = tempFile.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
                ReadXmlTextDataToStream(xmlReader, tempFileStream);
            }

            // Listed only after a successful write; listed files are deleted in Dispose.
            mEncryptedFiles.Add(tempFile);
        }
        catch(IOException ex)
        {
            error(ex);
        }
        catch(SecurityException ex)
        {
            error(ex);
        }
        catch(SecureLogsException ex)
        {
            error(ex);
        }
    }

    void ParseStampXml(XmlReader xmlReader)
    {
        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while parsing stamp XML: " + ex.Message);
        };

        try
        {
            using(MemoryStream stampStream = new MemoryStream())
            {
                // No need for temp file, 256 characters will never be large
                ReadXmlTextDataToStream(xmlReader, stampStream);

                // Start reading from the beginning
                stampStream.Seek(0, SeekOrigin.Begin);

                DecryptAndDecompressStamp(stampStream);
            }
        }
        catch(SecureLogsException ex)
        {
            error(ex);
        }
    }

    void ParseSecureLogsXml(XmlReader xmlReader)
    {
        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while parsing secure logs XML: " + ex.Message);
        };

        if(xmlReader != null)
        {
            try
            {
                // Created before any child is read, since every payload's key block needs it.
                mAsymmetricDecoder = SecureUtils.CreateReaderAsymmetricAlgorithm();

                while(xmlReader.Read())
                {
                    // Handlers consume their own element; nodes with other names, including
                    // whitespace, are ignored.
                    switch(xmlReader.Name)
                    {
                        case "InputSummary":
                            ParseInputSummaryXml(xmlReader);
                            break;
                        case "File":
                            ParseEmbeddedFileXml(xmlReader);
                            break;
                        case "Stamp":
                            ParseStampXml(xmlReader);
                            break;
                    }
                }
            }
            catch(XmlException ex)
            {
                error(ex);
            }
            catch(SecureLogsException ex)
            {
                error(ex);
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);

        // Let's instruct the GC that our destructor code has now run, so that it should not bother calling
        // the finalization system since we know there is nothing more to be done by finalization system/GC
        GC.SuppressFinalize(this);
    }

    public void SaveFilesAsZip(string path)
    {
        FileInfo tempFileClear = GetTempFileInfo();
        FileInfo tempFileEnc = GetTempFileInfo();
        SymmetricAlgorithm ivAndKeySymmetricDecoder = null;
        string fileName = null;
        Uri uri = null;
        PackagePart part = null;

        Action<Exception> error = (Exception ex) =>
        {
            throw new SecureLogsException("Error occurred while saving files" +
                (ex != null ? ": " + ex.Message : string.Empty));
        };

        // Embedded files are extracted only from logs that passed the stamp check.
        if(SecureLogsState != SecureLogsReaderState.PresentGenuine)
        {
            throw new SecureLogsException("Cannot save files because the the secure logs could not be parsed or were not found");
        }

        try
        {
            mAsymmetricDecoder = SecureUtils.CreateReaderAsymmetricAlgorithm();

            // FileMode.Create replaces any existing file at path.
            using(Package zipFilePackage = Package.Open(path, FileMode.Create, FileAccess.ReadWrite))
            {
                foreach(FileInfo tempFile in mEncryptedFiles)
                {
                    // Decode a copy, as decoding cuts the encrypted key off the end of the file
                    tempFile.CopyTo(tempFileEnc.FullName, true);

                    using(FileStream tempEncFileStream = tempFileEnc.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                    {
                        ivAndKeySymmetricDecoder = PrepareStreamForDecoding(tempEncFileStream);

                        try
                        {
                            using(CryptoStream cryptoStream = new CryptoStream(tempEncFileStream, ivAndKeySymmetricDecoder.CreateDecryptor(), CryptoStreamMode.Read))
                            {
                                using(FileStream tempFileStreamClear = tempFileClear.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                                {
                                    cryptoStream.CopyTo(tempFileStreamClear, 5242880);

                                    // Start from the beginning
                                    tempFileStreamClear.Seek(0, SeekOrigin.Begin);

                                    using(DeflateStream decompressionStream = new DeflateStream(tempFileStreamClear, CompressionMode.Decompress))
                                    {
                                        // Extract file name
                                        fileName = SecureUtils.ReadFileNameFromStream(decompressionStream);
                                        fileName = fileName.Replace(" ", "_"); // Replace spaces with underscores in output files

                                        // Make the URI of the part in the package
                                        uri = new Uri("/" + fileName, UriKind.Relative);
                                        // Name collisions get a counter prefix: "a.log", then
                                        // "2_a.log", "3_a.log".
                                        for(int copy = 2; zipFilePackage.PartExists(uri); copy++)
                                        {
                                            uri = new Uri("/" + copy + "_" + fileName, UriKind.Relative);
                                        }
                                        part = zipFilePackage.CreatePart(uri, "", CompressionOption.Normal);

                                        // Write the decompressed file content to the part
                                        decompressionStream.CopyTo(part.GetStream(), 5242880);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Delete our temporary file so no other programs can access it
                            SecureUtils.DeleteTempFile(tempFileClear);
                        }
                    }
                }
            }
        }
        catch(IOException ex)
        {
            error(ex);
        }
        catch(ArgumentException ex)
        {
            error(ex);
        }
        catch(CryptographicException)
        {
            error(null);
        }
        catch(SecurityException ex)
        {
            error(ex);
        }
        catch(UriFormatException ex)
        {
            error(ex);
        }
        catch(InvalidOperationException ex)
        {
            error(ex);
        }
        catch(SecureLogsException ex)
        {
            error(ex);
        }
        finally
        {
            SecureUtils.DeleteTempFile(tempFileEnc);
        }
    }
    #endregion Methods

    /// <summary>
    /// Limits BinaryFormatter to the listed types. Any other type raises SerializationException,
    /// which DecryptAndDecompressInputSummary rethrows as SecureLogsException.
    /// </summary>
    sealed class InputSummaryBinder : SerializationBinder
    {
        // The types an input summary holds: a read-only collection of file state reports
        static readonly Type[] AllowedTypes =
        {
            typeof(ReadOnlyCollection<FileStateReport>), typeof(Collection<FileStateReport>),
            typeof(List<FileStateReport>), typeof(FileStateReport[]), typeof(FileStateReport), typeof(FileProperties),
            typeof(ReadOnlyCollection<FileState>), typeof(Collection<FileState>), typeof(List<FileState>),
            typeof(FileState[]), typeof(FileState), typeof(FileCheckTrigger)
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Version, Culture and PublicKeyToken are stripped from both sides, so "T, A,
            // Version=…, Culture=neutral" becomes "T, A" and data from another build of the same
            // assembly still binds. The pattern stops at ',' or ']', so it also cleans names
            // inside generic type arguments.
            string name = WithoutVersions(typeName + ", " + assemblyName);
            Type allowedType = AllowedTypes.FirstOrDefault(type => WithoutVersions(type.AssemblyQualifiedName) == name);

            if(allowedType == null)
            {
                throw new SerializationException("Type not allowed in input summary: " + typeName);
            }

            return allowedType;
        }

        // Compares the names of the type and its type arguments with their assemblies, whatever their versions
        static string WithoutVersions(string name)
        {
            return Regex.Replace(name, @", (Version|Culture|PublicKeyToken)=[^,\]]*", string.Empty);
        }
    }
}
}
