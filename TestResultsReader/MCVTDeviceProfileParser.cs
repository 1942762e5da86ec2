/*
 * Turns an MCVTDeviceProfile element into an HTML fragment for the report. GetDeviceClass looks at
 * the DeviceClass attribute before a DeviceClass child. GetDeviceProfileHTML walks the element's
 * direct children once: leaf elements are set aside for a Settings group at the end, and every
 * other element becomes a group of its attributes followed by its child elements. All names and
 * values go through Encode, so markup characters in the XML text are escaped.
 */
using System.Net;
using System.Text;
using System.Xml;

namespace TestResultsReader
{
    /// <summary>
    /// Shows the settings of an MCVTDeviceProfile element: its device class (a DeviceClass attribute or
    /// child), then a group for each child element that holds settings and a "Settings" group for the
    /// plain values.
    /// </summary>
    internal class MCVTDeviceProfileParser : IDeviceProfileParser
    {
        private const string DEVICE_CLASS = "DeviceClass";
        private readonly XmlNode _profileNode;

        public MCVTDeviceProfileParser(XmlNode aXmlNode)
        {
            _profileNode = aXmlNode;
        }

        public string GetDeviceClass()
        {
            // The attribute wins when both exist, so DeviceClass='DMS' gives DMS whatever a child
            // says. With neither present, the result is the name of DeviceClass.None.
            XmlNode lNode = _profileNode.Attributes[DEVICE_CLASS] ?? _profileNode.SelectSingleNode(DEVICE_CLASS);
            return lNode == null ? DeviceClass.None.ToString() : lNode.InnerText.Trim();
        }

        public string GetDeviceProfileHTML()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder lSettings = new StringBuilder();

            sb.Append("<P>");
            sb.Append("<hr/>");
            sb.Append("<br/><P><strong><H3>DEVICE PROFILE</H3></strong></P>");
            sb.Append("<P>Device Class: ");
            sb.Append(Encode(GetDeviceClass()));
            sb.Append("</P>\r\n");

            foreach (XmlNode lChild in _profileNode.ChildNodes)
            {
                // Skips comments, text and whitespace nodes, and the DeviceClass child already
                // shown above.
                if (lChild.NodeType != XmlNodeType.Element || lChild.Name == DEVICE_CLASS)
                    continue;

                // A leaf has no attributes and no child elements. For example, <Vendor>A &amp;
                // B</Vendor> becomes a Vendor entry under Settings, while <Transport
                // http='true'><Seek>byte</Seek></Transport> becomes its own Transport group.
                if (lChild.Attributes.Count == 0 && lChild.SelectNodes("*").Count == 0)
                {
                    lSettings.Append(Entry(lChild.Name, lChild.InnerText));
                    continue;
                }

                sb.Append(GroupStart(lChild.Name));
                foreach (XmlAttribute lAttribute in lChild.Attributes)
                    sb.Append(Entry(lAttribute.Name, lAttribute.Value));
                // Grandchildren show only their InnerText, so any deeper nesting is flattened into
                // concatenated text.
                foreach (XmlNode lSetting in lChild.SelectNodes("*"))
                    sb.Append(Entry(lSetting.Name, lSetting.InnerText));
                sb.Append(GroupEnd());
            }

            // The Settings group is left out when there were no leaf children.
            if (lSettings.Length > 0)
            {
                sb.Append(GroupStart("Settings"));
                sb.Append(lSettings);
                sb.Append(GroupEnd());
            }

            sb.Append("</P>");

            return sb.ToString();
        }

        private static string Encode(string aText)
        {
            // Trims before encoding, so whitespace around the XML text never reaches the output.
            return WebUtility.HtmlEncode(aText.Trim());
        }

        private static string GroupStart(string aGroupName)
        {
            return "<P><b>" + Encode(aGroupName) + "</b>";
        }

        private static string GroupEnd()
        {
            return "</P>\r\n";
        }

        private static string Entry(string aEntryName, string aEntryValue)
        {
            return "<br/>" + Encode(aEntryName) + ": " + Encode(aEntryValue);
        }
    }
}
