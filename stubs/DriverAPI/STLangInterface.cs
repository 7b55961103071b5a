// Stand-in for the driver suite's localisation library (IDTSTLangAPI): the string table holds
// English text only, which every language gets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace IDTSTLangAPI
{
    public static class STLangInterface
    {
        private static short langID = (short)CultureInfo.InstalledUICulture.LCID;

        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "IDOK", "OK" },
            { "IDS_NETGUI_DEVICE_NOTIFICATION", "Audio device notification" },
            { "IDS_NETGUI_DEVICE_NOTIFICATION_DES", "Show this dialog when a device is plugged in" },
            { "IDS_JACK_PLUGGED", "Which device did you plug in?" },
            { "IDS_SYSTRAY_LAUNCH_CPL", "Open audio control panel" },
            { "IDS_JACK_HP", "Headphones" },
            { "IDS_SPEAKER_BOX", "Speakers" },
            { "IDS_JACK_FRONT", "Front speakers" },
            { "IDS_MIC_BOX", "Microphone" },
            { "IDS_JACK_LINEIN", "Line in" },
            { "IDS_JACK_UNKNOWN", "Unknown device" },
            { "IDS_JACK_SKULLHP", "SkullCandy headphones" },
            { "IDS_JACK_DELLSPEAKER", "Speaker bar" },
            { "IDS_PANEL_FRONT", "Front panel" },
            { "IDS_COLOR_BLACK", "Black" },
            { "IDS_COLOR_PINK", "Pink" },
        };

        /// <summary>
        /// Writes the string of key (UTF-16 bytes, no terminator) into buffer as UTF-16 with a
        /// terminating NUL, cut to fit size bytes; an unknown key gives an empty string.
        /// </summary>
        public static void STLocalizeBuffer(byte[] key, byte[] buffer, int size)
        {
            string text;
            if (!English.TryGetValue(Encoding.Unicode.GetString(key), out text))
            {
                text = string.Empty;
            }
            int length = Math.Min(text.Length, size / 2 - 1);
            Encoding.Unicode.GetBytes(text, 0, length, buffer, 0);
            buffer[length * 2] = 0;
            buffer[length * 2 + 1] = 0;
        }

        public static void STLocalizeSetLangID(short id)
        {
            langID = id;
        }

        public static short STLocalizeGetLangID()
        {
            return langID;
        }
    }
}
