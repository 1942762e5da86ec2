/*
 * Chooses which device profile parser handles an XML node. The choice depends on the node's
 * element name and, for "DeviceProfile", on whether it has a direct CvpProfileCategory child.
 * Unrecognised names get a fallback parser whose methods return empty strings, so callers always
 * receive a parser object.
 */
using System.Collections.Generic;
using System.Xml;

namespace TestResultsReader
{
    public static class DeviceProfileParserFactory
    {
        private static readonly string[] SUPPORTED_DEVICE_PROFILES = { "DeviceProfile", "DeviceProfileInstance", "MCVTDeviceProfile" };
        /// <summary>
        /// Each read builds a new list from the array, so a caller that changes the list cannot
        /// alter the names the factory dispatches on.
        /// </summary>
        public static List<string> SupportedDeviceProfiles { get { return new List<string>(SUPPORTED_DEVICE_PROFILES);} }

        public class DefaultDeviceProfileParser : IDeviceProfileParser
        {
            public string GetDeviceProfileHTML(){ return ""; }
            public string GetDeviceClass(){ return ""; }
        }

        public static IDeviceProfileParser CreateDeviceProfileParser(XmlNode aXmlNode)
        {
            // Create the proper device profile parser

            if (aXmlNode.Name == SupportedDeviceProfiles[0] && ExistTag("CvpProfileCategory", aXmlNode))
            {
                return new CTTCVPDeviceProfileParser(aXmlNode);
            }
            else if (aXmlNode.Name == SupportedDeviceProfiles[0] && !ExistTag("CvpProfileCategory", aXmlNode))
            {
                return new CTTDeviceProfileParser(aXmlNode);
            }
            else if (aXmlNode.Name == SupportedDeviceProfiles[1])
            {
                return new LPTTDeviceProfileParser(aXmlNode);
            }
            else if (aXmlNode.Name == SupportedDeviceProfiles[2])
            {
                return new MCVTDeviceProfileParser(aXmlNode);
            }
            else
            {
                return new DefaultDeviceProfileParser();
            }
        }


        /// <summary>
        /// Looks only at direct children, not deeper descendants; a null search name is treated as
        /// "".
        /// </summary>
        private static bool ExistTag(string aSearchName, XmlNode aXmlNode)
        {
            string lSearchName = aSearchName != null? aSearchName.ToUpperInvariant():"";
            foreach (XmlNode lChildXmlNode in aXmlNode.ChildNodes)
            {
                if (lChildXmlNode.Name.ToUpperInvariant().Equals(lSearchName))
                    return true;
            }

            return false;
        }
    }
}
