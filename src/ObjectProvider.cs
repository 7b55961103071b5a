using ZALNORIAAudioAPI;

namespace RalvoNia
{
    /// <summary>
    /// Joins the windows to the audio driver: one device enumerator for the whole process.
    /// </summary>
    public class ObjectProvider
    {
        private static readonly ObjectProvider instance = new ObjectProvider();
        private readonly ZALNORIADeviceEnumerator deviceEnumerator = new ZALNORIADeviceEnumerator();

        public static ObjectProvider Instance
        {
            get { return instance; }
        }

        public ZALNORIADeviceEnumerator ZALNORIADeviceEnumerator
        {
            get { return deviceEnumerator; }
        }
    }
}
