/*
 * Lists the device categories a result can be tagged with, plus None.
 */
namespace TestResultsReader
{
    public enum DeviceClass
    {
        DMS,
        DMP,
        DMR,
        M_DMS,
        M_DMP,
        PU,
        RUIHPL,
        RUIHSRC,
        None,
    }
}
