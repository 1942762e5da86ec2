/*
 * Enumerates link protection kinds: NONE plus two named protection schemes.
 */
namespace TestResultsReader
{
    public enum LinkProtectionType
    {
        NONE,
        DTCPIP,
        WMDRM,
    }
}
