 /*
  * Declares a parser returning the device profile as HTML and its class as a string.
  */
 namespace TestResultsReader
{
    public interface IDeviceProfileParser
    {
        string GetDeviceProfileHTML();

        string GetDeviceClass();
    }
}
