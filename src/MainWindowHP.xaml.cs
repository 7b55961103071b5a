/*
 * Shows a small popup window for one audio port, lets the user pick what kind of device is plugged
 * into it, and applies a matching output mode to whichever sound-effect interface is present. The
 * device handle and port id come from App.deviceId and App.portId when the window loads, or later
 * from window message 32770, and both paths rebuild the list through InitDevTypeList. A change of
 * list selection is posted back through the dispatcher to updateSpeakerConfigOnJackDetect, which
 * writes the choice to the port and then calls setMaxxAudioOutMode or setSRSOutMode. Deactivating
 * the window starts a 15-second timer that shuts the application down, and activating it again
 * stops the timer. Closing is cancelled unless the closed flag has been set first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.ComponentModel;
using System.Timers;
using System.Diagnostics;
using ZALNORIAAudioAPI;
using ZALNORIAAudioAPI.Interfaces;
using Microsoft.Win32;

namespace RalvoNia.Launcher
{
    /// <summary>
    /// Interaction logic for MainWindowHP.xaml
    /// </summary>
    /// 
    public partial class MainWindowHP : Window
    {
        #region members

        /// <summary>
        /// Tray icon built by InitTray; Window_Closing disposes it only on a real close (closed
        /// set).
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon = null;
        private HwndSource hwndSource;
        /// <summary>
        /// Gate for Window_Closing: any Close() call made while this is false is cancelled, so set
        /// it to true before calling Close().
        /// </summary>
        private bool closed = false;

        /// <summary>
        /// Handle of the selected device; 0 means none, and InitDevTypeList,
        /// deviceListBox_SelectionChanged and updateSpeakerConfigOnJackDetect take their no-device
        /// paths on 0.
        /// </summary>
        private int devHandle = 0;
        private ZALNORIADevice device;
        private UInt32 portID = 0;
        /// <summary>
        /// Effect interfaces; Window_Loaded reads SRSAPO and SRSPremium only when maxxAudio comes
        /// back null.
        /// </summary>
        private IDTAPOMaxxAudio maxxAudio = null;
        private IDTAPOSRS SRSAPO = null;
        private IDTAPOSRSPremium SRSPremium = null;
        /// <summary>
        /// System icon height read in the constructor; the values 40 and 48 pick fixed position
        /// offsets there and in getRealBottom.
        /// </summary>
        private int iconHeight = 0;

        /// <summary>
        /// Type of the current port; addDevTypeItem selects the list item whose type equals this
        /// value.
        /// </summary>
        private EIDTDeviceType curDeviceType = EIDTDeviceType.Speaker;

        /// <summary>
        /// Port matching portID, set by InitDevTypeList and left null when no port matches;
        /// CreateJacks and updateSpeakerConfigOnJackDetect read it.
        /// </summary>
        private ZALNORIAPort curDevPort = null;
        private delegate void UpdateSpeakerCfgDelegate();

        ZALNORIAPortMap _ZALNORIAPortMap = null;

        /// <summary>
        /// Created lazily by StartAutoHideTimer, so it stays null until the window is first
        /// deactivated; SafeAutoHide sets it back to null.
        /// </summary>
        private System.Timers.Timer autoHideTimer = null;
        private delegate void AutoHideDelegate();
        /// <summary>
        /// Backing field for the lazily created _StorageCtrl property.
        /// </summary>
        private IStorageCtrl _RawStorageCtrl;

        #endregion
        #region Initialization

        /// <summary>
        /// Returns the single shared converter that the static field initializer creates once.
        /// </summary>
        public static SelectedDeviceConverter SelectedDeviceConverter
        {
            get { return selectedDeviceConverter; }
        }
        static SelectedDeviceConverter selectedDeviceConverter = new SelectedDeviceConverter();

        /// <summary>
        /// The flow direction is set before InitializeComponent so that the loaded XAML picks up
        /// the application's layout direction.
        /// </summary>
        public MainWindowHP()
        {
            this.FlowDirection = App.FlowDir;
            InitializeComponent();

            this.Title = App.strMainWindowTitle;

            // Left is worked out from the work area's right edge, for example Right 1920, Width
            // 300 and icon height 40 give 1920 - 300 - 5 - 390 = 1225.
            iconHeight = System.Windows.Forms.SystemInformation.IconSize.Height;
            if (iconHeight == 40)
            {
                this.Left = ((System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5) - 390);
            }
            else if (iconHeight == 48)
            {
                this.Left = ((System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5) - 640);
            }
            else
            {
                this.Left = System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5;
            }

            // Starts the window 50 units below the point where the entry animation in
            // Window_Loaded begins, so the first animation frame moves it up.
            this.Top = getRealBottom() + 50;

            // Each localized string replaces the text from the XAML only when it loads as
            // non-empty, so a missing resource keeps the markup default.
            string retstr = App.LoadString("IDS_NETGUI_DEVICE_NOTIFICATION");
            if (!string.IsNullOrEmpty(retstr))
            {
                textDevNotify.Text = retstr;
            }

            retstr = App.LoadString("IDS_JACK_PLUGGED");
            if (!string.IsNullOrEmpty(retstr))
            {
                textJackPlugged.Text = retstr;
            }

            retstr = App.LoadString("IDS_SYSTRAY_LAUNCH_CPL");
            if (!string.IsNullOrEmpty(retstr))
            {
                Text_LaunchGUI.Text = retstr;
            }

            retstr = App.LoadString("IDS_NETGUI_DEVICE_NOTIFICATION_DES");
            if (!string.IsNullOrEmpty(retstr))
            {
                checkboxDeviceNotifyDes.Text = retstr;
            }

            int nRes = 0;
            string idtstrKey = "IsCyberel";
            string idtstrAppStr = "";
            UInt32 ucyberel = 0;

            // A return of 0 means the read succeeded; only then, and only when the stored value is
            // positive, is the title replaced with the fixed label.
            nRes = _StorageCtrl.GetStorageInteger(ZALNORIA_EStorage_Settings.ZALNORIA_ESettings_App, ZALNORIA_EApp.ZALNORIA_E_App_PA, idtstrAppStr, idtstrKey, out ucyberel);
            if (nRes == 0 && ucyberel > 0)
            {
                txtTitle.Text = "Cyberel Audio";
            }
        }
        /// <summary>
        /// Reference bottom edge for placing the window, for example a work-area Bottom of 1040
        /// with icon height 48 gives 1040 - 340 = 700; other icon heights use Bottom unchanged.
        /// </summary>
        private int getRealBottom()
        {
            int thebottom;
            thebottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom;

            if (iconHeight == 40)
            {
                thebottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom - 210;
            }
            else if (iconHeight == 48)
            {
                thebottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom - 340;
            }
            return thebottom;
        }
        /// <summary>
        /// Hides the window and puts an icon in the tray whose double-click and Open item make the
        /// window visible again and whose Exit item closes it for real.
        /// </summary>
        private void InitTray()
        {
            this.Visibility = Visibility.Hidden;

            this.notifyIcon = new System.Windows.Forms.NotifyIcon();
            this.notifyIcon.Text = "Torritix Audio By ZALNORIA";
            this.notifyIcon.Icon = Properties.Resources.PCAudio;
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);
            this.notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);

            System.Windows.Forms.MenuItem openItem = new System.Windows.Forms.MenuItem("Open");
            System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.MenuItem exitItem = new System.Windows.Forms.MenuItem("Exit");
            openItem.Click += new EventHandler(open_Click);
            exitItem.Click += new EventHandler(exit_Click);

            // The context menu holds just these two items, in the order Open, Exit.
            System.Windows.Forms.MenuItem[] childen = new System.Windows.Forms.MenuItem[] { openItem, exitItem };

            this.notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(childen);

        }
        #endregion
        #region event handlers

        /// <summary>
        /// DragMove must run while the left button is down, which this handler guarantees, and it
        /// lets the user drag the borderless window.
        /// </summary>
        private void Window_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Sets closed before calling Close so that Window_Closing does not cancel it.
        /// </summary>
        private void close_Click(object sender, RoutedEventArgs e)
        {
            closed = true;
            Close();
        }
        /// <summary>
        /// Starts IDTNGUI.exe from the folder of the running assembly, passing the device's
        /// DeviceID as the argument when a device was resolved, and then ends this application.
        /// </summary>
        private void openTorritixAudio_Click(object sender, RoutedEventArgs e)
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            string curDir = System.IO.Path.GetDirectoryName(asm.Location);
            string exePath = System.IO.Path.Combine(curDir, "IDTNGUI.exe");

            if (device != null)
            {
                System.Diagnostics.Process.Start(exePath, device.DeviceID);
            }
            else
            {
                System.Diagnostics.Process.Start(exePath);
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// The load steps run in order: resolve the effect interfaces and ids, build the list
        /// (which sets curDevPort), build the jack row that reads curDevPort, bind the checkbox,
        /// hook window messages, then slide the window in.
        /// </summary>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                // Each effect interface is read from the shared enumerator; when maxxAudio is
                // non-null the SRS fields stay null, so the later dispatch uses maxxAudio.
                maxxAudio = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.WavesFun;
                if (maxxAudio == null)
                {
                    SRSAPO = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSFun;
                    SRSPremium = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSPremiumFun;
                    if (SRSAPO != null)
                    {
                        SRSAPO.SRSPlatform = eSRSPlatform.SRS_PLATFORM_DESKTOP;
                    }
                }
                // Convert.ToInt32 throws on non-numeric text; the catch then skips the port id
                // parse, so portID keeps 0.
                if (App.deviceId != string.Empty)
                {
                    devHandle = Convert.ToInt32(App.deviceId);
                }
                if (App.portId != string.Empty)
                {
                    portID = Convert.ToUInt32(App.portId);
                }
            }
            catch (System.Exception ex)
            {
            }
            // Must come before CreateJacks, because CreateJacks compares jacks against
            // curDevPort.ID, which this call sets.
            InitDevTypeList();

            try
            {
                _ZALNORIAPortMap = ObjectProvider.Instance.ZALNORIADeviceEnumerator.portMap;
                CreateJacks();
            }
            catch (System.Exception ex)
            {

            }
            try
            {
                // IsChecked binds two-way by default, so toggling the checkbox writes
                // PopupEventDialog back to the advanced settings object.
                Binding binding = new Binding();
                binding.Source = ObjectProvider.Instance.ZALNORIADeviceEnumerator.AdvSettings;
                binding.Path = new PropertyPath("PopupEventDialog");
                checkboxDeviceNotify.SetBinding(CheckBox.IsCheckedProperty, binding);
            }
            catch (Exception ex)
            {
            }

            // The hook needs the window handle, which exists by the Loaded event; it routes
            // messages to HwndSourceHook.
            WindowInteropHelper windowHelper = new WindowInteropHelper(this);
            hwndSource = HwndSource.FromHwnd(windowHelper.Handle);
            hwndSource.AddHook(new HwndSourceHook(HwndSourceHook));
            Trace.WriteLine("CYROREX: MainWindow created, handle=" + windowHelper.Handle);

            // Moves Top from getRealBottom() to getRealBottom() - Height - 5 over 500 ms, for
            // example from 700 to 395 when Height is 300.
            DoubleAnimation animation = new DoubleAnimation();
            animation.Completed += new EventHandler(OnAnimationCompleted);
            animation.From = getRealBottom();
            animation.To = (getRealBottom() - this.Height - 5);
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            this.BeginAnimation(Window.TopProperty, animation);
        }

        /// <summary>
        /// Rebuilds the device-type list from devHandle and portID; curDevPort and device are reset
        /// to null first, so a stale port never survives a failed lookup.
        /// </summary>
        private void InitDevTypeList()
        {
            bool bExistDevice = false;
            bool bExistPort = false;

            curDevPort = null;
            device = null;

            deviceListBox.Items.Clear();

            // With a handle, the device and the port are looked up separately by linear search,
            // and the first match wins in each list.
            if (devHandle != 0)
            {
                int idx = 0;

                for (idx = 0; idx < ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList.Count; idx++)
                {
                    if (ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[idx].DeviceHandle == devHandle)
                    {
                        device = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[idx];
                        bExistDevice = true;
                        break;
                    }
                }

                for (idx = 0; idx < ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports.Count; idx++)
                {
                    if (ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports[idx].ID == portID)
                    {
                        bExistPort = true;
                        curDevPort = ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports[idx];
                        break;
                    }
                }

                if (bExistDevice)
                {
                    if (bExistPort && curDevPort != null)
                    {
                        this.curDeviceType = curDevPort.DeviceType;

                        int idx1 = 0;
                        // PossibleDeviceTypes and PossibleDeviceTypesNameLocId are walked in step
                        // through idx1, so entry n of the type list is named by entry n of the id
                        // list.
                        foreach (EIDTDeviceType devType in curDevPort.PossibleDeviceTypes)
                        {
                            addDevTypeItem(devType, curDevPort.JackSequence, true, curDevPort.PossibleDeviceTypesNameLocId[idx1++]);
                        }
                    }
                    else
                    {
                        // Device found but port not found: two disabled fallback entries are
                        // shown, and neither can be picked.
                        addDevTypeItem(EIDTDeviceType.Headphone, 0, false, "IDS_JACK_HP");
                        addDevTypeItem(EIDTDeviceType.Speaker, 0, false, "IDS_SPEAKER_BOX");
                    }
                }
                else
                {
                    addDevTypeItem(EIDTDeviceType.Headphone, 0, false, "IDS_JACK_HP");
                    addDevTypeItem(EIDTDeviceType.Speaker, 0, false, "IDS_SPEAKER_BOX");
                }
            }
            else
            {
                // No device handle: five fixed entries with the last one disabled; selecting index
                // 0 does nothing further, because the selection handler returns on devHandle 0.
                addDevTypeItem(EIDTDeviceType.Headphone, 0, true, "IDS_JACK_HP");
                addDevTypeItem(EIDTDeviceType.Speaker, 0, true, "IDS_JACK_FRONT");
                addDevTypeItem(EIDTDeviceType.MicIn, 0, true, "IDS_MIC_BOX");
                addDevTypeItem(EIDTDeviceType.LineIn, 0, true, "IDS_JACK_LINEIN");
                addDevTypeItem(EIDTDeviceType.Unknown, 0, false, "IDS_JACK_UNKNOWN");
                deviceListBox.SelectedIndex = 0;
            }
        }

        private void OnAnimationCompleted(object sender, EventArgs e)
        {
        }

        private void notifyIcon_MouseClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Tray double-click and the Open menu item only show the window; neither changes its
        /// position or list.
        /// </summary>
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
        /// Cancels every close except one flagged by close_Click or exit_Click, and disposes the
        /// tray icon only on that flagged close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !closed;
            if (closed && notifyIcon != null)
            {
                this.notifyIcon.Dispose();
            }
        }
        /// <summary>
        /// Creates the 15-second timer once and reuses it; callers that want a fresh countdown call
        /// Stop first, as HwndSourceHook does.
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

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is marshalled to
        /// the UI thread with a blocking Invoke.
        /// </summary>
        private void OnAutoHidetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                                new AutoHideDelegate(SafeAutoHide));
        }

        /// <summary>
        /// Disposes the timer, clears the field so that a later StartAutoHideTimer would build a
        /// new one, and shuts the application down.
        /// </summary>
        private void SafeAutoHide()
        {
            try
            {
                autoHideTimer.Stop();
                autoHideTimer.Dispose();
                autoHideTimer = null;
                Application.Current.Shutdown();
            }
            catch (System.Exception ex)
            {
            }
        }


        /// <summary>
        /// Adds one list item for a device type, skipping empty name ids and any name id that is
        /// already in the list; the Tag holds the name id used for that duplicate check.
        /// </summary>
        private void addDevTypeItem(
            EIDTDeviceType devType,
            Byte seq,
            Boolean bEnabled,
            string devNameID
            )
        {
            ListBoxItem curItem = null;
            int itemIdx = -1;
            string dataTemplate = "";

            // Analyze device type and get localized string
            if (string.IsNullOrEmpty(devNameID))
            {
                return;
            }

            // Duplicates are found by comparing Tag strings, so two calls with the same id, for
            // example "IDS_JACK_HP", add only one item.
            if (deviceListBox.Items.Count > 0)
            {
                bool bexistItem = false;
                foreach (ListBoxItem curitm in deviceListBox.Items)
                {
                    string strCurItemName = curitm.Tag as string;
                    if (strCurItemName != null && devNameID == strCurItemName)
                    {
                        bexistItem = true;
                        break;
                    }
                }

                if (bexistItem)
                {
                    return;
                }
            }
            curItem = new ListBoxItem();
            curItem.Tag = devNameID;
            curItem.IsEnabled = bEnabled;

            try
            {
                // Speaker and Lineout share one template, and Spdifout, Unknown and every other
                // type fall back to the generic one.
                switch (devType)
                {
                    case EIDTDeviceType.LineIn:
                        {
                            dataTemplate = "DataTemplate_Linein";
                            break;
                        }
                    case EIDTDeviceType.MicIn:
                        {
                            dataTemplate = "DataTemplate_Mic";
                            break;
                        }
                    case EIDTDeviceType.Headphone:
                        {
                            dataTemplate = "DataTemplate_Headphone";
                            break;
                        }
                    case EIDTDeviceType.Speaker:
                    case EIDTDeviceType.Lineout:
                        {
                            dataTemplate = "DataTemplate_Speaker";
                            break;
                        }
                    case EIDTDeviceType.Spdifout:
                    case EIDTDeviceType.Unknown:
                        {
                            dataTemplate = "DataTemplate_OtherDevice";
                            break;
                        }
                    default:
                        {
                            dataTemplate = "DataTemplate_OtherDevice";
                            break;
                        }
                }

                // FindResource throws when the key is missing; the catch then lets the item be
                // added with empty content.
                DataTemplate template = Application.Current.FindResource(dataTemplate) as DataTemplate;
                curItem.Content = template.LoadContent();
                StackPanel panel = curItem.Content as StackPanel;
                // The first TextBlock inside the template's panel receives the localized name.
                TextBlock textBlcok = GUIHelper.FindChild<TextBlock>(panel, null);
                if (textBlcok != null)
                {
                    textBlcok.Text = App.LoadString(devNameID);
                }

            }
            catch (System.Exception ex)
            {
            }

            // Selecting the item here raises SelectionChanged, which queues an update of the
            // output mode when a device handle is set.
            itemIdx = deviceListBox.Items.Add(curItem);
            if (curDeviceType == devType && itemIdx >= 0)
            {
                deviceListBox.SelectedIndex = itemIdx;
            }
        }

        /// <summary>
        /// The update is posted at Background priority, so it runs after the list rebuild and the
        /// selection change have finished on the UI thread.
        /// </summary>
        private void deviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (devHandle == 0)
            {
                return;
            }
            if (deviceListBox.SelectedItem != null && deviceListBox.SelectedItem is ListBoxItem)
            {
                this.Dispatcher.BeginInvoke(
                 DispatcherPriority.Background,
                 new UpdateSpeakerCfgDelegate(updateSpeakerConfigOnJackDetect)
                );
            }
        }

        /// <summary>
        /// Applies the current list selection to the port, reads back the port's DeviceType, and
        /// for Headphone or Speaker sets the output mode on the first effect interface found,
        /// checking maxxAudio, then SRSAPO, then SRSPremium.
        /// </summary>
        private void updateSpeakerConfigOnJackDetect()
        {
            if (devHandle == 0)
            {
                return;
            }
            if (curDevPort != null)
            {
                // The list index is passed straight to the port, which assumes the list items
                // appear in the same order as the port's PossibleDeviceTypes.
                curDevPort.SelectedIndex = deviceListBox.SelectedIndex;
                curDeviceType = curDevPort.DeviceType;
            }

            if (curDeviceType == EIDTDeviceType.Headphone || curDeviceType == EIDTDeviceType.Speaker)
            {
                if (maxxAudio != null)
                {
                    setMaxxAudioOutMode();
                }
                else if (SRSAPO != null)
                {
                    setSRSOutMode();
                }
                else if (SRSPremium != null)
                {
                    setSRSOutMode();
                }
            }
        }

        /// <summary>
        /// Finds the position of spkconfig in the device's ConfigList and selects it; when no entry
        /// matches, the selection is left unchanged. The device must be non-null.
        /// </summary>
        private void setSpeakerConfig(eSpeakerConfig spkconfig)
        {
            int idx = 0;
            foreach (eSpeakerConfig cfg in device.SpeakerConfig.ConfigList)
            {
                if (cfg == spkconfig)
                {
                    device.SpeakerConfig.SelectedConfig = idx;
                    break;
                }
                idx++;
            }
        }

        /// <summary>
        /// Creates the storage control on first access and reuses it afterwards; the constructor is
        /// its first caller.
        /// </summary>
        private IStorageCtrl _StorageCtrl
        {
            get
            {
                if (_RawStorageCtrl == null)
                {
                    _RawStorageCtrl = new ZALNORIAAudioAPI._StorageCtrl() as IStorageCtrl;
                }
                return _RawStorageCtrl;
            }
        }

        /// <summary>
        /// Picks the output mode from the device type and lets a stored per-type value override it;
        /// for example, a Speaker with no stored value gets 2, and a Speaker whose stored value
        /// reads 3 gets 3.
        /// </summary>
        private void setMaxxAudioOutMode()
        {
            if (maxxAudio == null)
            {
                return;
            }
            string outputMode = "Speaker";
            string waves = "WAVES";
            // Other device types fall through the switch and keep this value of 1.
            UInt32 processmode = 1;
            UInt32 savedmode;
            switch (curDeviceType)
            {
                case EIDTDeviceType.Headphone:
                    outputMode = "Headphone";
                    processmode = 1;
                    // The saved mode replaces the preset only when the read succeeds (0).
                    if (_StorageCtrl.GetStorageInteger(ZALNORIA_EStorage_Settings.ZALNORIA_ESettings_System, ZALNORIA_EApp.ZALNORIA_E_App_DSG, waves, outputMode, out savedmode) == 0)
                    {
                        processmode = savedmode;
                    }
                    break;
                case EIDTDeviceType.Speaker:
                    outputMode = "Speaker";
                    processmode = 2;
                    if (_StorageCtrl.GetStorageInteger(ZALNORIA_EStorage_Settings.ZALNORIA_ESettings_System, ZALNORIA_EApp.ZALNORIA_E_App_DSG, waves, outputMode, out savedmode) == 0)
                    {
                        processmode = savedmode;
                    }
                    break;
                default:
                    break;
            }
            maxxAudio.OutputMode = (int)processmode;
        }

        /// <summary>
        /// Maps Headphone to 2 and Speaker to 1, with any other type keeping 1, then writes the
        /// mode to SRSAPO when present and otherwise to SRSPremium, and syncs it.
        /// </summary>
        private void setSRSOutMode()
        {
            if (SRSAPO == null && SRSPremium == null)
            {
                return;
            }
            int srsMode = 1;
            switch (curDeviceType)
            {
                case EIDTDeviceType.Headphone:
                    srsMode = 2;
                    break;
                case EIDTDeviceType.Speaker:
                    srsMode = 1;
                    break;
                default:
                    break;
            }

            if (SRSAPO != null)
            {
                SRSAPO.SpkModeForPopupWin = srsMode;
                SRSAPO.SyncSRS();
            }
            else
            {
                SRSPremium.SpkModeSelected = srsMode;
                SRSPremium.SyncSRS();
            }
        }
        #endregion

        /// <summary>
        /// Handles message 32770, which carries the device handle in wParam and the port id in
        /// lParam.
        /// </summary>
        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 32770)
            {
                //Convert wParam and lParam to integers. We can discard hwnd for now.
                int devHan = (int)wParam;
                // The long-then-uint cast keeps the low 32 bits, so a negative value arrives as a
                // large port id; for example, -1 becomes 4294967295.
                UInt32 portID = (UInt32)(long)lParam;

                Trace.WriteLine("CYROREX: HwndSourceHook mainwindow recieved message. nDev=" + devHan + " uPort=" + portID);

                // The message is ignored unless both values are non-zero; a valid one rebuilds the
                // list and marks the message as handled so that WPF stops routing it.
                if (devHan != 0 && portID != 0)
                {
                    //Populate the control if possible.
                    devHandle = devHan;
                    this.portID = portID;
                    InitDevTypeList();
                    handled = true;
                    // The countdown restarts only when a timer already exists, that is, after the
                    // window has been deactivated at least once.
                    if (autoHideTimer != null)
                    {
                        autoHideTimer.Stop();
                        StartAutoHideTimer();
                    }
                }
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// While the window has focus the auto-hide countdown is paused; Window_Deactivated starts
        /// it again from the full 15 seconds only when the timer is new or has been stopped.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (autoHideTimer != null)
            {
                autoHideTimer.Stop();
            }
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.StartAutoHideTimer();
        }

        /// <summary>
        /// Builds one jack button with two labels for the current port from the first schema
        /// configuration, and returns early when there are no schemas or no panel positions.
        /// </summary>
        private void CreateJacks()
        {
            if (_ZALNORIAPortMap.SchemaConfig.Count <= 0)
            {
                return;
            }
            if (_ZALNORIAPortMap.PanelPosition.Count <= 0)
            {
                return;
            }
            if (_ZALNORIAPortMap.SchemaConfig[0].Jack != null
                && _ZALNORIAPortMap.SchemaConfig[0].Jack.Count > 0)
            {
                string jackTemplate = "";
                ZALNORIAJackInfo info = null;
                // The loop does not break, so when several jacks match the last one wins; a jack
                // counts only if its Panel index lies within PanelPosition.
                foreach (ZALNORIAJackInfo jackInfo in _ZALNORIAPortMap.SchemaConfig[0].Jack)
                {
                    if (jackInfo.Panel >= 0 && jackInfo.Panel < _ZALNORIAPortMap.PanelPosition.Count && jackInfo.Port == curDevPort.ID)
                    {
                        info = jackInfo;
                    }
                }
                if (info != null)
                {

                    Button aButton = new Button();
                    aButton.Style = Application.Current.TryFindResource("JacksButton") as Style;
                    // Grey is the default, so a minijack with an unlisted colour, or a connector
                    // that is neither a minijack nor S/PDIF, is shown in grey.
                    jackTemplate = "JacksButton_DataTemplate_Grey";
                    if (info.portObj.JackConnType == EIDTJackConnector.Minijack)
                    {
                        switch (info.Color)
                        {
                            case EIDTJackColor.Black:
                                jackTemplate = "JacksButton_DataTemplate_Black";
                                break;
                            case EIDTJackColor.Blue:
                                jackTemplate = "JacksButton_DataTemplate_Blue";
                                break;
                            case EIDTJackColor.Green:
                                jackTemplate = "JacksButton_DataTemplate_Green";
                                break;
                            case EIDTJackColor.Grey:
                                jackTemplate = "JacksButton_DataTemplate_Grey";
                                break;
                            case EIDTJackColor.Orange:
                                jackTemplate = "JacksButton_DataTemplate_Orange";
                                break;
                            case EIDTJackColor.Pink:
                                jackTemplate = "JacksButton_DataTemplate_Pink";
                                break;
                            case EIDTJackColor.Violet:
                                jackTemplate = "JacksButton_DataTemplate_Violet";
                                break;
                            case EIDTJackColor.Red:
                                jackTemplate = "JacksButton_DataTemplate_Red";
                                break;
                            case EIDTJackColor.White:
                                jackTemplate = "JacksButton_DataTemplate_White";
                                break;
                            case EIDTJackColor.Yellow:
                                jackTemplate = "JacksButton_DataTemplate_Yellow";
                                break;
                            default:
                                break;
                        }
                    }
                    else if (info.portObj.JackConnType == EIDTJackConnector.Spdif)
                    {
                        jackTemplate = "JacksButton_DataTemplate_SPDIF";
                    }
                    if (!string.IsNullOrEmpty(jackTemplate))
                    {
                        aButton.ContentTemplate = Application.Current.TryFindResource(jackTemplate) as DataTemplate;
                    }
                    // The button is enabled for fixed jacks or when a jack is present; otherwise
                    // it is disabled, since JackPresence is false in that branch.
                    if ((info.portObj.JackType == EIDTJackType.Fixed) || info.portObj.JackPresence)
                    {
                        aButton.IsEnabled = true;
                    }
                    else
                    {
                        aButton.IsEnabled = info.portObj.JackPresence;
                    }
                    aButton.Tag = info;
                    aButton.Margin = new Thickness(10, 0, 10, 0);

                    portInfo.Children.Add(aButton);
                    #region add font
                    TextBlock panelTextBlock = new TextBlock();
                    panelTextBlock.Style = Application.Current.TryFindResource("Text_JackPopupDevNotify") as Style;
                    // info.Panel was range-checked in the loop above, so this index into
                    // PanelPosition is within bounds.
                    string gstrLocID = _ZALNORIAPortMap.PanelPosition[info.Panel].LocPanelPosition;
                    panelTextBlock.Text = App.LoadString(gstrLocID);
                    panelTextBlock.Margin = new Thickness(0, 2, 20, 0);

                    portInfo.Children.Add(panelTextBlock);

                    TextBlock colorTextBlock = new TextBlock();
                    colorTextBlock.Style = Application.Current.TryFindResource("Text_JackPopupDevNotify") as Style;
                    string colorID = info.strLocColorID;
                    colorTextBlock.Text = App.LoadString(colorID);
                    colorTextBlock.Margin = new Thickness(0, 2, 0, 0);

                    portInfo.Children.Add(colorTextBlock);
                    #endregion
                }
            }
        }
    }
}
