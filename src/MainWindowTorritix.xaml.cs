/*
 * A popup window lists the jack types for one audio device and port and applies the matching
 * output mode when a type is selected. The device handle and port come from the command line in
 * Window_Loaded, or later from message 0x8002 that a second launcher instance posts. Both paths go
 * through InitDevTypeList, which fills deviceListBox through addDevTypeItem. A selection change
 * queues updateSpeakerConfigOnJackDetect, which drives maxxAudio, SRSAPO or SRSPremium, in that
 * order of preference. The window slides up from the bottom of the work area and shuts the
 * application down 15 seconds after it loses activation. SelectedDeviceConverter compares bound
 * values with App.deviceId.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Reflection;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Interop;
using System.Globalization;
using System.IO;
using System.Diagnostics;

using ZALNORIAAudioAPI;
using RalvoNia;
using System.Timers;
using ZALNORIAAudioAPI.Interfaces;

using Drawing = System.Drawing;
using Forms = System.Windows.Forms;

namespace RalvoNia.Launcher
{
    /// <summary>
    /// Interaction logic for MainWindowTorritix.xaml
    /// </summary>
    public partial class MainWindowTorritix : Window
    {
        Forms.NotifyIcon notifyIcon;
        HwndSource hwndSource;
        bool closed = false;
        /// <summary>
        /// Zero means no device was given. InitDevTypeList then lists generic types, and selection
        /// changes are ignored.
        /// </summary>
        int devHandle = 0;
        ZALNORIADevice device = null;
        /// <summary>
        /// Port id matched against ZALNORIAPort.ID. It is only consulted when devHandle is nonzero.
        /// </summary>
        uint portID = 0;
        /// <summary>
        /// Drives which list item is selected and which output mode is written. It starts as
        /// DEVICE_SPEAKER and follows curDevPort after each selection.
        /// </summary>
        EIDTDeviceType curDeviceType = EIDTDeviceType.DEVICE_SPEAKER;
        /// <summary>
        /// Window_Loaded reads the SRS interfaces only when maxxAudio is null. The output-mode code
        /// checks them in the same order.
        /// </summary>
        IDTAPOMaxxAudio maxxAudio = null;
        IDTAPOSRS SRSAPO = null;
        IDTAPOSRSPremium SRSPremium = null;
        int iconHeight = 0;
        /// <summary>
        /// The matched port of device. It is null when no device or port matched, and then
        /// selections do not change curDeviceType.
        /// </summary>
        ZALNORIAPort curDevPort = null;

        /// <summary>
        /// Static so XAML can reach the converter through the SelectedDeviceConverter property.
        /// </summary>
        private static SelectedDeviceConverter selectedDeviceConverter = new SelectedDeviceConverter();

        public static SelectedDeviceConverter SelectedDeviceConverter
        {
            get { return selectedDeviceConverter; }
        }

        /// <summary>
        /// Applies the language flow direction, then places the window off-screen below the work
        /// area so the slide animation in Window_Loaded can raise it. It also localizes the labels,
        /// keeping the XAML text when LoadString returns empty.
        /// </summary>
        public MainWindowTorritix()
        {
            this.FlowDirection = App.FlowDir;
            InitializeComponent();
            if(!App.bFoundResouceFile)
            {
                MessageBox.Show("Faied to load resource file!");
                Application.Current.Shutdown(0);
            }
            else
            {
                this.Title = App.strMainWindowTitle;
                iconHeight = Forms.SystemInformation.IconSize.Height;
                // For example, a work area right edge of 1920 and Width 300 give Left 1615 at
                // other icon sizes, 1225 at icon height 40, and 975 at icon height 48.
                if (iconHeight == 40)
                {
                    this.Left = Forms.SystemInformation.WorkingArea.Right - this.Width - 5 - 390;
                }
                else if (iconHeight == 48)
                {
                    this.Left = Forms.SystemInformation.WorkingArea.Right - this.Width - 5 - 640;
                }
                else
                {
                    this.Left = Forms.SystemInformation.WorkingArea.Right - this.Width - 5;
                }
                // Starts 50 pixels below the slide's start point, so the window stays out of view
                // until the animation runs.
                this.Top = getRealBottom() + 50;
                string resString;
                resString = App.LoadString("IDS_NETGUI_DEVICE_NOTIFICATION");
                if (!string.IsNullOrEmpty(resString))
                {
                    this.textDevNotify.Text = resString;
                }
                resString = App.LoadString("IDS_JACK_PLUGGED");
                if (!string.IsNullOrEmpty(resString))
                {
                    this.textJackPlugged.Text = resString;
                }
                resString = App.LoadString("IDS_SYSTRAY_LAUNCH_CPL");
                if (!string.IsNullOrEmpty(resString))
                {
                    this.openTorritixAudio.Content = resString;
                }

                resString = App.LoadString("IDS_NETGUI_DEVICE_NOTIFICATION_DES");
                if (!string.IsNullOrEmpty(resString))
                {
                    this.checkboxDeviceNotifyDes.Text = resString;
                }

                int status = 0;
                string subKey = "IsCyberel";
                string appName = "";
                uint ret = 0;
                // A zero status with a nonzero value stored under the global IsCyberel setting
                // switches the title text; any other result keeps the current title.
                status = this._StorageCtrl.GetStorageInteger(ZALNORIA_EStorage_Settings.GLOBAL, ZALNORIA_EApp.GLOBAL, appName, subKey, out ret);
                if(status == 0 && ret > 0)
                {
                    this.txtTitle.Text = "Cyberel Audio";
                }
            }
        }

        /// <summary>
        /// Gives the baseline the window slides up from. It is the work area bottom, raised by 210
        /// or 340 pixels at icon heights 40 and 48 to match the Left offsets in the constructor.
        /// </summary>
        private int getRealBottom()
        {
            int ret;
            ret = Forms.SystemInformation.WorkingArea.Bottom;// the work area does not include taskbar
            if (iconHeight == 40)
            {
                ret = Forms.SystemInformation.WorkingArea.Bottom - 210;
            }
            else if (iconHeight == 48)
            {
                ret = Forms.SystemInformation.WorkingArea.Bottom - 340;
            }
            return ret;
        }

        /// <summary>
        /// Hides the window behind a tray icon. Double-click or Open shows it again, and Exit sets
        /// closed so Window_Closing lets the close through.
        /// </summary>
        private void InitTray()
        {
            this.Visibility = Visibility.Hidden;

            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.Text = "Torritix Audio By ZALNORIA";
            notifyIcon.Icon = Properties.Resources.PCAudio;
            notifyIcon.Visible = true;

            notifyIcon.MouseClick += new Forms.MouseEventHandler(notifyIcon_MouseClick);
            notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);

            // Initialize contextMenuTray
            Forms.MenuItem openMenuItem = new Forms.MenuItem("Open");
            Forms.ToolStripSeparator separator = new Forms.ToolStripSeparator();
            Forms.MenuItem exitMenuItem = new Forms.MenuItem("Exit");

            openMenuItem.Click += new EventHandler(open_Click);
            exitMenuItem.Click += new EventHandler(exit_Click);

            notifyIcon.ContextMenu = new Forms.ContextMenu(new Forms.MenuItem[] {  openMenuItem, exitMenuItem });


        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// closed must be set before Close, or Window_Closing cancels the close.
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e)
        {
            closed = true;
            Close();
        }

        /// <summary>
        /// Launches IDTNGUI.exe from this executable's folder, passing the matched device's
        /// DeviceID when there is one, and then ends this application.
        /// </summary>
        private void openTorritixAudio_Click(object sender, RoutedEventArgs e)
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            string curExe = Path.Combine(Path.GetDirectoryName(assem.Location), "IDTNGUI.exe");

            if(device != null)
            {
                Process.Start(curExe, device.DeviceID);
            }
            else
            {
                Process.Start(curExe);
            }
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Runs after the window handle exists. It picks the audio-processing interface, parses the
        /// launch arguments, fills the list, binds the notification checkbox, installs the message
        /// hook and starts the slide.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception in this block skips the rest of it. For example, a non-numeric
                // device argument leaves devHandle 0 and portID unparsed.
                maxxAudio = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.WavesFun;
                if (maxxAudio == null)
                {
                    SRSAPO = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSFun;
                    SRSPremium = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSPremiumFun;
                    if (SRSAPO != null)
                    {
                        SRSAPO.SRSPlatform = eSRSPlatform.PLATFORM_PC;
                    }
                }


                // try get device id & port id from process parameters
                if (App.deviceId != string.Empty)
                {
                    devHandle = Convert.ToInt32(App.deviceId);
                }
                if (App.portId != string.Empty)
                {
                    portID = Convert.ToUInt32(App.portId);
                }
            }
            catch (Exception)
            {
            }

            // Runs after parsing, so devHandle and portID already hold the command-line values, or
            // 0 when they were absent.
            InitDevTypeList();

            Binding bindingCheckShowDialog;
            try
            {
                bindingCheckShowDialog = new Binding();
                // Binds the checkbox to AdvSettings.PopupEventDialog. Failure to reach the
                // enumerator leaves the checkbox unbound.
                bindingCheckShowDialog.Source = ObjectProvider.Instance.ZALNORIADeviceEnumerator.AdvSettings;
                bindingCheckShowDialog.Path = new PropertyPath("PopupEventDialog");
                this.checkboxDeviceNotify.SetBinding(CheckBox.IsCheckedProperty, bindingCheckShowDialog);
            }
            catch (Exception)
            {
            }

            WindowInteropHelper wih = new WindowInteropHelper(this);
            // The hook can only be installed once the HWND exists, so message 0x8002 is handled
            // from this point on.
            hwndSource = HwndSource.FromHwnd(wih.Handle);
            hwndSource.AddHook(new HwndSourceHook(this.HwndSourceHook));
            Trace.WriteLine("CYROREX: MainWindow created, handle=" + wih.Handle.ToString());

            // slide Animation
            DoubleAnimation animation = new DoubleAnimation();
            animation.Completed += new EventHandler(OnAnimationCompleted);
            // For example, a bottom of 1040 and Height 200 slide Top from 1040 to 835 over 500 ms.
            animation.From = getRealBottom();
            animation.To = (getRealBottom() - this.Height - 5);
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            this.BeginAnimation(Window.TopProperty, animation);
        }

        /// <summary>
        /// Rebuilds the list in one of three ways. A zero devHandle lists five generic types and
        /// selects the first. A matched device and port list that port's possible types, enabled.
        /// Otherwise two disabled defaults are listed.
        /// </summary>
        private void InitDevTypeList()
        {
            // Init the device port type list
            bool devFound = false;
            bool portlFound = false;
            // Reset so a device or port from an earlier message does not carry over when the new
            // one is missing. Clearing the list may itself raise SelectionChanged.
            curDevPort = null;
            device = null;
            deviceListBox.Items.Clear();

            if (devHandle !=0 )
            {
                // Linear search by DeviceHandle. The first match wins and ends the loop.
                for (int i = 0; i < ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList.Count; i++)
                {
                    if (ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[i].DeviceHandle == devHandle)
                    {
                        device = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[i];
                        devFound = true;
                        if (device.PortList != null && device.PortList.Count > 0)
                        {
                            foreach (ZALNORIAPort port in device.PortList)
                            {
                                // Only the first port whose ID equals portID is used. A device
                                // with no ports leaves curDevPort null.
                                if (port.ID == portID)
                                {
                                    portlFound = true;
                                    curDevPort = port;
                                    break;
                                }
                            }
                                                    }
                        break;
                    }
                }//end for

                if (devFound)
                {
                   if(portlFound  && curDevPort != null)
                    {// add the device's supported port type to the list
                        // curDeviceType is taken from the port before items are added, so
                        // addDevTypeItem selects the port's current type.
                        curDeviceType = curDevPort.DeviceType;
                        int i = 0;
                        // PossibleDeviceTypesNameLocId is read with the same running index, so
                        // entry i names PossibleDeviceTypes entry i.
                        foreach (EIDTDeviceType type in curDevPort.PossibleDeviceTypes)
                        {
                            addDevTypeItem(type, curDevPort.JackSequence, true, curDevPort.PossibleDeviceTypesNameLocId[i++]);
                        }
                    }
                    else
                    {//add default type
                        // Disabled items: the device or port is unknown, so the user cannot pick a
                        // type.
                        addDevTypeItem(EIDTDeviceType.DEVICE_HEADPHONE, 0, false, "IDS_JACK_HP");
                        addDevTypeItem(EIDTDeviceType.DEVICE_SPEAKER, 0, false, "IDS_SPEAKER_BOX");
                    }
                }
                else
                {//add default type
                    addDevTypeItem(EIDTDeviceType.DEVICE_HEADPHONE, 0, false, "IDS_JACK_HP");
                    addDevTypeItem(EIDTDeviceType.DEVICE_SPEAKER, 0, false, "IDS_SPEAKER_BOX");
                }
            }
            else
            {
                // With the default curDeviceType DEVICE_SPEAKER, addDevTypeItem selects index 1
                // here. The SelectedIndex assignment below then moves the selection back to 0.
                addDevTypeItem(EIDTDeviceType.DEVICE_HEADPHONE, 0, true, "IDS_JACK_HP");
                addDevTypeItem(EIDTDeviceType.DEVICE_SPEAKER, 0, true, "IDS_JACK_FRONT");
                addDevTypeItem(EIDTDeviceType.DEVICE_MIC_EXTERNAL, 0, true, "IDS_MIC_BOX");
                addDevTypeItem(EIDTDeviceType.DEVICE_LINEIN, 0, true, "IDS_JACK_LINEIN");
                addDevTypeItem(EIDTDeviceType.DEVICE_UNKNOWN, 0, false, "IDS_JACK_UNKNOWN");

                deviceListBox.SelectedIndex = 0;// select the first item by default
            }
        }

        private void OnAnimationCompleted(object sender, EventArgs e)
        {
        }

        private void notifyIcon_MouseClick(object sender, EventArgs e)
        {

        }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
        }

        private void open_Click(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
        }

        private void exit_Click(object sender, EventArgs e)
        {
            closed = true;
            Close();
        }

        /// <summary>
        /// Cancels every close unless closed was set by close_Click or exit_Click. When it was set,
        /// the tray icon is disposed so it does not linger after exit.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !closed;
            if (closed == true && notifyIcon != null)
            {
                notifyIcon.Dispose();
            }
        }


        /// <summary>
        /// Created lazily on the first deactivation. Once it fires, SafeAutoHide disposes it and
        /// sets it to null.
        /// </summary>
        private System.Timers.Timer autoHideTimer;

        /// <summary>
        /// Creates the timer once with a 15000 ms interval, or restarts the existing one, so the
        /// count always begins again from zero.
        /// </summary>
        private void StartAutoHideTimer()
        {
            if (autoHideTimer == null)
            {
                autoHideTimer = new System.Timers.Timer();
                autoHideTimer.Interval = 15000;
                autoHideTimer.Elapsed += new ElapsedEventHandler(OnAutoHidetTimer_Elapsed);
                autoHideTimer.Enabled = true;
            }

            autoHideTimer.Start();
        }
        private delegate void AutoHideDelegate();
        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the shutdown is marshalled to the window's
        /// dispatcher.
        /// </summary>
        private void OnAutoHidetTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // make effect in the UI thread
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new AutoHideDelegate(SafeAutoHide));
        }

        /// <summary>
        /// Stops and disposes the timer, then ends the whole application, not only this window. An
        /// exception is written to debug output.
        /// </summary>
        private void SafeAutoHide()
        {
            // clean timer
            try
            {
                autoHideTimer.Stop();
                autoHideTimer.Dispose();
                autoHideTimer = null;
                Application.Current.Shutdown();
            }
            catch (Exception exp)
            {

                Debug.WriteLine("====Close timer failed, reason:" + exp);
            }
        }

        /// <summary>
        /// Adds one list item with the data template for devType and a localized label. It selects
        /// the new item when devType equals curDeviceType. An empty devNameID adds nothing.
        /// </summary>
        void addDevTypeItem(EIDTDeviceType devType, byte seq, bool bEnabled, string devNameID)
        {
            ListBoxItem item = null;
            int index = -1;

            if (string.IsNullOrEmpty(devNameID))
            {
                return;
            }
            
            if (deviceListBox.Items.Count > 0)
            {
                // check if the item already exists in the list
                bool bExist = false;
                // Items are told apart by Tag, which holds devNameID. Two types with the same name
                // ID give only one item, the first one added.
                foreach (ListBoxItem existItem in deviceListBox.Items)
                {
                    string strTag = existItem.Tag as string;
                    if (strTag != null && devNameID == strTag)
                    {
                        bExist = true;
                        break;
                    }
                }
                if (bExist)
                {
                    return;// the item already exists!
                }
            }

            //initialize the item
            item = new ListBoxItem();
            item.Tag = devNameID;
            item.IsEnabled = bEnabled;


            try
            {
                string dataTemplate = "";
                // DEVICE_SPKR_FRONT shares the speaker template. Types not listed, such as
                // DEVICE_UNKNOWN, use DataTemplate_OtherDevice.
                switch (devType)
                {
                    case EIDTDeviceType.DEVICE_LINEIN:
                        dataTemplate = "DataTemplate_Linein";
                        break;
                    case EIDTDeviceType.DEVICE_MIC_EXTERNAL:
                        dataTemplate = "DataTemplate_Mic";
                        break;
                    case EIDTDeviceType.DEVICE_HEADPHONE:
                        dataTemplate = "DataTemplate_Headphone";
                        break;
                    case EIDTDeviceType.DEVICE_SPEAKER:
                    case EIDTDeviceType.DEVICE_SPKR_FRONT:
                        dataTemplate = "DataTemplate_Speaker";                       
                        break;
                    default:
                        dataTemplate = "DataTemplate_OtherDevice";
                        break;
                }
                DataTemplate temp = Application.Current.FindResource(dataTemplate) as DataTemplate;
                // The template root must be a StackPanel, and its first TextBlock gets the label.
                // If anything here throws, the item is still added, without content.
                item.Content = temp.LoadContent();
                StackPanel panel = item.Content as StackPanel;
                TextBlock devName = GUIHelper.FindChild<TextBlock>(panel, null);
                if (devName != null)
                {
                    devName.Text = App.LoadString(devNameID);
                }
            }
            catch (Exception)
            {
            }

            //add it to the list
            index = deviceListBox.Items.Add(item);
            //select the current device type
            if (curDeviceType == devType && index >= 0)
            {
               // When several added types match curDeviceType, the last one added ends up
               // selected. Setting SelectedIndex raises deviceListBox_SelectionChanged.
               deviceListBox.SelectedIndex = index;
            }            
        }

        /// <summary>
        /// Ignored while no device handle is known. Otherwise the update is queued at Background
        /// priority, so it runs after the current list rebuild or input handling and reads the
        /// final SelectedIndex.
        /// </summary>
        private void deviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (devHandle == 0)
            {
                return;
            }
            
            if (deviceListBox.SelectedItem != null && deviceListBox.SelectedItem is ListBoxItem)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new UpdateSpeakerCfgDelegate(updateSpeakerConfigOnJackDetect));
            }                
        }
       
        private delegate void UpdateSpeakerCfgDelegate();
        /// <summary>
        /// Passes the list position to the port and then reads curDevPort.DeviceType back. Only
        /// headphone and speaker types cause an output-mode write.
        /// </summary>
        private void updateSpeakerConfigOnJackDetect()
        {
            if (devHandle == 0)
            {
                return;
            }
            if(curDevPort != null)
            {
                // Assumes list positions line up with the port's PossibleDeviceTypes order, as
                // InitDevTypeList adds them.
                curDevPort.SelectedIndex = deviceListBox.SelectedIndex;
                curDeviceType = curDevPort.DeviceType;
            }
            if (curDeviceType == EIDTDeviceType.DEVICE_HEADPHONE || curDeviceType == EIDTDeviceType.DEVICE_SPEAKER)
            {
                if (maxxAudio != null)
                {
                    setMaxxAudioOutMode();
                }
                else if (SRSAPO != null)
                {
                    // Both SRS branches call setSRSOutMode, which chooses between SRSAPO and
                    // SRSPremium itself.
                    setSRSOutMode();
                }
                else if (SRSPremium != null)
                {
                    setSRSOutMode();
                }
            }
        }

        /// <summary>
        /// Selects spkconfig by its position in device.SpeakerConfig.ConfigList. When the value is
        /// not in the list, the selection is left unchanged. device must be non-null.
        /// </summary>
        private void setSpeakerConfig(eSpeakerConfig spkconfig)
        {
            int i = 0;
            foreach (eSpeakerConfig spkCfg in device.SpeakerConfig.ConfigList)
            {
                if (spkCfg == spkconfig)
                {
                    device.SpeakerConfig.SelectedConfig = i;
                    break;
                }
                ++i;
            }
        }

        /// <summary>
        /// Creates the storage control on first use and reuses it afterwards. The constructor and
        /// setMaxxAudioOutMode share the same instance.
        /// </summary>
        private ZALNORIAAudioAPI.Interfaces.IStorageCtrl _StorageCtrl
        {
            get
            {
                if (_RawStorageCtrl == null)
                {
                    _RawStorageCtrl = new ZALNORIAAudioAPI._StorageCtrl() as ZALNORIAAudioAPI.Interfaces.IStorageCtrl;
                }
                return _RawStorageCtrl;
            }
        }
        private ZALNORIAAudioAPI.Interfaces.IStorageCtrl _RawStorageCtrl;
        private void setMaxxAudioOutMode()
        {
            if (maxxAudio == null)
            {
                return;
            }
            // The mode saved for this device type is read from AUDIOGUI app storage under WAVES,
            // with Headphone or Speaker as the value name. It replaces the default only when the
            // read succeeds (status 0).
            string devName = "Speaker";
            string subKey = "WAVES";
            // The fallback for any type other than headphone or speaker. The caller only reaches
            // this method for those two types.
            uint outMode = (uint)eMaxxRenderMode.HEADPHONE_STEREO;
            uint savedMode;
            switch (curDeviceType)
            {
                case EIDTDeviceType.DEVICE_HEADPHONE:
                    devName = "Headphone";
                    outMode = (uint)eMaxxRenderMode.HEADPHONE_STEREO;
                    if (_StorageCtrl.GetStorageInteger(ZALNORIA_EStorage_Settings.APP_INT, ZALNORIA_EApp.AUDIOGUI, subKey, devName, out savedMode) == 0)
                    {
                        outMode = savedMode;
                    }
                    break;
                case EIDTDeviceType.DEVICE_SPEAKER:
                    devName = "Speaker";
                    // Speakers default to SPEAKER_QUAD when no stored value can be read.
                    outMode = (uint)eMaxxRenderMode.SPEAKER_QUAD;
                    if (_StorageCtrl.GetStorageInteger(ZALNORIA_EStorage_Settings.APP_INT, ZALNORIA_EApp.AUDIOGUI, subKey, devName, out savedMode) == 0)
                    {
                        outMode = savedMode;
                    }
                    break;
            }            
            maxxAudio.OutputMode = (int)outMode;
        }

        /// <summary>
        /// Maps headphone to stereo_headphone and everything else to stereo_speaker. It writes the
        /// mode to SRSAPO when present, otherwise to SRSPremium, then calls SyncSRS on that object.
        /// </summary>
        private void setSRSOutMode()
        {
            if (SRSAPO == null && SRSPremium == null)
            {
                return;
            }
            int nSRSMode = (int)eSRSMode.stereo_speaker;
            switch (curDeviceType)
            {
                case EIDTDeviceType.DEVICE_HEADPHONE:
                    nSRSMode =(int) eSRSMode.stereo_headphone;
                    break;
                case EIDTDeviceType.DEVICE_SPEAKER:
                    nSRSMode = (int)eSRSMode.stereo_speaker;
                    break;
            }

            if (SRSAPO != null)
            {
                SRSAPO.SpkModeForPopupWin = nSRSMode;
                SRSAPO.SyncSRS();
            }
            else
            {
                SRSPremium.SpkModeSelected = nSRSMode;
                SRSPremium.SyncSRS();
            }
        }

        /// <summary>
        /// Receives message 0x8002 posted by a second launcher instance, with the device handle in
        /// wParam and the port in lParam. It rebuilds the list for that device and returns zero for
        /// every message.
        /// </summary>
        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 0x8002)
            {
                int nDev = (int)wParam;
                // Going through long turns a negative port into a large unsigned value; for
                // example, -1 becomes 4294967295.
                uint uPort = (uint)(long)lParam;
                Trace.WriteLine("CYROREX: HwndSourceHook mainwindow recieved message. nDev=" + nDev.ToString() + " uPort=" + uPort.ToString());
                

                // A zero device or port, as sent when the second instance had no usable arguments,
                // leaves the current list untouched and the message unhandled.
                if (nDev != 0 && uPort != 0)
                {
                    devHandle = nDev;
                    portID = uPort;
                    InitDevTypeList();
                    handled = true;

                    // start the timer
                    if(autoHideTimer != null)
                    {
                        // The timer is restarted only if it already exists. Before the first
                        // deactivation, a message does not start the auto-hide countdown.
                        autoHideTimer.Stop();
                        StartAutoHideTimer();
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Stops the countdown while the user interacts with the window. The Deactivated event
        /// starts it again.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if(autoHideTimer != null)
            {
                autoHideTimer.Stop();
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            StartAutoHideTimer();
        }
    } // end of class MainWindowTorritix


    /// <summary>
    /// True when the bound value's string form equals App.deviceId. For example, 1234 matches
    /// "1234". Convert.ToString(null) gives an empty string, so null matches when no device
    /// argument was given.
    /// </summary>
    [ValueConversion(typeof(string), typeof(bool))]
    public class SelectedDeviceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string svalue = System.Convert.ToString(value);
            if (svalue == App.deviceId)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so bindings that use this converter must be one-way.
            throw new NotImplementedException();
        }
    }

}
