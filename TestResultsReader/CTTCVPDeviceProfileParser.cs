/*
 * Turns a device profile XML node that carries CVP data into an HTML fragment for the results
 * viewer, and reports the profile's device class as text. The constructor loads a DeviceProfile
 * once from the node's markup and keeps it. GetDeviceProfileHTML and GetDeviceClass both read that
 * stored object and return null when none was loaded. ConstructHTML walks the profile section by
 * section in a fixed order and appends markup to one StringBuilder. It relies on MediaFormats for
 * the per-media-class format lists, and on GroupStart, Entry and GroupEnd for the repeated
 * heading, line and paragraph-end shapes.
 */
using System.Linq;
using System.Text;

namespace TestResultsReader
{
    internal class CTTCVPDeviceProfileParser : IDeviceProfileParser
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; null here is the signal that both
        /// public getters check before touching the profile.
        /// </summary>
        private DeviceProfile _deviceProfile = null;

        public CTTCVPDeviceProfileParser(System.Xml.XmlNode aXmlNode)
        {
            // OuterXml includes the node's own start and end tags as well as its children, so
            // LoadDeviceProfile receives a complete element. A null node throws
            // NullReferenceException here, before any profile is stored.
            _deviceProfile = DeviceProfile.LoadDeviceProfile(aXmlNode.OuterXml);
        }

        public string GetDeviceProfileHTML()
        {
            // Returns null rather than an empty string when loading produced no profile, so
            // callers must handle null; the factory's fallback parser returns "" instead.
            if (_deviceProfile == null) { return null; }
            return ConstructHTML(_deviceProfile);
        }

        public string GetDeviceClass()
        {
            if (_deviceProfile == null) { return null; }
            // The text is the ToString of the profile's DeviceClass value, the same text
            // ConstructHTML prints in its first paragraph.
            return _deviceProfile.DeviceClass.ToString();
        }

        /// <summary>
        /// Builds the fragment in a fixed order: device class, CVP support, region, media type and
        /// collection, and media profile category. Then come the networking, HTTP, transport, play
        /// mode, service and content-management options, and finally the image, audio and video
        /// format lists. Every value is shown through its ToString text. Every nested section of
        /// the profile is dereferenced directly, so all of them must be non-null or a
        /// NullReferenceException is thrown partway through the build.
        /// </summary>
        private static string ConstructHTML(DeviceProfile deviceProfile)
        {
            StringBuilder sb = new StringBuilder();

            // This opening paragraph tag is closed only by the final "</P>" appended after the
            // media format lists, so the two must be added or removed together.
            sb.Append("<P>");
            sb.Append("<hr/>");
            sb.Append("<br/><P><strong><H3>DEVICE PROFILE</H3></strong></P>");
            sb.Append("<P>DeviceClass: ");
            sb.Append(deviceProfile.DeviceClass.ToString());
            sb.Append("</P>\r\n");

            // CVP - Basic
            sb.Append(GroupStart("CVP Support"));
            sb.Append(Entry("CVP-NA-1", deviceProfile.CvpProfileCategory.CvpNaSupport.ToString()));
            sb.Append(GroupEnd());

            //Region
            sb.Append("<P><b>Region</b>");
            // Hand-written sections like this one emit the same "<P><b>name</b>" start,
            // "<br/>label: value" lines and "</P>\r\n" end that GroupStart, Entry and GroupEnd
            // produce, so a section can switch between the two styles without changing the output.
            sb.Append("<br/>European: ");
            sb.Append(deviceProfile.Region.European.ToString());
            sb.Append("<br/>NorthAmerican: ");
            sb.Append(deviceProfile.Region.NorthAmerican.ToString());
            sb.Append("<br/>Korean: ");
            sb.Append(deviceProfile.Region.Korean.ToString());
            sb.Append("<br/>Japanese: ");
            sb.Append(deviceProfile.Region.Japanese.ToString());
            sb.Append("</P>\r\n");

            //Media Type
            sb.Append("<P><b>MediaType</b>");
            sb.Append("<br/>AudioSupport: ");
            sb.Append(deviceProfile.MediaType.AudioSupport.ToString());
            sb.Append("<br/>ImageSupport: ");
            sb.Append(deviceProfile.MediaType.ImageSupport.ToString());
            sb.Append("<br/>VideoSupport: ");
            sb.Append(deviceProfile.MediaType.VideoSupport.ToString());
            sb.Append("</P>\r\n");

            //Media Collection
            sb.Append("<P><b>Media Collection</b>");
            sb.Append("<br/>DIDL-S: ");
            sb.Append(deviceProfile.MediaCollection.DIDLS.ToString());
            sb.Append("<br/>DIDL-V: ");
            sb.Append(deviceProfile.MediaCollection.DIDLV.ToString());

            sb.Append("</P>\r\n");

            //Media Profile Category
                sb.Append("<P><b>Media Profile Category</b>");

                sb.Append("<br/>Home Network: ");
                sb.Append(deviceProfile.MediaProfileCategory.HomeNetworkDeviceMediaSupport.ToString());

                sb.Append("<br/>Mobile Network: ");
                sb.Append(deviceProfile.MediaProfileCategory.MobileNetworkDeviceMediaSupport.ToString());

                sb.Append("</P>\r\n");

            sb.Append("<P><b>NetworkingAndConnectivity</b>");

            sb.Append("<br/>BlueTooth: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.Bluetooth.ToString());

            sb.Append("<br/>WAP 802.3: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.WAP8023.ToString());

            sb.Append("<br/>WAP 802.11: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.WAP80211.ToString());

            sb.Append("<br/>Embedded DHCP: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.EmbeddedDHCP.ToString());

            sb.Append("<br/>Mulitple Network Interface Support: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.MultipleNetworkInterfacesSupport.ToString());

            sb.Append("<br/>Same UDN with Multiple Interface Support: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.SameUDNwithMultipleInterfaceSupport.ToString());

            sb.Append("<br/>Subscribing to Events: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.SubscribingEvents.ToString());

            sb.Append("</P>\r\n");

            sb.Append("<P><b>Client HTTP</b>");

            sb.Append("<br/>HTTP/1.0: ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.HTTP10.ToString());

            sb.Append("<br/>HTTP/1.1: ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.HTTP11.ToString());

            sb.Append("<br/>Persistent Connections: ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.PersistentConnections.ToString());

            sb.Append("<br/>Pipelining ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.Pipelining.ToString());

            sb.Append("</P>\r\n");

            sb.Append("<P><b>Media Transport</b>");

            sb.Append("<br/>RTP: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.RTP.ToString());

            sb.Append("<br/>HTTP: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.HTTP.ToString());

            sb.Append("<br/>Streaming: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.Streaming.ToString());

            sb.Append("<br/>Interactive: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.Interactive.ToString());

            sb.Append("<br/>Background: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.Background.ToString());

            sb.Append("</P>\r\n");

            // Play Mode General

            sb.Append(GroupStart("Play Modes: General"));
            // Entry builds each line from the label and the value text; for example, a value whose
            // ToString is "True" yields "<br/>Toggle Hold: True".
            sb.Append(Entry("Toggle Hold", deviceProfile.DeviceOptions.PlayModeGeneral.ToggleHold.ToString()));
            sb.Append(Entry("Play Container Uri", deviceProfile.DeviceOptions.PlayModeGeneral.PlayContainerUri.ToString()));
            sb.Append(Entry("Play Single Uri", deviceProfile.DeviceOptions.PlayModeGeneral.PlaySingleURI.ToString()));
            sb.Append(Entry("Set Next Media Item", deviceProfile.DeviceOptions.PlayModeGeneral.SetNextMediaItem.ToString()));
            sb.Append(Entry("Broadcast Media", deviceProfile.DeviceOptions.PlayModeGeneral.BroadcastMedia.ToString()));
            sb.Append(GroupEnd());

            // Play Mode Image

            sb.Append(GroupStart("Play Modes: Image"));
            sb.Append(Entry("Seek", deviceProfile.DeviceOptions.PlayModeImage.Seek.ToString()));
            sb.Append(Entry("Seek Byte-based", deviceProfile.DeviceOptions.PlayModeImage.SeekByteBased.ToString()));
            sb.Append(GroupEnd());

            // Play Mode Audio

            sb.Append(GroupStart("Play Modes: Audio"));
            // The audio and AV play modes list the same fourteen labels in the same order, each
            // read from its own PlayModeAudio or PlayModeAv section, so the two groups read side
            // by side.
            sb.Append(Entry("Stop", deviceProfile.DeviceOptions.PlayModeAudio.Stop.ToString()));
            sb.Append(Entry("Pause", deviceProfile.DeviceOptions.PlayModeAudio.Pause.ToString()));
            sb.Append(Entry("Play Speed", deviceProfile.DeviceOptions.PlayModeAudio.PlaySpeed.ToString()));
            sb.Append(Entry("Play Speed Renderer", deviceProfile.DeviceOptions.PlayModeAudio.PlaySpeedRenderer.ToString()));
            sb.Append(Entry("Fast Forward Scan", deviceProfile.DeviceOptions.PlayModeAudio.PlaySpeedFastForwardScan.ToString()));
            sb.Append(Entry("Slow Forward Scan", deviceProfile.DeviceOptions.PlayModeAudio.PlaySpeedSlowForwardScan.ToString()));
            sb.Append(Entry("Fast Backward Scan", deviceProfile.DeviceOptions.PlayModeAudio.PlaySpeedFastBackwardScan.ToString()));
            sb.Append(Entry("Slow Backward Scan", deviceProfile.DeviceOptions.PlayModeAudio.PlaySpeedSlowBackwardScan.ToString()));
            sb.Append(Entry("Seek", deviceProfile.DeviceOptions.PlayModeAudio.Seek.ToString()));
            sb.Append(Entry("Seek Byte-based", deviceProfile.DeviceOptions.PlayModeAudio.SeekByteBased.ToString()));
            sb.Append(Entry("Seek Time-based", deviceProfile.DeviceOptions.PlayModeAudio.SeekTimeBased.ToString()));
            sb.Append(Entry("Connection Stalling", deviceProfile.DeviceOptions.PlayModeAudio.ConnectionStalling.ToString()));
            sb.Append(Entry("Controller byte-seek", deviceProfile.DeviceOptions.PlayModeAudio.ControllerByteSeek.ToString()));
            sb.Append(Entry("Controller time-seek", deviceProfile.DeviceOptions.PlayModeAudio.ControllerTimeSeek.ToString()));
            sb.Append(GroupEnd());

            // Play Mode AV

            sb.Append(GroupStart("Play Modes: AV"));
            sb.Append(Entry("Stop", deviceProfile.DeviceOptions.PlayModeAv.Stop.ToString()));
            sb.Append(Entry("Pause", deviceProfile.DeviceOptions.PlayModeAv.Pause.ToString()));
            sb.Append(Entry("Play Speed", deviceProfile.DeviceOptions.PlayModeAv.PlaySpeed.ToString()));
            sb.Append(Entry("Play Speed Renderer", deviceProfile.DeviceOptions.PlayModeAv.PlaySpeedRenderer.ToString()));
            sb.Append(Entry("Fast Forward Scan", deviceProfile.DeviceOptions.PlayModeAv.PlaySpeedFastForwardScan.ToString()));
            sb.Append(Entry("Slow Forward Scan", deviceProfile.DeviceOptions.PlayModeAv.PlaySpeedSlowForwardScan.ToString()));
            sb.Append(Entry("Fast Backward Scan", deviceProfile.DeviceOptions.PlayModeAv.PlaySpeedFastBackwardScan.ToString()));
            sb.Append(Entry("Slow Backward Scan", deviceProfile.DeviceOptions.PlayModeAv.PlaySpeedSlowBackwardScan.ToString()));
            sb.Append(Entry("Seek", deviceProfile.DeviceOptions.PlayModeAv.Seek.ToString()));
            sb.Append(Entry("Seek Byte-based", deviceProfile.DeviceOptions.PlayModeAv.SeekByteBased.ToString()));
            sb.Append(Entry("Seek Time-based", deviceProfile.DeviceOptions.PlayModeAv.SeekTimeBased.ToString()));
            sb.Append(Entry("Connection Stalling", deviceProfile.DeviceOptions.PlayModeAv.ConnectionStalling.ToString()));
            sb.Append(Entry("Controller byte-seek", deviceProfile.DeviceOptions.PlayModeAv.ControllerByteSeek.ToString()));
            sb.Append(Entry("Controller time-seek", deviceProfile.DeviceOptions.PlayModeAv.ControllerTimeSeek.ToString()));
            sb.Append(GroupEnd());

            sb.Append("<P><b>Services</b>");

            sb.Append("<br/>ConnectionManager: ");
            sb.Append(deviceProfile.DeviceOptions.Services.ConnectionManager.ToString());

            sb.Append("<br/>ContentDirectory: ");
            sb.Append(deviceProfile.DeviceOptions.Services.ContentDirectory.ToString());

            sb.Append("<br/>AVTransport: ");
            sb.Append(deviceProfile.DeviceOptions.Services.AVTransport.ToString());

            sb.Append("<br/>PrintBasic: ");
            sb.Append(deviceProfile.DeviceOptions.Services.PrintBasic.ToString());

            sb.Append("<br/>PrintEnhanced: ");
            sb.Append(deviceProfile.DeviceOptions.Services.PrintEnhanced.ToString());

            sb.Append("<br/>RenderingControl: ");
            sb.Append(deviceProfile.DeviceOptions.Services.RenderingControl.ToString());

            sb.Append("</P>\r\n");

            sb.Append("<P><b>Basic Connection Management</b>");

            sb.Append("<br/>Support Basic Connection Management: ");
            sb.Append(deviceProfile.DeviceOptions.BasicConnectionManagement.SupportBasicConnectionManagement.ToString());

            sb.Append("</P>\r\n");

            sb.Append("<P><b>Optional Content Management</b>");

            sb.Append("<br/>Support Optional Content Managment: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.SupportOptionalContentManagement.ToString());

            sb.Append("<br/>Upload Content: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.UploadContent.ToString());

            sb.Append("<br/>Create Child Containers: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.CreateChildContainers.ToString());

            sb.Append("<br/>Destroy Item: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.DestroyItem.ToString());

            sb.Append("</P>\r\n");

            sb.Append("<P><b>Upload</b>");
            sb.Append("<br/>Upload Any Container: ");
            sb.Append(deviceProfile.DeviceOptions.Upload.UploadAnyContainer.ToString());
            // Entry supplies only a "<br/>label: value" line, so it fits between the hand-written
            // "<P><b>Upload</b>" start and the "</P>\r\n" end of this paragraph.
            sb.Append(Entry("Resume Content transfer", deviceProfile.DeviceOptions.Upload.ResumeContentTransfer.ToString()));
            sb.Append("</P>\r\n");

            //Media Profile Support
            sb.Append(GroupStart("Media Profile Support (Image)"));
            // Each media class gets its own group. MediaFormats returns "<br/>(none)" when no
            // selected format of that class exists, so a group never shows just its heading.
            sb.Append(MediaFormats(deviceProfile, "image"));
            sb.Append(GroupEnd());

            //Media Profile Support
            sb.Append(GroupStart("Media Profile Support (Audio)"));
            sb.Append(MediaFormats(deviceProfile, "audio"));
            sb.Append(GroupEnd());

            //Media Profile Support
            sb.Append(GroupStart("Media Profile Support (Video)"));
            sb.Append(MediaFormats(deviceProfile, "video"));
            sb.Append(GroupEnd());

            // Closes the paragraph opened at the start of this method, after every section has
            // been appended.
            sb.Append("</P>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns one "&lt;br/&gt;name" line per selected format whose MediaClass matches
        /// aMediaClass, in the order MediaProfileSupport enumerates them. When nothing matches, it
        /// returns a single "&lt;br/&gt;(none)" line. For example, given entries {Image "X"
        /// selected, Image "Y" not selected, Audio "Z" selected} and aMediaClass "image", the
        /// result is "&lt;br/&gt;X".
        /// </summary>
        private static string MediaFormats(DeviceProfile aProfile, string aMediaClass)
        {
            StringBuilder sb = new StringBuilder();
            
            // The match ignores case because both sides are upper-cased with the invariant
            // culture, so "image" matches a MediaClass of "Image" or "IMAGE". Entries whose
            // IsSelected is false are dropped even when their class matches. ToList copies the
            // collection so that FindAll, a List method, can be used. MediaClass is upper-cased
            // before IsSelected is checked, so every entry needs a non-null MediaClass.
            var lFormats = aProfile.DeviceOptions.MediaProfileSupport.ToList().FindAll(aMediaFormat => aMediaFormat.MediaClass.ToUpperInvariant() == aMediaClass.ToUpperInvariant() && aMediaFormat.IsSelected);
            // An empty result gets a single placeholder line, and the loop below then adds
            // nothing.
            if (lFormats.Count == 0)
                sb.Append("<br/>(none)");
            
            foreach(var lFormat in lFormats)
                sb.Append("<br/>" + lFormat.Name.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// GroupStart and GroupEnd bracket one bold-titled paragraph. Each GroupStart in
        /// ConstructHTML is followed by its GroupEnd, and the Entry lines between them land inside
        /// that paragraph.
        /// </summary>
        private static string GroupStart(string aGroupName)
        {
            return "<P><b>" + aGroupName + "</b>";
        }

        private static string GroupEnd()
        {
            return "</P>\r\n";
        }

        /// <summary>
        /// Joins the label and value as "&lt;br/&gt;label: value"; for example, Entry("Seek",
        /// "False") gives "&lt;br/&gt;Seek: False".
        /// </summary>
        private static string Entry(string aEntryName, string aEntryValue)
        {
            return "<br/>" + aEntryName + ": " + aEntryValue;
        }
    }
}
