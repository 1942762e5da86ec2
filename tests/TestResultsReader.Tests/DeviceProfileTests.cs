/*
 * Feeds device profile XML through DeviceProfileParserFactory and checks the chosen parser's
 * device class and selected fragments of its HTML, for CTT, CTT with CVP, LPTT and MCVT profiles.
 * Parse also loads each fragment, wrapped in a div, as XML, so any output that is not well-formed
 * fails the test. The remaining facts check Windows file name validation and that MethodResult's
 * summary headers follow the device class.
 */
using System.Xml;
using Xunit;

namespace TestResultsReader.Tests
{
    public class DeviceProfileTests
    {
        private static IDeviceProfileParser Parse(string xml, out string html)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            // The factory chooses the parser from the element it is given. The tests pass root
            // elements named DeviceProfile, DeviceProfileInstance and MCVTDeviceProfile.
            IDeviceProfileParser parser = DeviceProfileParserFactory.CreateDeviceProfileParser(document.DocumentElement);
            html = parser.GetDeviceProfileHTML();
            // The HTML report takes the block in as XML.
            new XmlDocument().LoadXml("<div>" + html + "</div>");
            return parser;
        }

        [Fact]
        public void CttProfileFromTheResultsFile()
        {
            string html;
            // Takes the first DeviceProfile element anywhere in the sample results file.
            XmlNode profile = ExportTests.Load(Ui.Sample).SelectSingleNode("//DeviceProfile");
            IDeviceProfileParser parser = Parse(profile.OuterXml, out html);
            Assert.Equal("DMP", parser.GetDeviceClass());
            // Each Contains checks adjacent entries together, so their order and exact formatting
            // are part of what is tested.
            Assert.Contains("<br/>NorthAmerican: True<br/>Korean: False", html);
            Assert.Contains("<br/>HTTP/1.1: True<br/>Persistent Connections: True", html);
        }

        [Fact]
        public void ValidWindowsFilenameRefusesWhatWindowsRefuses()
        {
            Assert.True(DeviceProfile.ValidWindowsFilename("Living Room Player.xml"));
            // Covers reserved characters and reserved device names, both bare and with an
            // extension.
            foreach (string name in new[] { "a\"b.xml", "a<b.xml", "a>b.xml", "con", "lpt1.xml" })
            {
                Assert.False(DeviceProfile.ValidWindowsFilename(name), name);
            }
        }

        [Fact]
        public void CttCvpProfileShowsCvpSupportAndSelectedFormats()
        {
            string html;
            IDeviceProfileParser parser = Parse(
                "<DeviceProfile><DeviceClass>DMS</DeviceClass><CvpProfileCategory><CvpNaSupport>true</CvpNaSupport></CvpProfileCategory>" +
                "<DeviceOptions><MediaProfileSupport><MediaFormat><Name>AVC_TS_NA_ISO</Name><IsSelected>true</IsSelected>" +
                "<MediaClass>Video</MediaClass></MediaFormat></MediaProfileSupport></DeviceOptions></DeviceProfile>", out html);
            Assert.Equal("DMS", parser.GetDeviceClass());
            // The group heading and its single entry must sit next to each other inside one
            // paragraph.
            Assert.Contains("<P><b>CVP Support</b><br/>CVP-NA-1: True</P>", html);
            // The media class in the heading comes from the format's MediaClass element.
            Assert.Contains("<P><b>Media Profile Support (Video)</b><br/>AVC_TS_NA_ISO</P>", html);
        }

        [Fact]
        public void LpttProfileShowsLinkProtectionAndMediaProfiles()
        {
            string html;
            IDeviceProfileParser parser = Parse(
                "<DeviceProfileInstance><DeviceClass>DMR</DeviceClass><DeviceLinkProtectionType>DTCPIP</DeviceLinkProtectionType>" +
                "<NetworkingOptions http11='true' persistantConnections='true' />" +
                "<LPInfo protectedVideo='true' stopVideo='true'><MediaProfileList>" +
                "<MediaProfileObject MediaType='VIDEO' Profile='DTCP_AVC_TS_NA_ISO' /><MediaProfileObject MediaType='AUDIO' Profile='DTCP_MP3' />" +
                "</MediaProfileList></LPInfo></DeviceProfileInstance>", out html);
            Assert.Equal("DMR", parser.GetDeviceClass());
            Assert.Contains("<br/>HTTP/1.1: True<br/>Persistent Connections: True</P>", html);
            Assert.Contains("<br/>Device Link Protection Type: DTCPIP<br/>Protected Images: False<br/>Protected Audio: False<br/>Protected Video: True", html);
            // A media type with no profiles still gets its group, showing (none).
            Assert.Contains("<P><b>Media Profiles (Image)</b><br/>(none)</P>", html);
            Assert.Contains("<P><b>Media Profiles (Audio)</b><br/>DTCP_MP3</P>", html);
            Assert.Contains("<P><b>Media Profiles (Video)</b><br/>DTCP_AVC_TS_NA_ISO</P>", html);
        }

        [Fact]
        public void McvtProfileShowsItsSettingsGrouped()
        {
            string html;
            IDeviceProfileParser parser = Parse(
                "<MCVTDeviceProfile DeviceClass='DMS'><Vendor>A &amp; B</Vendor>" +
                "<Transport http='true'><Seek>byte</Seek></Transport></MCVTDeviceProfile>", out html);
            Assert.Equal("DMS", parser.GetDeviceClass());
            // The device class paragraph must directly follow the heading, with no whitespace
            // between them.
            Assert.Contains("<H3>DEVICE PROFILE</H3></strong></P><P>Device Class: DMS</P>", html);
            Assert.Contains("<P><b>Transport</b><br/>http: true<br/>Seek: byte</P>", html);
            // The Vendor value becomes A & B once the XML is parsed and is encoded back to &amp;
            // in the HTML.
            Assert.Contains("<P><b>Settings</b><br/>Vendor: A &amp; B</P>", html);
        }

        [Fact]
        public void SummaryTableColumnsFollowTheDeviceClass()
        {
            Assert.Contains("<th>Profile</th><th>Http</th><th>Trans</th>", MethodResult.BuildSummaryTableHead("DMS"));
            Assert.Contains("<th>Seek-Ctrl Byte</th>", MethodResult.BuildSummaryTableHead("DMR"));
            Assert.Contains("<th>Profile</th><th>Play</th><th>Stop</th><th>Pause/Release-Stall</th>", MethodResult.BuildSummaryTableHead("DMP"));
            // DMS headers contain none of the Play columns that DMR and the default list carry, so
            // the DMS list is the one chosen.
            Assert.DoesNotContain("Play", MethodResult.BuildSummaryTableHead("DMS"));
        }
    }
}
