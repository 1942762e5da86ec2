/*
 * Maps an LPTT device profile onto classes that XmlSerializer fills from XML. The root holds the
 * device class, the link protection type and two nested option sets: networking flags, and LP
 * capability flags that also carry the media profile list. Flags are read from XML attributes and
 * the rest from child elements. LoadDeviceProfile deserializes a string and reports failures in a
 * message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace TestResultsReader
{
    /// <summary>
    /// The LPTT device profile that a test run holds as its DeviceProfileInstance element.
    /// </summary>
    [Serializable()]
    public class DeviceProfileInstance
    {
        /// <summary>
        /// These initializers supply the value used when an element is absent, since the serializer
        /// only overwrites fields whose elements appear.
        /// </summary>
        public DeviceClass DeviceClass = DeviceClass.None;
        public bool IsCVPNA1Profile;
        public LinkProtectionType DeviceLinkProtectionType = LinkProtectionType.NONE;
        /// <summary>
        /// Created up front so that the nested objects are not null when the XML omits their
        /// elements.
        /// </summary>
        public NetworkingOptions NetworkingOptions = new NetworkingOptions();
        public LPInfo LPInfo = new LPInfo();

        public static DeviceProfileInstance LoadDeviceProfile(string deviceProfileString)
        {
            try
            {
                using (StringReader reader = new StringReader(deviceProfileString))
                {
                    // `as` yields null instead of throwing if the result is of another type.
                    return new XmlSerializer(typeof(DeviceProfileInstance)).Deserialize(reader) as DeviceProfileInstance;
                }
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer wraps the underlying XML error in InvalidOperationException, so
                // the inner message is appended to show its cause.
                MessageBox.Show(ex.Message + (ex.InnerException == null ? "" : " " + ex.InnerException.Message));
                // Callers get null on failure and must check for it.
                return null;
            }
        }
    }

    [Serializable()]
    public class NetworkingOptions
    {
        /// <summary>
        /// Each flag maps to an attribute of the same name, for example &lt;NetworkingOptions
        /// http11='true' /&gt;, and a missing attribute leaves the flag false.
        /// </summary>
        [XmlAttribute()] public bool ethernet8023;
        [XmlAttribute()] public bool ethernet80211;
        [XmlAttribute()] public bool http10;
        [XmlAttribute()] public bool http11;
        [XmlAttribute()] public bool persistentConnections;
    }

    [Serializable()]
    public class LPInfo
    {
        [XmlAttribute()] public bool protectedImages;
        [XmlAttribute()] public bool protectedAudio;
        [XmlAttribute()] public bool protectedVideo;
        [XmlAttribute()] public bool byteBasedSeekImageNetwork;
        [XmlAttribute()] public bool byteBasedSeekImageCleartext;
        [XmlAttribute()] public bool stopAudio;
        [XmlAttribute()] public bool pauseAudio;
        [XmlAttribute()] public bool byteBasedSeekAudioNetwork;
        [XmlAttribute()] public bool byteBasedSeekAudioCleartext;
        [XmlAttribute()] public bool timeBasedSeekAudio;
        [XmlAttribute()] public bool fastForwardAudio;
        [XmlAttribute()] public bool slowForwardAudio;
        [XmlAttribute()] public bool fastBackwardAudio;
        [XmlAttribute()] public bool slowBackwardAudio;
        [XmlAttribute()] public bool connectionStallingAudio;
        [XmlAttribute()] public bool playSpeedAudio;
        [XmlAttribute()] public bool stopVideo;
        [XmlAttribute()] public bool pauseVideo;
        [XmlAttribute()] public bool byteBasedSeekVideoNetwork;
        [XmlAttribute()] public bool byteBasedSeekVideoCleartext;
        [XmlAttribute()] public bool timeBasedSeekVideo;
        [XmlAttribute()] public bool fastForwardVideo;
        [XmlAttribute()] public bool slowForwardVideo;
        [XmlAttribute()] public bool fastBackwardVideo;
        [XmlAttribute()] public bool slowBackwardVideo;
        [XmlAttribute()] public bool connectionStallingVideo;
        [XmlAttribute()] public bool playSpeedVideo;
        /// <summary>
        /// Serialized as a MediaProfileList element that wraps one MediaProfileObject element per
        /// entry.
        /// </summary>
        public List<MediaProfileObject> MediaProfileList = new List<MediaProfileObject>();
    }

    [Serializable()]
    public class MediaProfileObject
    {
        public enum MEDIATYPE
        {
            IMAGE,
            AUDIO,
            VIDEO,
        }

        /// <summary>
        /// Enum values are matched by name, so MediaType='VIDEO' reads as MEDIATYPE.VIDEO.
        /// </summary>
        [XmlAttribute()] public MEDIATYPE MediaType;
        [XmlAttribute()] public string Profile;
    }
}
