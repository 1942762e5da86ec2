/*
 * Turns a device profile XML node into an HTML fragment that summarizes the device's declared
 * capabilities, behind the IDeviceProfileParser interface. The constructor passes the node's outer
 * XML to DeviceProfileInstance.LoadDeviceProfile and keeps both the raw node and the loaded
 * instance. Both public methods return null when loading produced no instance. ConstructHTML
 * writes a heading and the device class, then a fixed series of groups, each opened by GroupStart,
 * filled with Entry lines of name and value, and closed by GroupEnd, with media profiles listed
 * separately for each media type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace TestResultsReader
{
    class LPTTDeviceProfileParser : IDeviceProfileParser
    {
        /// <summary>
        /// Raw profile node, kept so LpttBaselinePersistantConnectionExistsAndSet can read an
        /// attribute straight from the XML as well as from the loaded instance.
        /// </summary>
        XmlNode _profileNode;
        DeviceProfileInstance _deviceProfileInstance;

        public LPTTDeviceProfileParser(XmlNode aProfileNode)
        {
            _profileNode = aProfileNode;

            // The constructor does not check the result, so if LoadDeviceProfile returns null the
            // parser is still created and its public methods return null.
            _deviceProfileInstance = DeviceProfileInstance.LoadDeviceProfile(aProfileNode.OuterXml);
        }
        public string GetDeviceProfileHTML()
        {
            if (_deviceProfileInstance == null)
                return null;

            return ConstructHTML();
        }

        public string GetDeviceClass()
        {
            if (_deviceProfileInstance == null)
                return null;

            // This is the same text that ConstructHTML places under the DEVICE PROFILE heading.
            return _deviceProfileInstance.DeviceClass.ToString();
        }

        /// <summary>
        /// Returns true only when the root element is DeviceProfileInstance, it has a
        /// NetworkingOptions child with a persistantConnections attribute, and the first such
        /// attribute's text equals true ignoring case; for example "True" gives true, while "1" or
        /// a missing attribute gives false.
        /// </summary>
        bool LpttBaselinePersistantConnectionExistsAndSet()
        {
            XmlDocument doc = new XmlDocument();
            // The node is copied into its own document so that the absolute XPath below starts
            // from this profile, not from the root of the node's original owner document.
            doc.LoadXml(_profileNode.OuterXml);
            XmlNodeList connectionElementNode = doc.SelectNodes("/DeviceProfileInstance/NetworkingOptions[@persistantConnections]");

            if (connectionElementNode != null && connectionElementNode.Count > 0)
            {
                return connectionElementNode[0].Attributes["persistantConnections"].InnerText.Equals("true", StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        /// <summary>
        /// Expects _deviceProfileInstance to be non-null, which GetDeviceProfileHTML checks before
        /// calling this. The groups are emitted in a fixed order, and each GroupStart is paired
        /// with a GroupEnd so the paragraph tags stay balanced.
        /// </summary>
        string ConstructHTML()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<P>");

            sb.Append("<hr/>");
            sb.Append("<br/><P><strong><H3>DEVICE PROFILE</H3></strong></P>");
            sb.Append("<P>Device Class: ");
            sb.Append(_deviceProfileInstance.DeviceClass.ToString());
            sb.Append("</P>\r\n");

            sb.Append(GroupStart("CVP Support"));
            sb.Append(Entry("CVP-NA-1", _deviceProfileInstance.IsCVPNA1Profile.ToString()));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Networking And Connectivity"));
            sb.Append(Entry("WAP 802.3", _deviceProfileInstance.NetworkingOptions.ethernet8023.ToString()));
            sb.Append(Entry("WAP 802.11", _deviceProfileInstance.NetworkingOptions.ethernet80211.ToString()));
            sb.Append(Entry("HTTP/1.0", _deviceProfileInstance.NetworkingOptions.http10.ToString()));
            sb.Append(Entry("HTTP/1.1", _deviceProfileInstance.NetworkingOptions.http11.ToString()));

            // The entry reads True if either the raw XML attribute or the loaded
            // persistentConnections flag is set; note the spelling differs, persistant in the XML
            // attribute and persistent in the field.
            bool showPersistentConnections = LpttBaselinePersistantConnectionExistsAndSet() || _deviceProfileInstance.NetworkingOptions.persistentConnections;
            sb.Append(Entry("Persistent Connections", showPersistentConnections.ToString()));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Content Protection"));
            sb.Append(Entry("Device Link Protection Type", _deviceProfileInstance.DeviceLinkProtectionType.ToString()));
            sb.Append(Entry("Protected Images", _deviceProfileInstance.LPInfo.protectedImages.ToString()));
            sb.Append(Entry("Protected Audio", _deviceProfileInstance.LPInfo.protectedAudio.ToString()));
            sb.Append(Entry("Protected Video", _deviceProfileInstance.LPInfo.protectedVideo.ToString()));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Image Trick Modes"));
            sb.Append(Entry("Byte Based Seek (Network Domain)", _deviceProfileInstance.LPInfo.byteBasedSeekImageNetwork.ToString()));
            sb.Append(Entry("Byte Based Seek (Cleartext Domain)", _deviceProfileInstance.LPInfo.byteBasedSeekImageCleartext.ToString()));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Audio Trick Modes"));
            sb.Append(Entry("Stop", _deviceProfileInstance.LPInfo.stopAudio.ToString()));
            sb.Append(Entry("Pause", _deviceProfileInstance.LPInfo.pauseAudio.ToString()));
            sb.Append(Entry("Byte Based Seek (Network Domain)", _deviceProfileInstance.LPInfo.byteBasedSeekAudioNetwork.ToString()));
            sb.Append(Entry("Byte Based Seek (Cleartext Domain)", _deviceProfileInstance.LPInfo.byteBasedSeekAudioCleartext.ToString()));
            sb.Append(Entry("Time Based Seek", _deviceProfileInstance.LPInfo.timeBasedSeekAudio.ToString()));
            sb.Append(Entry("Fast Forward", _deviceProfileInstance.LPInfo.fastForwardAudio.ToString()));
            sb.Append(Entry("Slow Forward", _deviceProfileInstance.LPInfo.slowForwardAudio.ToString()));
            sb.Append(Entry("Fast Backward", _deviceProfileInstance.LPInfo.fastBackwardAudio.ToString()));
            sb.Append(Entry("Slow Backward", _deviceProfileInstance.LPInfo.slowBackwardAudio.ToString()));
            sb.Append(Entry("Connection Stalling", _deviceProfileInstance.LPInfo.connectionStallingAudio.ToString()));
            sb.Append(Entry("Play Speed", _deviceProfileInstance.LPInfo.playSpeedAudio.ToString()));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Video Trick Modes"));
            sb.Append(Entry("Stop", _deviceProfileInstance.LPInfo.stopVideo.ToString()));
            sb.Append(Entry("Pause", _deviceProfileInstance.LPInfo.pauseVideo.ToString()));
            sb.Append(Entry("Byte Based Seek (Network Domain)", _deviceProfileInstance.LPInfo.byteBasedSeekVideoNetwork.ToString()));
            sb.Append(Entry("Byte Based Seek (Cleartext Domain)", _deviceProfileInstance.LPInfo.byteBasedSeekVideoCleartext.ToString()));
            sb.Append(Entry("Time Based Seek", _deviceProfileInstance.LPInfo.timeBasedSeekVideo.ToString()));
            sb.Append(Entry("Fast Forward", _deviceProfileInstance.LPInfo.fastForwardVideo.ToString()));
            sb.Append(Entry("Slow Forward", _deviceProfileInstance.LPInfo.slowForwardVideo.ToString()));
            sb.Append(Entry("Fast Backward", _deviceProfileInstance.LPInfo.fastBackwardVideo.ToString()));
            sb.Append(Entry("Slow Backward", _deviceProfileInstance.LPInfo.slowBackwardVideo.ToString()));
            sb.Append(Entry("Connection Stalling", _deviceProfileInstance.LPInfo.connectionStallingVideo.ToString()));
            sb.Append(Entry("Play Speed", _deviceProfileInstance.LPInfo.playSpeedVideo.ToString()));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Media Profiles (Image)"));
            // MediaProfiles emits only line-broken profile names, so the surrounding GroupStart
            // and GroupEnd supply the paragraph around them.
            sb.Append(MediaProfiles(_deviceProfileInstance, MediaProfileObject.MEDIATYPE.IMAGE));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Media Profiles (Audio)"));
            sb.Append(MediaProfiles(_deviceProfileInstance, MediaProfileObject.MEDIATYPE.AUDIO));
            sb.Append(GroupEnd());

            sb.Append(GroupStart("Media Profiles (Video)"));
            sb.Append(MediaProfiles(_deviceProfileInstance, MediaProfileObject.MEDIATYPE.VIDEO));
            sb.Append(GroupEnd());

            sb.Append("</P>");

            return sb.ToString();
        }
		
		/// <summary>
		/// Keeps the media list entries whose MediaType matches, in list order, and writes one
		/// line-break-prefixed line with the ToString text of each profile; an empty match writes
		/// (none), so a group is never blank.
		/// </summary>
		private static string MediaProfiles(DeviceProfileInstance aProfile, MediaProfileObject.MEDIATYPE aMediaType)
		{
			StringBuilder sb = new StringBuilder();
            List<MediaProfileObject> lst = aProfile.LPInfo.MediaProfileList.FindAll(delegate(MediaProfileObject aMediaProfile)
                                                                                        { return (aMediaProfile.MediaType == aMediaType); });

			if (lst.Count == 0)
			{		
				sb.Append("<br/>(none)");
			}

            foreach (MediaProfileObject mp in lst)
            {
                sb.Append("<br/>" + mp.Profile.ToString());
            }
			
			return sb.ToString();
		}
		
        private static string GroupStart(string aGroupName)
        {
            // Leaves the paragraph open; the caller must append GroupEnd after the entries to
            // close it.
            return "<P><b>" + aGroupName + "</b>" ;  
        }
        
        private static string GroupEnd()
        {
            // The CRLF only separates groups in the HTML source and has no effect on how the page
            // renders.
            return "</P>\r\n";
        }

        private static string Entry(string aEntryName, string aEntryValue)
        {
            // Every entry begins with a line break, so even the first entry appears on its own
            // line below the bold group name.
            return "<br/>" + aEntryName + ": " + aEntryValue;  
        }

    }
}
