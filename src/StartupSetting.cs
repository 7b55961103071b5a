using System;
using System.IO;
using System.Xml.Serialization;

namespace RalvoNia
{
    /// <summary>
    /// The OEM .startup file: an XML document whose GUIEntry names the entry the launcher starts
    /// with, such as RalvoNia.Torritix.TorritixEntry or RalvoNia.HP.HPEntry.
    /// </summary>
    public class StartupSetting
    {
        public string GUIEntry { get; set; }

        /// <summary>
        /// Reads the file at path. A file that does not parse as a StartupSetting gives null, which
        /// App reports as "Failed to load .startup file!".
        /// </summary>
        public static StartupSetting FromFile(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                try
                {
                    return (StartupSetting)new XmlSerializer(typeof(StartupSetting)).Deserialize(stream);
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
        }
    }
}
