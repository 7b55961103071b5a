// Stand-in for the audio driver's API (ZALNORIAAudioAPI): a simulated codec, so that the
// launcher's windows run through it without the driver. It holds one device (handle 1) with two
// jacks: port 1, a headphone jack, and port 2, a microphone jack.
using System.Collections.Generic;

namespace ZALNORIAAudioAPI
{
    public class ZALNORIADeviceEnumerator
    {
        public ZALNORIACommonParts CommonParts { get; } = new ZALNORIACommonParts();
        public ZALNORIAAdvSettings AdvSettings { get; } = new ZALNORIAAdvSettings();
        public List<ZALNORIAPort> Ports { get; } = new List<ZALNORIAPort>();
        public ZALNORIAPortMap portMap { get; } = new ZALNORIAPortMap();

        public ZALNORIADeviceEnumerator()
        {
            ZALNORIAPort headphoneJack = new ZALNORIAPort
            {
                ID = 1,
                JackSequence = 0x0F,
                DeviceType = EIDTDeviceType.Headphone,
                PossibleDeviceTypes = { EIDTDeviceType.Headphone, EIDTDeviceType.Speaker },
                PossibleDeviceTypesNameLocId = { "IDS_JACK_HP", "IDS_SPEAKER_BOX" },
                JackPresence = true,
            };
            ZALNORIAPort micJack = new ZALNORIAPort
            {
                ID = 2,
                JackSequence = 0x01,
                DeviceType = EIDTDeviceType.MicIn,
                PossibleDeviceTypes = { EIDTDeviceType.MicIn, EIDTDeviceType.LineIn },
                PossibleDeviceTypesNameLocId = { "IDS_MIC_BOX", "IDS_JACK_LINEIN" },
                JackPresence = true,
            };
            Ports.Add(headphoneJack);
            Ports.Add(micJack);

            ZALNORIADevice codec = new ZALNORIADevice { DeviceHandle = 1, DeviceID = "ZALNORIA_SIMULATED_CODEC_1" };
            codec.PortList.AddRange(Ports);
            CommonParts.AllDeviceList.Add(codec);

            portMap.PanelPosition.Add(new ZALNORIAPanelPosition { LocPanelPosition = "IDS_PANEL_FRONT" });
            ZALNORIASchemaConfig schema = new ZALNORIASchemaConfig();
            schema.Jack.Add(new ZALNORIAJackInfo { Panel = 0, Port = 1, Color = EIDTJackColor.Black, portObj = headphoneJack, strLocColorID = "IDS_COLOR_BLACK" });
            schema.Jack.Add(new ZALNORIAJackInfo { Panel = 0, Port = 2, Color = EIDTJackColor.Pink, portObj = micJack, strLocColorID = "IDS_COLOR_PINK" });
            portMap.SchemaConfig.Add(schema);
        }
    }

    public class ZALNORIACommonParts
    {
        public List<ZALNORIADevice> AllDeviceList { get; } = new List<ZALNORIADevice>();
        public IDTAPOMaxxAudio WavesFun { get; } = new IDTAPOMaxxAudio { SupportSkullCandy = 1, OutputMode = (int)eMaxxRenderMode.HEADPHONE_STEREO };
        public IDTAPOSRS SRSFun { get; } = new IDTAPOSRS();
        public IDTAPOSRSPremium SRSPremiumFun { get; } = new IDTAPOSRSPremium();
    }

    public class ZALNORIAAdvSettings
    {
        /// <summary>
        /// Whether the pop-up shows when a jack is plugged in; each window's check box binds it
        /// two-way.
        /// </summary>
        public bool PopupEventDialog { get; set; } = true;
    }

    public class ZALNORIADevice
    {
        public int DeviceHandle { get; set; }
        public string DeviceID { get; set; }
        public List<ZALNORIAPort> PortList { get; } = new List<ZALNORIAPort>();
        public ZALNORIASpeakerConfig SpeakerConfig { get; } = new ZALNORIASpeakerConfig();
    }

    public class ZALNORIASpeakerConfig
    {
        public List<eSpeakerConfig> ConfigList { get; } = new List<eSpeakerConfig>();
        public int SelectedConfig { get; set; }
    }

    public class ZALNORIAPort
    {
        private int selectedIndex;

        public uint ID { get; set; }
        public EIDTDeviceType DeviceType { get; set; }
        public List<EIDTDeviceType> PossibleDeviceTypes { get; } = new List<EIDTDeviceType>();
        public List<string> PossibleDeviceTypesNameLocId { get; } = new List<string>();
        public byte JackSequence { get; set; }
        public EIDTJackConnector JackConnType { get; set; }
        public EIDTJackType JackType { get; set; }
        public bool JackPresence { get; set; }

        /// <summary>
        /// The chosen entry of PossibleDeviceTypes: setting it retasks the jack, so DeviceType
        /// becomes that entry. An index past the list, such as a Waves device-mode row, leaves
        /// DeviceType as it is.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                if (value >= 0 && value < PossibleDeviceTypes.Count)
                {
                    DeviceType = PossibleDeviceTypes[value];
                }
            }
        }
    }

    public class ZALNORIAPortMap
    {
        public List<ZALNORIASchemaConfig> SchemaConfig { get; } = new List<ZALNORIASchemaConfig>();
        public List<ZALNORIAPanelPosition> PanelPosition { get; } = new List<ZALNORIAPanelPosition>();
    }

    public class ZALNORIASchemaConfig
    {
        public List<ZALNORIAJackInfo> Jack { get; } = new List<ZALNORIAJackInfo>();
    }

    public class ZALNORIAPanelPosition
    {
        public string LocPanelPosition { get; set; }
    }

    public class ZALNORIAJackInfo
    {
        public int Panel { get; set; }
        public uint Port { get; set; }
        public EIDTJackColor Color { get; set; }
        public ZALNORIAPort portObj { get; set; }
        public string strLocColorID { get; set; }
    }

    /// <summary>
    /// The Waves effect of the simulated codec.
    /// </summary>
    public class IDTAPOMaxxAudio
    {
        public int OutputMode { get; set; }
        public int SupportSkullCandy { get; set; }
        public eWavesDeviceMode CurrentDeviceMode { get; set; }
    }

    /// <summary>
    /// The SRS effects. The simulated codec has no effect engine to push a mode to, so SyncSRS
    /// keeps the mode where it was written.
    /// </summary>
    public class IDTAPOSRS
    {
        public eSRSPlatform SRSPlatform { get; set; }
        public int SpkModeForPopupWin { get; set; }

        public void SyncSRS()
        {
        }
    }

    public class IDTAPOSRSPremium
    {
        public int SpkModeSelected { get; set; }

        public void SyncSRS()
        {
        }
    }
}
