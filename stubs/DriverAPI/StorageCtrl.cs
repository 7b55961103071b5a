// Stand-in for the audio driver's API (ZALNORIAAudioAPI): its settings storage, kept in the
// registry under HKEY_LOCAL_MACHINE\Software\ZALNORIA\{appName}, one value per key.
using Microsoft.Win32;

namespace ZALNORIAAudioAPI.Interfaces
{
    public enum ZALNORIA_EStorage_Settings
    {
        GLOBAL,
        APP_INT,
        ZALNORIA_ESettings_App,
        ZALNORIA_ESettings_System,
        ZALNORIA_ESTORAGE_SETTINGS,
        READ_ONLY,
    }

    public enum ZALNORIA_EApp
    {
        GLOBAL,
        AUDIOGUI,
        ZALNORIA_E_App_PA,
        ZALNORIA_E_App_DSG,
        ZALNORIA_EAPP_MODULE_WAVES,
        MaxxAudioLauncherCPL,
    }

    public interface IStorageCtrl
    {
        int GetStorageInteger(ZALNORIA_EStorage_Settings settings, ZALNORIA_EApp app, string appName, string key, out uint value);
    }
}

namespace ZALNORIAAudioAPI
{
    using ZALNORIAAudioAPI.Interfaces;

    public class _StorageCtrl : IStorageCtrl
    {
        /// <summary>
        /// Gives 0 and the stored value; where none is stored, gives 1 and a value of 0.
        /// </summary>
        public int GetStorageInteger(ZALNORIA_EStorage_Settings settings, ZALNORIA_EApp app, string appName, string key, out uint value)
        {
            value = 0;
            using (RegistryKey storage = Registry.LocalMachine.OpenSubKey(@"Software\ZALNORIA\" + appName))
            {
                object stored = storage == null ? null : storage.GetValue(key);
                if (stored == null)
                {
                    return 1;
                }
                value = System.Convert.ToUInt32(stored);
                return 0;
            }
        }
    }
}
