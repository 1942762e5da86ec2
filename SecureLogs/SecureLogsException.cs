/*
 * An exception type, with the standard constructors, that the reader code throws and wraps around
 * its own lower-level failures.
 */
using System;
using System.Runtime.Serialization;

namespace SecureLogs
{
[Serializable()]
public class SecureLogsException : Exception
{
    public SecureLogsException() : base()
    {
    }

    public SecureLogsException(string message) : base(message)
    {
    }

    public SecureLogsException(string message, Exception exception) : base(message, exception)
    {
    }

    /// <summary>
    /// A binary formatter calls this constructor when it deserializes an instance of this
    /// serializable type.
    /// </summary>
    protected SecureLogsException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // Nothing specific to insert
    }
}
}
