/*
 * Defines an XML-serializable record of a device's capabilities: DeviceProfile holds a name,
 * version, class and completion flag plus a tree of small option objects, most of them plain
 * boolean flags. LoadDeviceProfile turns an XML string into that tree with XmlSerializer, which
 * builds each object through its public parameterless constructor and fills its public read/write
 * properties, so every type here depends on both. Each field starts with a fresh instance, so a
 * new profile, or one whose XML leaves branches out, still has non-null branches with their flags
 * at the defaults. ValidWindowsFilename is a standalone check on file names and does not touch the
 * profile data.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;


namespace TestResultsReader
{
    /// <summary>
    /// Root of the profile. Its sub-objects start non-null, but every setter accepts any value,
    /// null included, so code reading Region, DeviceOptions and the other branches can count on
    /// them only while no caller has assigned null.
    /// </summary>
    [Serializable()]
    public class DeviceProfile
    {
        /// <summary>
        /// Each branch is created here rather than on first use, so a freshly constructed profile
        /// serializes every branch with all its flags written out as false.
        /// </summary>
        MediaType _mediaType = new MediaType();

        /// <summary>
        /// Name and Version start empty while DeviceClass starts null, so a profile whose XML omits
        /// these elements keeps an empty name and version but a null DeviceClass.
        /// </summary>
        string _DeviceProfileName = string.Empty;
        DeviceOptions _DeviceOptions = new DeviceOptions();

        CvpProfileCategory _cvpProfileCategory = new CvpProfileCategory();
        MediaCollection _mediaCollection = new MediaCollection();
        Region _region = new Region();
        MediaProfileCategory _mediaProfileCategory = new MediaProfileCategory();

        /// <summary>
        /// Defaults to false; it is read and written with the other properties, so a loaded profile
        /// carries whatever value its XML held.
        /// </summary>
        private bool _isComplete;

   
        string _version = string.Empty;
        private string _deviceClass;

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

         public string DeviceProfileName
        {
            get { return this._DeviceProfileName; }
            set { _DeviceProfileName = value; }
        }

        public string DeviceClass
        {
            get { return _deviceClass; }
            set { _deviceClass = value; }
        }

        /// <summary>
        /// The property name sets the XML element name; renaming any public property here changes
        /// the element, and XmlSerializer then leaves the value from older XML at its default.
        /// </summary>
        public Region Region
        {
            get { return this._region; }
            set { _region = value; }
        }

        public CvpProfileCategory CvpProfileCategory
        {
            get { return this._cvpProfileCategory; }
            set { _cvpProfileCategory = value; }
        }

       

       

        public DeviceOptions DeviceOptions
        {
            get { return this._DeviceOptions; }
            set { _DeviceOptions = value; }
        }

        public MediaProfileCategory MediaProfileCategory
        {
            get { return this._mediaProfileCategory; }
            set { _mediaProfileCategory = value; }
        }

        public MediaType MediaType
        {
            get { return _mediaType; }
            set { _mediaType = value; }
        }

        public MediaCollection MediaCollection
        {
            get { return _mediaCollection; }
            set { _mediaCollection = value; }
        }

        
        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        /// <summary>
        /// Returns true only when the whole of Filename passes the reserved-name and character
        /// rules of the pattern below. Null or empty input returns false before any regex is built.
        /// </summary>
        public static bool ValidWindowsFilename(string Filename)
        {
            System.Text.RegularExpressions.Regex r = null;
            if (Filename == null || Filename == "")
            {
                return false;
            }


            // The lookahead rejects, ignoring case, a name that is exactly PRN, AUX, CLOCK$, NUL,
            // CON, or COM or LPT plus one digit, optionally followed by an extension, and any name
            // starting with a dot; so CON.txt and .cfg fail while COM10 passes. The body then
            // allows one or more characters other than control characters 0x00 to 0x1F and
            // backslash, question mark, asterisk, colon, double quote, angle brackets, semicolon,
            // pipe and slash.
            r = new System.Text.RegularExpressions.Regex(@"^(?!^(PRN|AUX|CLOCK\$|NUL|CON|COM\d|LPT\d|\..*)(\..+)?$)[^\x00-\x1f\\?*:""<>;|/]+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);


            System.Text.RegularExpressions.MatchCollection mc = r.Matches(Filename);
            // The pattern is anchored at both ends, so it can match at most once; any count other
            // than one means the name failed.
            if (mc.Count != 1)
            {
                return false;
            }
            else
            {
                // The $ anchor also matches just before a final newline, so input abc followed by
                // a newline yields the match abc; comparing the match with the whole input rejects
                // that case.
                if (mc[0].ToString() == Filename)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }


        }

        /// <summary>
        /// Deserializes an XML string into a DeviceProfile. Failures never propagate: each caught
        /// exception shows a message box and returns null, so callers must check the result for
        /// null before using it. A null string makes the StringReader constructor throw, which ends
        /// in the general catch.
        /// </summary>
        public static DeviceProfile LoadDeviceProfile(string deviceProfileString)
        {
            try
            {
                DeviceProfile deviceProfile = null;
                StringReader reader = null;

                    reader = new StringReader(deviceProfileString);


                // Constructing the serializer inspects the whole type graph below DeviceProfile,
                // so a type that loses its public parameterless constructor fails here, and that
                // error reaches the general catch.
                XmlSerializer serializer = new XmlSerializer(typeof(DeviceProfile));

                // The root element is expected to be DeviceProfile, the default name XmlSerializer
                // uses for this type; elements missing from the XML leave the constructed defaults
                // in place rather than nulls.
                deviceProfile = serializer.Deserialize(reader) as DeviceProfile;


                reader.Close();
                return deviceProfile;
            }
            catch (System.Xml.XmlException ex)
            {
                // The dialog text starts with 1, then gives the error message, the reported line
                // number and position in the XML, and the inner exception's message or the word
                // none.
                MessageBox.Show("1" + ex.Message + " " + ex.LineNumber + " " + ex.LinePosition + "inner" + (ex.InnerException==null?"none":ex.InnerException.Message));
                return null;
            }
            catch (System.Exception ex)
            {
                // Every other failure shows its message prefixed with 2, for example the
                // null-string case or a serializer construction error.
                MessageBox.Show("2"+ex.Message);
                return null;
            }

        }
    }

    /// <summary>
    /// Two independent flags with no XML attributes, so each is written as a child element named
    /// after its property.
    /// </summary>
    [Serializable()]
    public class MediaProfileCategory
    {
        private bool _hnd;

        private bool _mhd;

        public bool HomeNetworkDeviceMediaSupport
        {
            get { return this._hnd; }
            set { _hnd = value; }
        }

        public bool MobileNetworkDeviceMediaSupport
        {
            get { return this._mhd; }
            set { _mhd = value; }
        }
    }


    /// <summary>
    /// Serialized under the exact names DIDLS and DIDLV, so these property names must match the
    /// element names in stored profiles.
    /// </summary>
    [Serializable()]
    public class MediaCollection
    {
        private bool _didlS;

        private bool _didlV;

        public bool DIDLS
        {
            get { return this._didlS; }
            set { _didlS = value; }
        }

        public bool DIDLV
        {
            get { return this._didlV; }
            set { _didlV = value; }
        }
    }


    /// <summary>
    /// Unlike the other types, its four flags are written as XML attributes on the Region element
    /// instead of child elements. The flags are independent, so any combination, none or all
    /// included, can be stored.
    /// </summary>
    [Serializable()]
    public class Region
    {
        private bool _japanese;

        private bool _northAmerican;

        private bool _korean;

        private bool _european;

        [XmlAttribute()]
        public bool Japanese
        {
            get { return this._japanese; }
            set { _japanese = value; }
        }

        [XmlAttribute()]
        public bool NorthAmerican
        {
            get { return this._northAmerican; }
            set { _northAmerican = value; }
        }

        [XmlAttribute()]
        public bool Korean
        {
            get { return this._korean; }
            set { _korean = value; }
        }

        [XmlAttribute()]
        public bool European
        {
            get { return this._european; }
            set { _european = value; }
        }
    }



    /// <summary>
    /// Wraps a single flag so it gets its own CvpProfileCategory element inside the profile.
    /// </summary>
    [Serializable()]
    public class CvpProfileCategory
    {
        private bool _cvpNa;

        public bool CvpNaSupport
        {
            get { return this._cvpNa; }
            set { _cvpNa = value; }
        }

        /// <summary>
        /// Needed because a second constructor is declared; without it neither the field
        /// initializer in DeviceProfile nor XmlSerializer could create this type.
        /// </summary>
        public CvpProfileCategory()
        {

        }

        /// <summary>
        /// Sets only the one flag; the result is the same as the empty constructor followed by
        /// setting CvpNaSupport.
        /// </summary>
        public CvpProfileCategory(bool CvpNaSupport)
        {
            _cvpNa = CvpNaSupport;
        }
    }


    /// <summary>
    /// Three independent media flags, all false when built through the parameterless constructor.
    /// </summary>
    [Serializable()]
    public class MediaType
    {
        private bool _imageSupport;

        private bool _videoSupport;

        private bool _audioSupport;

        public bool ImageSupport
        {
            get { return this._imageSupport; }
            set { _imageSupport = value; }
        }

        public bool VideoSupport
        {
            get { return this._videoSupport; }
            set { _videoSupport = value; }
        }

        public bool AudioSupport
        {
            get { return this._audioSupport; }
            set { _audioSupport = value; }
        }

  
        /// <summary>
        /// Kept for the same reason as in CvpProfileCategory: DeviceProfile and XmlSerializer both
        /// create this type without arguments.
        /// </summary>
        public MediaType()
        {

        }

        /// <summary>
        /// Parameter order is image, video, audio; since all three are bool, swapped arguments at a
        /// call site compile and silently swap flags.
        /// </summary>
        public MediaType(bool ImageSupport, bool VideoSupport, bool AudioSupport)
        {
            this._imageSupport = ImageSupport;
            this._videoSupport = VideoSupport;
            this._audioSupport = AudioSupport;
        }
    }

    /// <summary>
    /// Groups the option branches of a profile. Each branch is created up front, so a fresh
    /// DeviceOptions serializes every branch with its flags at their defaults.
    /// </summary>
    [Serializable()]
    public class DeviceOptions
    {


        NetworkingAndConnectivity _networkingAndConnectivity = new NetworkingAndConnectivity();
        HTTP _clientHTTP = new HTTP();
        MediaTransport _mediaTransport = new MediaTransport();
        PlayModes _playModes = new PlayModes();
        PlayModeGeneral _playModeGeneral = new PlayModeGeneral();
        PlayModeImage _playModeImage = new PlayModeImage();
        PlayModeAudio _playModeAudio = new PlayModeAudio();

        PlayModeAv _playModeAv = new PlayModeAv();

        /// <summary>
        /// Starts empty rather than null so callers can add entries directly; in XML it appears as
        /// a MediaProfileSupport element holding one MediaFormat child per entry, in collection
        /// order.
        /// </summary>
        System.Collections.ObjectModel.Collection<MediaFormat> _mediaProfileSupportedList = new System.Collections.ObjectModel.Collection<MediaFormat>();
        Services _services = new Services();
        BasicConnectionManagement _bcm = new BasicConnectionManagement();
        OptionalContentManagement _ocm = new OptionalContentManagement();

        Upload _upload = new Upload();

        RuiOptions _remoteUiOptions = new RuiOptions();
       
        public NetworkingAndConnectivity NetworkingAndConnectivity
        {
            get { return this._networkingAndConnectivity; }
            set { _networkingAndConnectivity = value; }
        }

        /// <summary>
        /// The property name, not the type name, sets the element, so this branch appears in XML as
        /// ClientHTTP.
        /// </summary>
        public HTTP ClientHTTP
        {
            get { return this._clientHTTP; }
            set { _clientHTTP = value; }
        }

        public MediaTransport MediaTransport
        {
            get { return this._mediaTransport; }
            set { _mediaTransport = value; }
        }

        /// <summary>
        /// PlayModes and the PlayModeGeneral, PlayModeImage, PlayModeAudio and PlayModeAv branches
        /// keep their own copies of overlapping flags such as Pause or Seek; setting one leaves the
        /// others unchanged, and nothing here keeps them in step.
        /// </summary>
        public PlayModes PlayModes
        {
            get { return this._playModes; }
            set { _playModes = value; }
        }


        public PlayModeGeneral PlayModeGeneral
        {
            get { return this._playModeGeneral; }
            set { _playModeGeneral = value; }
        }


        public PlayModeImage PlayModeImage
        {
            get { return this._playModeImage; }
            set { _playModeImage = value; }
        }


        public PlayModeAudio PlayModeAudio
        {
            get { return this._playModeAudio; }
            set { _playModeAudio = value; }
        }




        public PlayModeAv PlayModeAv
        {
            get { return this._playModeAv; }
            set { _playModeAv = value; }
        }




        /// <summary>
        /// Exposed under the name MediaProfileSupport, which is also its XML element name, while
        /// the backing field uses a different name.
        /// </summary>
        public System.Collections.ObjectModel.Collection<MediaFormat> MediaProfileSupport
        {
            get { return this._mediaProfileSupportedList; }
            set { _mediaProfileSupportedList = value; }
        }

        public Services Services
        {
            get { return this._services; }
            set { _services = value; }
        }

        public BasicConnectionManagement BasicConnectionManagement
        {
            get { return this._bcm; }
            set { _bcm = value; }
        }

        public OptionalContentManagement OptionalContentManagement
        {
            get { return this._ocm; }
            set { _ocm = value; }
        }

        public Upload Upload
        {
            get { return this._upload; }
            set { _upload = value; }
        }

        public RuiOptions RemoteUiOptions
        {
            get { return this._remoteUiOptions; }
            set { _remoteUiOptions = value; }
        }
    }

    /// <summary>
    /// Connectivity flags plus a MAC address; every flag defaults to false and none depends on
    /// another.
    /// </summary>
    [Serializable()]
    public class NetworkingAndConnectivity
    {

        /// <summary>
        /// Kept as free text with no format check; it starts empty, not null, so a fresh profile
        /// writes an empty MacAddress element.
        /// </summary>
        private string _macAddress = "";

        private bool _blueTooth;

        private bool _wap8023;

        private bool _wap80211;

        private bool _embeddedDHCP;

        private bool _multipleNetworkInterfacesSupport;

        private bool _sameUDNwithMultipleInterfaceSupport;

        private bool _subscribingEvents;

        public bool Bluetooth
        {
            get { return this._blueTooth; }
            set { _blueTooth = value; }
        }

        public bool WAP8023
        {
            get { return this._wap8023; }
            set { this._wap8023 = value; }
        }

        public bool WAP80211
        {
            get { return this._wap80211; }
            set { this._wap80211 = value; }
        }

        public bool EmbeddedDHCP
        {
            get { return this._embeddedDHCP; }
            set { this._embeddedDHCP = value; }
        }

        public bool MultipleNetworkInterfacesSupport
        {
            get { return this._multipleNetworkInterfacesSupport; }
            set { _multipleNetworkInterfacesSupport = value; }
        }

        public bool SameUDNwithMultipleInterfaceSupport
        {
            get { return this._sameUDNwithMultipleInterfaceSupport; }
            set { _sameUDNwithMultipleInterfaceSupport = value; }
        }

        public bool SubscribingEvents
        {
            get { return this._subscribingEvents; }
            set { _subscribingEvents = value; }
        }
        public string MacAddress
        {
            get { return this._macAddress; }
            set { _macAddress = value; }
        }


    }

    /// <summary>
    /// XmlSerializer does not read the Serializable attribute, so this type is written and read the
    /// same way as the attributed types.
    /// </summary>
    public class HTTP
    {
        private bool _http10;

        private bool _http11;

        private bool _persistentConnections;

        private bool _pipelining;


        public bool HTTP10
        {
            get { return this._http10; }
            set { _http10 = value; }
        }

        public bool HTTP11
        {
            get { return this._http11; }
            set { _http11 = value; }
        }

        public bool PersistentConnections
        {
            get { return this._persistentConnections; }
            set { _persistentConnections = value; }
        }

        public bool Pipelining
        {
            get { return this._pipelining; }
            set { _pipelining = value; }
        }
    }

    /// <summary>
    /// Transport flags, each independent of the others and of the HTTP branch held in
    /// DeviceOptions.
    /// </summary>
    public class MediaTransport
    {
        private bool _rtp;

        private bool _http;

        private bool _streaming;

        private bool _interactive;

        private bool _background;


        public bool RTP
        {
            get { return this._rtp; }
            set { _rtp = value; }
        }

        /// <summary>
        /// A bool flag that shares its name with the HTTP class; inside this class the simple name
        /// HTTP refers to this property.
        /// </summary>
        public bool HTTP
        {
            get { return this._http; }
            set { _http = value; }
        }

        public bool Streaming
        {
            get { return this._streaming; }
            set { _streaming = value; }
        }

        public bool Interactive
        {
            get { return this._interactive; }
            set { _interactive = value; }
        }

        public bool Background
        {
            get { return this._background; }
            set { _background = value; }
        }
    }

    /// <summary>
    /// Carries the same flags as PlayModeAudio except Stop, plus the five flags of PlayModeGeneral,
    /// each stored separately from those types.
    /// </summary>
    public class PlayModes
    {
        bool _pause;

        bool _seek;

        bool _seekByteBased;

        bool _seekTimeBased;

        bool _playSpeed;

        bool _playSpeedRenderer;

        bool _playSpeedFastForwardScan;
        bool _playSpeedSlowForwardScan;

        bool _playSpeedFastBackwardScan;
        bool _playSpeedSlowBackwardScan;

        bool _toggleHold;
        bool _playContainerUri;
        bool _setNextMediaItem;
        bool _playSingleURI;
        bool _connectionStalling;
        bool _controllerByteSeek;
        bool _controllerTimeSeek;
        bool _broadcastMedia;

        public bool ConnectionStalling
        {
            get { return this._connectionStalling; }
            set { _connectionStalling = value; }
        }

        public bool Pause
        {
            get { return this._pause; }
            set { _pause = value; }
        }

        public bool Seek
        {
            get { return this._seek; }
            set { _seek = value; }
        }

        public bool SeekByteBased
        {
            get { return this._seekByteBased; }
            set { _seekByteBased = value; }
        }

        public bool SeekTimeBased
        {
            get { return this._seekTimeBased; }
            set { _seekTimeBased = value; }
        }

        public bool ControllerByteSeek
        {
            get { return this._controllerByteSeek; }
            set { _controllerByteSeek = value; }
        }
        public bool ControllerTimeSeek
        {
            get { return this._controllerTimeSeek; }
            set { _controllerTimeSeek = value; }
        }
        public bool PlaySpeedRenderer
        {
            get { return this._playSpeedRenderer; }
            set { _playSpeedRenderer = value; }
        }

        public bool PlaySpeed
        {
            get { return this._playSpeed; }
            set { _playSpeed = value; }
        }

        public bool PlaySpeedFastForwardScan
        {
            get { return this._playSpeedFastForwardScan; }
            set { _playSpeedFastForwardScan = value; }
        }

        public bool PlaySpeedSlowForwardScan
        {
            get { return this._playSpeedSlowForwardScan; }
            set { _playSpeedSlowForwardScan = value; }
        }

        public bool PlaySpeedFastBackwardScan
        {
            get { return this._playSpeedFastBackwardScan; }
            set { _playSpeedFastBackwardScan = value; }
        }

        public bool PlaySpeedSlowBackwardScan
        {
            get { return this._playSpeedSlowBackwardScan; }
            set { _playSpeedSlowBackwardScan = value; }
        }


        public bool ToggleHold
        {
            get { return this._toggleHold; }
            set { _toggleHold = value; }
        }

        public bool PlayContainerUri
        {
            get { return this._playContainerUri; }
            set { _playContainerUri = value; }
        }

        public bool SetNextMediaItem
        {
            get { return this._setNextMediaItem; }
            set { _setNextMediaItem = value; }
        }

        public bool PlaySingleURI
        {
            get { return this._playSingleURI; }
            set { _playSingleURI = value; }
        }

        public bool BroadcastMedia
        {
            get { return this._broadcastMedia; }
            set { _broadcastMedia = value; }
        }
    }

    /// <summary>
    /// Same five flags as the general group in PlayModes, written under its own PlayModeGeneral
    /// element.
    /// </summary>
    public class PlayModeGeneral
    {

        bool _toggleHold;
        bool _playContainerUri;
        bool _setNextMediaItem;
        bool _playSingleURI;
        bool _broadcastMedia;

        public bool ToggleHold
        {
            get { return this._toggleHold; }
            set { _toggleHold = value; }
        }

        public bool PlayContainerUri
        {
            get { return this._playContainerUri; }
            set { _playContainerUri = value; }
        }

        public bool SetNextMediaItem
        {
            get { return this._setNextMediaItem; }
            set { _setNextMediaItem = value; }
        }

        public bool PlaySingleURI
        {
            get { return this._playSingleURI; }
            set { _playSingleURI = value; }
        }

        public bool BroadcastMedia
        {
            get { return this._broadcastMedia; }
            set { _broadcastMedia = value; }
        }
    }

    /// <summary>
    /// Holds only the two seek flags; no pause, stop or speed flags exist for images here.
    /// </summary>
    public class PlayModeImage
    {
        bool _seek;

        bool _seekByteBased;

        public bool Seek
        {
            get { return this._seek; }
            set { _seek = value; }
        }

        public bool SeekByteBased
        {
            get { return this._seekByteBased; }
            set { _seekByteBased = value; }
        }
    }

    /// <summary>
    /// Has the same fourteen flags as PlayModeAv, but the two are separate types, so a member added
    /// to one does not appear in the other.
    /// </summary>
    public class PlayModeAudio
    {
        bool _stop;
        bool _pause;

        bool _seek;

        bool _seekByteBased;

        bool _seekTimeBased;

        bool _playSpeed;

        bool _playSpeedRenderer;

        bool _playSpeedFastForwardScan;
        bool _playSpeedSlowForwardScan;

        bool _playSpeedFastBackwardScan;
        bool _playSpeedSlowBackwardScan;

        bool _connectionStalling;
        bool _controllerByteSeek;
        bool _controllerTimeSeek;

        public bool ConnectionStalling
        {
            get { return this._connectionStalling; }
            set { _connectionStalling = value; }
        }
        public bool Stop
        {
            get { return this._stop; }
            set { _stop = value; }
        }

        public bool Pause
        {
            get { return this._pause; }
            set { _pause = value; }
        }

        public bool Seek
        {
            get { return this._seek; }
            set { _seek = value; }
        }

        public bool SeekByteBased
        {
            get { return this._seekByteBased; }
            set { _seekByteBased = value; }
        }

        public bool SeekTimeBased
        {
            get { return this._seekTimeBased; }
            set { _seekTimeBased = value; }
        }

        public bool ControllerByteSeek
        {
            get { return this._controllerByteSeek; }
            set { _controllerByteSeek = value; }
        }
        public bool ControllerTimeSeek
        {
            get { return this._controllerTimeSeek; }
            set { _controllerTimeSeek = value; }
        }
        public bool PlaySpeedRenderer
        {
            get { return this._playSpeedRenderer; }
            set { _playSpeedRenderer = value; }
        }

        public bool PlaySpeed
        {
            get { return this._playSpeed; }
            set { _playSpeed = value; }
        }

        public bool PlaySpeedFastForwardScan
        {
            get { return this._playSpeedFastForwardScan; }
            set { _playSpeedFastForwardScan = value; }
        }

        public bool PlaySpeedSlowForwardScan
        {
            get { return this._playSpeedSlowForwardScan; }
            set { _playSpeedSlowForwardScan = value; }
        }

        public bool PlaySpeedFastBackwardScan
        {
            get { return this._playSpeedFastBackwardScan; }
            set { _playSpeedFastBackwardScan = value; }
        }

        public bool PlaySpeedSlowBackwardScan
        {
            get { return this._playSpeedSlowBackwardScan; }
            set { _playSpeedSlowBackwardScan = value; }
        }
    }

    /// <summary>
    /// Mirrors PlayModeAudio flag for flag, under its own PlayModeAv element.
    /// </summary>
    public class PlayModeAv
    {

        bool _stop;
        bool _pause;

        bool _seek;

        bool _seekByteBased;

        bool _seekTimeBased;

        bool _playSpeed;

        bool _playSpeedRenderer;

        bool _playSpeedFastForwardScan;
        bool _playSpeedSlowForwardScan;

        bool _playSpeedFastBackwardScan;
        bool _playSpeedSlowBackwardScan;

        bool _connectionStalling;
        bool _controllerByteSeek;
        bool _controllerTimeSeek;

        public bool ConnectionStalling
        {
            get { return this._connectionStalling; }
            set { _connectionStalling = value; }
        }
        public bool Stop
        {
            get { return this._stop; }
            set { _stop = value; }
        }

        public bool Pause
        {
            get { return this._pause; }
            set { _pause = value; }
        }

        public bool Seek
        {
            get { return this._seek; }
            set { _seek = value; }
        }

        public bool SeekByteBased
        {
            get { return this._seekByteBased; }
            set { _seekByteBased = value; }
        }

        public bool SeekTimeBased
        {
            get { return this._seekTimeBased; }
            set { _seekTimeBased = value; }
        }

        public bool ControllerByteSeek
        {
            get { return this._controllerByteSeek; }
            set { _controllerByteSeek = value; }
        }
        public bool ControllerTimeSeek
        {
            get { return this._controllerTimeSeek; }
            set { _controllerTimeSeek = value; }
        }

        public bool PlaySpeedRenderer
        {
            get { return this._playSpeedRenderer; }
            set { _playSpeedRenderer = value; }
        }

        public bool PlaySpeed
        {
            get { return this._playSpeed; }
            set { _playSpeed = value; }
        }

        public bool PlaySpeedFastForwardScan
        {
            get { return this._playSpeedFastForwardScan; }
            set { _playSpeedFastForwardScan = value; }
        }

        public bool PlaySpeedSlowForwardScan
        {
            get { return this._playSpeedSlowForwardScan; }
            set { _playSpeedSlowForwardScan = value; }
        }

        public bool PlaySpeedFastBackwardScan
        {
            get { return this._playSpeedFastBackwardScan; }
            set { _playSpeedFastBackwardScan = value; }
        }

        public bool PlaySpeedSlowBackwardScan
        {
            get { return this._playSpeedSlowBackwardScan; }
            set { _playSpeedSlowBackwardScan = value; }
        }
    }


    /// <summary>
    /// One entry of the supported media profile list; Name and MediaClass are free text with no
    /// check on their values.
    /// </summary>
    public class MediaFormat
    {
        private string _name;

        private bool _isSelected;

        private string _type;

        /// <summary>
        /// No rule here ties IsMandatory to IsSelected or IsEnabled; any combination of the three
        /// can be stored and loaded.
        /// </summary>
        private bool _isMandatory;

        /// <summary>
        /// The only flag in this file that defaults to true, so an entry read from XML without an
        /// IsEnabled element stays enabled.
        /// </summary>
        private bool _isEnabled = true;

        public string Name
        {
            get { return this._name; }
            set { _name = value; }
        }
        public bool IsSelected
        {
            get { return this._isSelected; }
            set { _isSelected = value; }
        }

        /// <summary>
        /// Backed by the field named _type but serialized under the property name MediaClass.
        /// </summary>
        public string MediaClass
        {
            get { return this._type; }
            set { _type = value; }
        }


        public bool IsMandatory
        {
            get { return _isMandatory; }
            set { _isMandatory = value; }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }


    }

    /// <summary>
    /// Six independent service flags, all false by default.
    /// </summary>
    public class Services
    {
        private bool _connectionManager;

        private bool _contentDirectory;

        private bool _avTransport;
        private bool _printBasic;
        private bool _printEnhanced;
        private bool _renderingControl;
        




        public bool ConnectionManager
        {
            get { return this._connectionManager; }
            set { _connectionManager = value; }
        }

        public bool ContentDirectory
        {
            get { return this._contentDirectory; }
            set { _contentDirectory = value; }
        }

        public bool AVTransport
        {
            get { return this._avTransport; }
            set { _avTransport = value; }
        }


        public bool PrintBasic
        {
            get { return this._printBasic; }
            set { _printBasic = value; }
        }

        public bool PrintEnhanced
        {
            get { return this._printEnhanced; }
            set { _printEnhanced = value; }
        }


        public bool RenderingControl
        {
            get { return this._renderingControl; }
            set { _renderingControl = value; }
        }
    }

    /// <summary>
    /// A single flag, written as a BasicConnectionManagement element holding
    /// SupportBasicConnectionManagement.
    /// </summary>
    public class BasicConnectionManagement
    {
        private bool _bcm;

        public bool SupportBasicConnectionManagement
        {
            get { return this._bcm; }
            set { _bcm = value; }
        }
    }

    /// <summary>
    /// SupportOptionalContentManagement is stored independently of UploadContent,
    /// CreateChildContainers and DestroyItem; nothing here clears those when it is false.
    /// </summary>
    public class OptionalContentManagement
    {
        private bool _supportOptionalContentManagement;


        private bool _uploadContent;


        private bool _createChildContainers;
        private bool _destroyItem;

        public bool SupportOptionalContentManagement
        {
            get { return this._supportOptionalContentManagement; }
            set { _supportOptionalContentManagement = value; }
        }

        public bool UploadContent
        {
            get { return this._uploadContent; }
            set { _uploadContent = value; }
        }

        public bool CreateChildContainers
        {
            get { return this._createChildContainers; }
            set { _createChildContainers = value; }
        }

  

        public bool DestroyItem
        {
            get { return this._destroyItem; }
            set { _destroyItem = value; }
        }

        
    }

    /// <summary>
    /// Two upload flags kept apart from OptionalContentManagement.UploadContent; neither changes
    /// that flag.
    /// </summary>
    public class Upload
    {

        private bool _uploadAnyContainer;
        private bool _resumeContentTransfer;

        public bool UploadAnyContainer
        {
            get { return this._uploadAnyContainer; }
            set { _uploadAnyContainer = value; }
        }

        public bool ResumeContentTransfer
        {
            get { return this._resumeContentTransfer; }
            set { _resumeContentTransfer = value; }
        }

       
    }

    /// <summary>
    /// Reached as DeviceOptions.RemoteUiOptions, so its XML element is RemoteUiOptions rather than
    /// the type name.
    /// </summary>
    public class RuiOptions
    {
        /// <summary>
        /// Both strings start empty, not null, and no set of allowed values is checked when they
        /// are assigned or loaded.
        /// </summary>
        private string _hostDeviceClass = string.Empty;
        private string _remoteUiType = string.Empty;


 

        public string HostDeviceClass
        {
            get { return this._hostDeviceClass; }
            set { _hostDeviceClass = value; }
        }

        public string RemoteUiType
        {
            get { return this._remoteUiType; }
            set { _remoteUiType = value; }
        }
    }

}
