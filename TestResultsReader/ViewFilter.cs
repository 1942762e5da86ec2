/*
 * Gives levels explicit ascending values, Debug 0 through Error 3, so they compare numerically.
 */
namespace TestResultsReader
{
    public enum ViewFilter
    {
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3
    };
}
