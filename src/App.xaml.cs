/*
 * Starts the launcher as a single instance and chooses its first window. It takes a device id and
 * port id from the first two command-line arguments. If another process with the same name is
 * running, those values go to that process's main window as message 0x8002 and this instance shuts
 * down. Otherwise it loads the .startup setting and a navigation configuration, from the OEM
 * folder or from embedded data, then registers resource dictionaries and reads the language. Last,
 * it opens MainWindowHP, MainWindowTorritixCSMB, MainWindowDELLBC or MainWindowTorritix.
 * LoadString and the static fields are shared with the windows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Diagnostics;

using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using RalvoNia;
using System.Text;
using Microsoft.Win32;
using System.Windows.Controls;



namespace RalvoNia.Launcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set by Application_Startup from OEM Navigation.xml or from the embedded data. It stays
        /// null when the embedded data fails to parse, because FromBytes throws before the
        /// assignment.
        /// </summary>
        public GUIConfiguration ExternalGUIConfiguration
        {
            get { return this.guiConfiguration; }
            internal set { this.guiConfiguration = value; }
        }

        public static string strMainWindowTitle = "CYROREXMainWindow";
        /// <summary>
        /// Filled from the first two command-line arguments and left empty when they are absent.
        /// MainWindowTorritix parses both, and SelectedDeviceConverter compares bound values with
        /// deviceId.
        /// </summary>
        public static string deviceId = string.Empty;
        public static string portId = string.Empty;
        /// <summary>
        /// Read by the MainWindowTorritix constructor, which shows a message and shuts the
        /// application down while it is false.
        /// </summary>
        public static bool bFoundResouceFile = false;
        private static StartupSetting startupSetting = null;

        private GUIConfiguration guiConfiguration;
        /// <summary>
        /// Written only by GetLanguageSetting and left at LeftToRight until then. Window
        /// constructors copy FlowDir, so the language must be read before any window is built.
        /// </summary>
        private static FlowDirection flowDir;

        public static FlowDirection FlowDir
        {
            get
            {                
                return flowDir;
            }
        }
        /// <summary>
        /// Encodes the key as UTF-16 and asks STLocalizeBuffer to fill a 256-byte buffer, at most
        /// 128 UTF-16 characters. It decodes the buffer and cuts it at the first NUL. A null key or
        /// any exception from the native call gives an empty string, which callers treat as "keep
        /// the XAML text".
        /// </summary>
        public static string LoadString(string strKey)
        {
            string strValue = "";
            byte[] strBufferValue = new byte[256];

            if (strKey == null)
            {
                return strValue;
            }
            try
            {
                byte[] KeyValue = Encoding.Unicode.GetBytes(strKey.ToCharArray());
                IDTSTLangAPI.STLangInterface.STLocalizeBuffer(KeyValue, strBufferValue, strBufferValue.Length);
                strValue = Encoding.Unicode.GetString(strBufferValue);
                // With no NUL in the buffer, IndexOf returns -1 and Remove throws. The catch then
                // returns the whole decoded 256-byte buffer unchanged.
                int endIndex = strValue.IndexOf('\0'); //end with '\0'
                strValue = strValue.Remove(endIndex);
            }
            catch(Exception)
            {
            }

            return strValue;
        }
        /// <summary>
        /// Runs when WPF raises Startup. It hands off to an existing instance, or loads settings,
        /// navigation, resources and language in that order before showing one window.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Length > 0)
            {
                App.deviceId = e.Args[0];
                if(e.Args.Length > 1)
                {
                    App.portId = e.Args[1];
                }                
            }

            Process curProcess = Process.GetCurrentProcess();
            // Instances are matched by process name only, so any other process with this
            // executable's name counts as a running instance.
            Process[] processes = Process.GetProcessesByName(curProcess.ProcessName);
            if (processes.Length > 1)
            {
                int deviceHandle = 0;
                int portID = 0;

                try
                {
                    // An empty argument makes ToInt32 throw FormatException, so both values stay
                    // 0. MainWindowTorritix's hook ignores a message with a zero device or port.
                    // The port is narrowed to Int16 here.
                    deviceHandle = Convert.ToInt32(App.deviceId);
                    portID = Convert.ToInt16(App.portId);
                    Trace.WriteLine("CYROREX: Application_Startup process already exists.");
                }
                catch (Exception)
                {
                }

                foreach (Process p in processes)
                {
                    if (p.Id != curProcess.Id)
                    {
                        // Looks for a window titled strMainWindowTitle, which MainWindowTorritix
                        // sets as its own title.
                        IntPtr hwndHandle = Win32API.getMainProcessWindow(p.Id, strMainWindowTitle);
                        if (hwndHandle != IntPtr.Zero)
                        {
                            Trace.WriteLine("CYROREX: Application_Startup send message to the process already exists. hwndHandle" + hwndHandle.ToString());
                            // Message 0x8002 carries the device handle in wParam and the port in
                            // lParam. HwndSourceHook in MainWindowTorritix unpacks them and
                            // rebuilds its list.
                            Win32API.PostMessage(hwndHandle, 0x8002, (IntPtr)deviceHandle, (IntPtr)portID);
                            Win32API.SetActiveWindow(hwndHandle);
                            Win32API.SetWindowPos(hwndHandle, IntPtr.Zero, 0, 0, 0, 0, 3u);
                        }
                    }
                }
                // Ends this instance without creating a window. The existing instance shows the
                // new device.
                Application.Current.Shutdown();
            }
            else
            {
                LoadStartupSetting();
                // LoadStartupSetting has already shown a message and requested shutdown. Returning
                // here skips window creation.
                if (startupSetting == null)
                {
                    return;
                }

                // Launch specific Starup window according to .setup file
                Assembly assem = Assembly.GetExecutingAssembly();

                // Navigation.xml sits in the OEM folder one level above the executable. When it is
                // absent, only the Torritix entry may fall back to the embedded navigation data.
                string strNavPath = Path.Combine(
                                                    Path.GetDirectoryName(assem.Location),
                                                    @"..\OEM\Navigation.xml"
                                                    );

                // A Navigation.xml that is present but fails to parse, or whose resources fail to
                // load, is fatal for every entry type.
                if (!string.IsNullOrEmpty(strNavPath) && File.Exists(strNavPath) )
                {
                    try
                    {
                        ExternalGUIConfiguration = GUIConfiguration.FromFile(strNavPath);
                        LoadResources(ExternalGUIConfiguration.ResourceNodeCollection);
                        // Set only after parsing and resource loading succeed; the Torritix window
                        // constructor shuts the application down when it is false.
                        bFoundResouceFile = true;
                    }
                    catch(Exception exp)
                    {
                        MessageBox.Show("Failed to load default Navigation file!");
                        Application.Current.Shutdown(0);
                        return;
                    }
                }
                else
                {                    
                    // The embedded navigation data exists only for the TorritixEntry GUI entry.
                    // Any other entry needs the file.
                    if(startupSetting.GUIEntry != "RalvoNia.Torritix.TorritixEntry")
                    {
                        MessageBox.Show("Failed to load default Navigation file!");
                        Application.Current.Shutdown(0);
                        return;
                    }

                    try
                    {
                        // A failure here is swallowed, so bFoundResouceFile stays false and
                        // ExternalGUIConfiguration stays null. The code below then picks
                        // MainWindowTorritix, whose constructor shuts down.
                        ExternalGUIConfiguration = GUIConfiguration.FromBytes(Encoding.UTF8.GetBytes(RalvoNia.Launcher.Properties.Resources.NavigationTORRITIX));
                        LoadResources(ExternalGUIConfiguration.ResourceNodeCollection);
                        bFoundResouceFile = true;
                    }
                    catch(Exception exp)
                    {
                    }
                }

                // Must run before any window constructor, because those constructors read FlowDir.
                GetLanguageSetting();

                Window firstPage = null;

                // GUIEntry alone selects MainWindowHP, whatever the navigation file says.
                if (startupSetting.GUIEntry == "RalvoNia.HP.HPEntry")
                {
                    firstPage = new MainWindowHP();
                }
                else
                {
                    // A StartupPage node naming one of the two layouts selects that window;
                    // anything else falls back to MainWindowTorritix.
                    if (ExternalGUIConfiguration != null && ExternalGUIConfiguration.NavigationNodeCollection != null)
                    {
                        NavigationNode navNode = ExternalGUIConfiguration.NavigationNodeCollection.FindNavigationNode("StartupPage");
                        if (navNode != null && navNode is ObjectNode)
                        {
                            ObjectNode node = navNode as ObjectNode;

                            if (node.ClassName.Equals("RalvoNia.Torritix.TorritixCSMBLayout"))
                            {
                                firstPage = new MainWindowTorritixCSMB();
                            }
                            else if(node.ClassName.Equals("RalvoNia.Torritix.TorritixBCLayout"))
                            {
                                firstPage = new MainWindowDELLBC();
                            }
                        }
                    }
                    if (firstPage == null)
                    {
                        firstPage = new MainWindowTorritix();
                    }
                }

                firstPage.Show();
            }
        }

        /**
        * Language setting sharing with IDTSTLang.dll and IDTSTWrapper.dll
        * Read Config_Lang from Software\\ZALNORIA\\Config\\Shared and notify the lang ID using
        * STLangInterface.STLocalizeSetLangID; without it, take the lang ID from the OS default.
        * Arabic and Hebrew get right-to-left flow direction.
        * **/
        void GetLanguageSetting()
        {
            Object regValue = null;
            // Opened read-only under HKLM. A missing key leaves regValue null and falls through to
            // the OS language.
            RegistryKey rckShared = Registry.LocalMachine.OpenSubKey(@"Software\ZALNORIA\Config\Shared\");
            if (rckShared != null)
            {
                try
                {
                    regValue = rckShared.GetValue("Config_Lang");
                }
                catch(Exception exp)
                {
                }
                rckShared.Close();
            }

            Int16 LanguageID = 0;
            if (regValue != null)// in regestry already
            {
                // For example, a stored 0x0401 (1025) gives LanguageID 1025 and RightToLeft below.
                LanguageID = Convert.ToInt16(regValue);
                try
                {
                    IDTSTLangAPI.STLangInterface.STLocalizeSetLangID(LanguageID);
                }
                catch(Exception exp)
                {
                }
            }
            else// not exsits
            {                
                // Init using from OS language setting
                LanguageID = (Int16)IDTSTLangAPI.STLangInterface.STLocalizeGetLangID();
            }

            // Only the two listed IDs flip the layout. Every other ID, including 0 from an
            // unreadable OS language, is LeftToRight.
            switch(LanguageID)
            {
                case 0x0401:// ARAB
                case 0x040d:// HEBR
                    flowDir = FlowDirection.RightToLeft;
                    break;
                default:
                    flowDir = FlowDirection.LeftToRight;
                    break;
            }

        }


        /// <summary>
        /// Walks the navigation resource nodes and loads each EmbedResourceNode through
        /// GUIHelper.LoadResource. Other node types are skipped. A null collection loads nothing.
        /// </summary>
        private void LoadResources(ResourceNodeCollection nodeCollection)
        {
            if (nodeCollection == null)
            {
                return;
            }

            foreach (ResourceNode resNode in nodeCollection)
            {
                if (resNode is EmbedResourceNode)
                {
                    EmbedResourceNode embeddedResNode = resNode as EmbedResourceNode;
                    GUIHelper.LoadResource(string.Format("pack://application:,,,/{0};component/{1}", embeddedResNode.AssemblyName, embeddedResNode.FileName));
                }
            }
        }

        /// <summary>
        /// Reads IDTNGUI.startup from the OEM folder one level above the executable. A missing,
        /// unreadable or unparsable file shows a message, shuts down and leaves startupSetting null.
        /// </summary>
        private void LoadStartupSetting()
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            // For example, an executable in C:\App\Bin resolves to
            // C:\App\Bin\..\OEM\IDTNGUI.startup, so the OEM folder sits beside Bin.
            string strPath = Path.Combine(
                                                Path.GetDirectoryName(assem.Location),
                                                @"..\OEM\IDTNGUI.startup"
                                               );
            try
            {
                if (!File.Exists(strPath))
                {
                    MessageBox.Show("Cannot find .startup file!");
                    Application.Current.Shutdown(0);
                    return;
                }
                App.startupSetting = StartupSetting.FromFile(strPath);

                if (App.startupSetting == null)
                {
                    MessageBox.Show("Failed to load .startup file!");
                    Application.Current.Shutdown(0);
                    return;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Failed to load .startup file!");
                Application.Current.Shutdown(0);
            }
        }

    }// end of class App
}
