/*
 * Wraps one device-profile XML node as a DeviceProfile and turns it into either an HTML fragment
 * for a report or the device class as text. The constructor loads the profile once from the node's
 * full markup and keeps it in a read-only field. Both public methods only read that field, so they
 * can be called in any order and any number of times. When loading gives null, both return null
 * instead of building anything. The HTML comes from one static pass that writes a heading and the
 * device class, then one paragraph for each group of profile settings, made of label and value
 * pairs separated by line breaks.
 */
using System;
using System.Text; 
using System.Xml;  
namespace TestResultsReader
{
    /// <summary>
    /// Each instance holds exactly one profile, fixed at construction, and keeps no other state.
    /// </summary>
    class CTTDeviceProfileParser : IDeviceProfileParser
    {
        /// <summary>
        /// Set only in the constructor and may be null when the loader returns null, which is why
        /// each public method checks it before use.
        /// </summary>
        readonly DeviceProfile _deviceProfile;

        /// <summary>
        /// OuterXml passes the node's own element with its tags, attributes and children, not just
        /// its inner content, so the loader sees the root element itself. A null node throws
        /// NullReferenceException here before any loading happens.
        /// </summary>
        public CTTDeviceProfileParser(XmlNode aXmlNode)
        {
            _deviceProfile = DeviceProfile.LoadDeviceProfile(aXmlNode.OuterXml);
        }

        /// <summary>
        /// Returns null rather than an empty string when no profile was loaded, so a caller can
        /// tell "no profile" apart from an empty fragment.
        /// </summary>
        public string GetDeviceProfileHTML()
        {
            return _deviceProfile == null ? null : ConstructHTML(_deviceProfile);
        }
        
        /// <summary>
        /// Gives the same DeviceClass text that ConstructHTML writes at the top of the fragment, so
        /// the report and this value always agree.
        /// </summary>
        public string GetDeviceClass()
        {
            return _deviceProfile == null ? null : _deviceProfile.DeviceClass.ToString();
        }

        /// <summary>
        /// The order of the Append calls is the order of the report, so moving a label and value
        /// pair moves it in the output. Every nested group (Region, MediaType, MediaCollection,
        /// MediaProfileCategory, DeviceOptions and its parts) is dereferenced without a null check,
        /// so the method expects all of them to be present on the loaded profile.
        /// </summary>
        private static string ConstructHTML(DeviceProfile deviceProfile)
        {
            StringBuilder sb = new StringBuilder();

            // This paragraph stays open until the last append before the return and encloses every
            // section written below.
            sb.Append("<P>");
            sb.Append("<hr/>");

            sb.Append("<br/><P><strong><H3>DEVICE PROFILE</H3></strong></P>");

            sb.Append("<P>DeviceClass: " );
            sb.Append(deviceProfile.DeviceClass.ToString());
            // The CR LF after each closing tag only breaks lines in the HTML source for
            // readability; a browser does not render it.
            sb.Append("</P>\r\n");

            #region Region
            sb.Append("<P><b>Region</b>");
            sb.Append("<br/>European: ");          
            // Whether ToString is called explicitly, as here, or Append picks an overload, as in
            // the later sections, the value's default text form is written; for a bool member that
            // is True or False.
            sb.Append(deviceProfile.Region.European.ToString());
            sb.Append("<br/>NorthAmerican: ");
            sb.Append(deviceProfile.Region.NorthAmerican.ToString());
            sb.Append("<br/>Korean: ");
            sb.Append(deviceProfile.Region.Korean.ToString());
            sb.Append("<br/>Japanese: ");
            sb.Append(deviceProfile.Region.Japanese.ToString());
            
            sb.Append("</P>\r\n");
            #endregion
            #region MediaType
            sb.Append("<P><b>MediaType</b>");
            sb.Append("<br/>AudioSupport: ");
            sb.Append(deviceProfile.MediaType.AudioSupport.ToString());
            sb.Append("<br/>ImageSupport: ");
            sb.Append(deviceProfile.MediaType.ImageSupport.ToString());
            sb.Append("<br/>VideoSupport: ");
            sb.Append(deviceProfile.MediaType.VideoSupport.ToString());
            sb.Append("</P>\r\n");
            #endregion
            #region MediaCollection
            sb.Append("<P><b>Media Collection</b>");
            sb.Append("<br/>DIDL-S: ");
            sb.Append(deviceProfile.MediaCollection.DIDLS.ToString());
            sb.Append("<br/>DIDL-V: ");
            sb.Append(deviceProfile.MediaCollection.DIDLV.ToString());
            sb.Append("</P>\r\n");
            #endregion
            #region MediaProfileCategory
            sb.Append("<P><b>Media Profile Category</b>");
            sb.Append("<br/>Home Network: ");
            // These values are appended without ToString; if they are strings, a null one adds
            // nothing, so the label is followed directly by the next line break, unlike the RUI
            // entries further down that go through ValueOrNone.
            sb.Append(deviceProfile.MediaProfileCategory.HomeNetworkDeviceMediaSupport);
            sb.Append("<br/>Mobile Network: ");
            sb.Append(deviceProfile.MediaProfileCategory.MobileNetworkDeviceMediaSupport);
            sb.Append("</P>\r\n");
            #endregion
            #region DLNADeviceOptions
	
            // DeviceOptions is split into one paragraph for each of its sub-objects, each headed
            // by a bold title, starting with networking and connectivity.
            sb.Append("<P><b>NetworkingAndConnectivity</b>");
            sb.Append("<br/>BlueTooth: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.Bluetooth);
            sb.Append("<br/>WAP 802.3: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.WAP8023);
            sb.Append("<br/>WAP 802.11: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.WAP80211);
            sb.Append("<br/>Embedded DHCP: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.EmbeddedDHCP);
            sb.Append("<br/>Mulitple Network Interface Support: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.MultipleNetworkInterfacesSupport);
            sb.Append("<br/>Same UDN with Multiple Interface Support: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.SameUDNwithMultipleInterfaceSupport);
            sb.Append("<br/>Subscribing to Events: ");
            sb.Append(deviceProfile.DeviceOptions.NetworkingAndConnectivity.SubscribingEvents);
            sb.Append("</P>\r\n");
           
            // HTTP version and connection features the device supports as a client, each shown as
            // its stored value.
            sb.Append("<P><b>Client HTTP</b>");
            sb.Append("<br/>HTTP/1.0: ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.HTTP10);
            sb.Append("<br/>HTTP/1.1: ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.HTTP11);
            sb.Append("<br/>Persistent Connections: ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.PersistentConnections);
            sb.Append("<br/>Pipelining ");
            sb.Append(deviceProfile.DeviceOptions.ClientHTTP.Pipelining);
            sb.Append("</P>\r\n");
            
            sb.Append("<P><b>Media Transport</b>");
            sb.Append("<br/>RTP: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.RTP);
            sb.Append("<br/>HTTP: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.HTTP);
            sb.Append("<br/>Streaming: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.Streaming);
            sb.Append("<br/>Interactive: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.Interactive);
            sb.Append("<br/>Background: ");
            sb.Append(deviceProfile.DeviceOptions.MediaTransport.Background);
            sb.Append("</P>\r\n");
         
            // The longest group, listing each play-mode flag, including the separate seek and
            // play-speed variants, in one paragraph.
            sb.Append("<P><b>PlayModes</b>");
            sb.Append("<br/>Pause: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.Pause);
            sb.Append("<br/>Seek: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.Seek);
            sb.Append("<br/>Seek Byte Based: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.SeekByteBased);
            sb.Append("<br/>Seek Time Based: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.SeekTimeBased);
            sb.Append("<br/>PlaySpeed: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlaySpeed);
            sb.Append("<br/>Speed Fast Forward Scan: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlaySpeedFastForwardScan);
            sb.Append("<br/>Speed Slow Forward Scan: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlaySpeedSlowForwardScan);
            sb.Append("<br/>Speed Fast Backward Scan: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlaySpeedFastBackwardScan);
            sb.Append("<br/>Speed Slow Backward Scan: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlaySpeedSlowBackwardScan);
            sb.Append("<br/>ToggleHold: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.ToggleHold);
            sb.Append("<br/>Play Container Uri: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlayContainerUri);
            sb.Append("<br/>Play Single Uri: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlaySingleURI);
            sb.Append("<br/>Set Next Media Item: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.SetNextMediaItem);
            sb.Append("<br/>Connection Stalling: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.ConnectionStalling);
            sb.Append("<br/>Controller Byte Seek: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.ControllerByteSeek);
            sb.Append("<br/>Controller Time Seek: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.ControllerTimeSeek);
            sb.Append("<br />Playspeed Renderer: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.PlaySpeedRenderer);
            sb.Append("<br/>Broadcast Media: ");
            sb.Append(deviceProfile.DeviceOptions.PlayModes.BroadcastMedia);
            sb.Append("</P>\r\n");
        
            // One entry for each service the profile records, in a fixed order that does not
            // depend on which ones are supported.
            sb.Append("<P><b>Services</b>");
            sb.Append("<br/>ConnectionManager: ");
            sb.Append(deviceProfile.DeviceOptions.Services.ConnectionManager);
            sb.Append("<br/>ContentDirectory: ");
            sb.Append(deviceProfile.DeviceOptions.Services.ContentDirectory);
            sb.Append("<br/>AVTransport: ");
            sb.Append(deviceProfile.DeviceOptions.Services.AVTransport);
            sb.Append("<br/>PrintBasic: ");
            sb.Append(deviceProfile.DeviceOptions.Services.PrintBasic);
            sb.Append("<br/>PrintEnhanced: ");
            sb.Append(deviceProfile.DeviceOptions.Services.PrintEnhanced);
            sb.Append("<br/>RenderingControl: ");
            sb.Append(deviceProfile.DeviceOptions.Services.RenderingControl);
            sb.Append("</P>\r\n");
        
            sb.Append("<P><b>Basic Connection Management</b>");
            sb.Append("<br/>Support Basic Connection Management: ");
            sb.Append(deviceProfile.DeviceOptions.BasicConnectionManagement.SupportBasicConnectionManagement);
            sb.Append("</P>\r\n");
        
            sb.Append("<P><b>Optional Content Management</b>");
            sb.Append("<br/>Support Optional Content Managment: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.SupportOptionalContentManagement);
            sb.Append("<br/>Upload Content: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.UploadContent);
            sb.Append("<br/>Create Child Containers: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.CreateChildContainers);
            sb.Append("<br/>Destroy Item: ");
            sb.Append(deviceProfile.DeviceOptions.OptionalContentManagement.DestroyItem);
            sb.Append("</P>\r\n");
           
            sb.Append("<P><b>Upload</b>");
            sb.Append("<br/>Upload Any Container: ");
            sb.Append(deviceProfile.DeviceOptions.Upload.UploadAnyContainer);
            sb.Append("</P>\r\n");
        
            // Only these two entries go through ValueOrNone, so a missing host device class or
            // remote UI type shows as (none) rather than an empty gap after its label.
            sb.Append("<P><b>DLNA RUI Capabilities</b>");
            sb.Append("<br />Host Device: ");
            sb.Append(ValueOrNone(deviceProfile.DeviceOptions.RemoteUiOptions.HostDeviceClass));
            sb.Append("<br />Remote UI type: ");
            sb.Append(ValueOrNone(deviceProfile.DeviceOptions.RemoteUiOptions.RemoteUiType));
            sb.Append("</P>\r\n");
            #endregion DLNADeviceOptions

            // Closes the paragraph opened first in this method, after every section has been
            // written.
            sb.Append("</P>");
            
            return sb.ToString();
        }

        /// <summary>
        /// Treats null, empty and whitespace-only text alike: null, "" or "   " all give (none).
        /// Any other value, such as a UI type name, is returned unchanged, including any leading or
        /// trailing spaces it has.
        /// </summary>
        private static string ValueOrNone(string aEntry)
        {
            return string.IsNullOrWhiteSpace(aEntry) ? "(none)" : aEntry;
        }
    }
}
