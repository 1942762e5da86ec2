/*
 * Declares a delegate type that takes a byte buffer, a position and a length, and returns a byte
 * array.
 */
namespace SecureLogs
{
    public delegate byte[] DataTransformation(byte[] buffer, int position, int length);
}
