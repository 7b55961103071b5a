// Stand-in for the audio driver's API (ZALNORIAAudioAPI): its enumerations. The four windows were
// written against different spellings of the same API, so every spelling they use is here, with
// one value for the names that mean the same thing.
namespace ZALNORIAAudioAPI
{
    public enum EIDTDeviceType
    {
        Unknown,
        NotDefined = Unknown,
        DEVICE_UNKNOWN = Unknown,
        ZALNORIA_DEVICETYPE_UNKNOWN = Unknown,
        Headphone,
        DEVICE_HEADPHONE = Headphone,
        ZALNORIA_DEVICETYPE_HP = Headphone,
        Speaker,
        DEVICE_SPEAKER = Speaker,
        ZALNORIA_DEVICETYPE_SPEAKER = Speaker,
        MicIn,
        DEVICE_MIC_EXTERNAL = MicIn,
        ZALNORIA_DEVICETYPE_MIC = MicIn,
        LineIn,
        DEVICE_LINEIN = LineIn,
        ZALNORIA_DEVICETYPE_LINEIN = LineIn,
        LineOut,
        Lineout = LineOut,
        DEVICE_SPKR_FRONT = LineOut,
        ZALNORIA_DEVICETYPE_UNSEL_SPEAKER,
        Spdifout,
        ZALNORIA_DEVICETYPE_SPDIF = Spdifout,
        CD,
        Aux,
        ZALNORIA_DEVICETYPE_OTHER,
    }

    /// <summary>
    /// 0, which has no name, means neither Waves device mode is set.
    /// </summary>
    public enum eWavesDeviceMode
    {
        SkullCandyHeadphone = 1,
        WAVES_MODE_SKULL = SkullCandyHeadphone,
        Torritix2SpeakerBarMode,
        WAVES_MODE_TORRITIX = Torritix2SpeakerBarMode,
    }

    public enum eMaxxRenderMode
    {
        HEADPHONE_STEREO = 1,
        SPEAKER_QUAD = 2,
    }

    public enum eSRSMode
    {
        stereo_speaker = 1,
        stereo_headphone = 2,
    }

    public enum eSRSPlatform
    {
        PLATFORM_PC,
        SRS_PLATFORM_DESKTOP,
        ZALNORIA_SRS_PLATFORM_DELLEX,
        Perceived3D,
    }

    public enum EIDTJackConnector
    {
        Minijack,
        Spdif,
    }

    public enum EIDTJackType
    {
        Jack,
        Fixed,
    }

    public enum EIDTJackColor
    {
        Black,
        Blue,
        Green,
        Grey,
        Orange,
        Pink,
        Violet,
        Red,
        White,
        Yellow,
    }

    /// <summary>
    /// The windows name no speaker configuration, and the simulated codec offers none.
    /// </summary>
    public enum eSpeakerConfig
    {
    }
}
