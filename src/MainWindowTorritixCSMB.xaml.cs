/*
 * Drives a small popup that slides up near the bottom-right of the work area and lists the device
 * types a jack can be set to. Window_Loaded reads the device handle and port ID given to the app
 * and picks an audio-effect interface. InitDevTypeList then fills deviceListBox from the matching
 * port, and a 0x8002 window message with a new device and port pair rebuilds the list in place.
 * Choosing an item queues updateSpeakerConfigOnJackDetect, which stores the index on the port and
 * writes a matching output mode through the interface that was found. The app shuts down 15
 * seconds after the window loses focus, or when the control panel is launched, and the closed flag
 * decides whether a close request goes ahead.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace RalvoNia.Launcher
{
    /// <summary>
    /// MainWindowTorritixCSMB.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowTorritixCSMB : Window
    {
        
        /// <summary>
        /// Both delegates wrap parameterless methods so they can be queued on the window's
        /// Dispatcher: the auto-hide callback from the timer thread and the deferred selection
        /// update.
        /// </summary>
        private delegate void AutoHideDelegate();
        private delegate void UpdateSpeakerCfgDelegate();
        
        /// <summary>
        /// Created only by InitTray; Window_Closing disposes it once a real close is allowed.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon = null;
        /// <summary>
        /// Holds the window's Win32 source so the message hook added in Window_Loaded stays
        /// attached.
        /// </summary>
        private System.Windows.Interop.HwndSource hwndSource = null;

        /// <summary>
        /// Set only by close_Click and exit_Click; Window_Closing cancels any close while it is
        /// false.
        /// </summary>
        bool closed = false;
        /// <summary>
        /// Handle of the reported device; 0 means none, which makes InitDevTypeList show the
        /// generic list and makes selection changes do nothing.
        /// </summary>
        int devHandle = 0;
        ZALNORIAAudioAPI.ZALNORIADevice device = null;
        /// <summary>
        /// Port ID matched against the enumerator's ports; it comes from App.portId at load or from
        /// a 0x8002 message.
        /// </summary>
        uint portID = 0;
        /// <summary>
        /// At most one effect path is used, because SRSAPO and SRSPremium are fetched only when
        /// this is null.
        /// </summary>
        ZALNORIAAudioAPI.IDTAPOMaxxAudio maxxAudio = null;
        ZALNORIAAudioAPI.IDTAPOSRS SRSAPO = null;
        ZALNORIAAudioAPI.IDTAPOSRSPremium SRSPremium = null;

        /// <summary>
        /// Read in the constructor before getRealBottom is called, so the 40 and 48 cases apply to
        /// the first positioning.
        /// </summary>
        int iconHeight = 0;
        /// <summary>
        /// Port whose ID equals portID, or null when none matched; updates write its SelectedIndex.
        /// </summary>
        ZALNORIAAudioAPI.ZALNORIAPort curDevPort = null;
        /// <summary>
        /// Type that addDevTypeItem selects in the list and that decides which output mode is
        /// written; it keeps its previous value when InitDevTypeList finds no reason to change it.
        /// </summary>
        ZALNORIAAudioAPI.EIDTDeviceType curDeviceType = ZALNORIAAudioAPI.EIDTDeviceType.Speaker;
        /// <summary>
        /// True only when the matched port has jack sequence 0x0F and is a headphone; list indices
        /// 0 and 1 are then read as headphone and speaker.
        /// </summary>
        bool isSlaveHP = false;
        /// <summary>
        /// Created by StartAutoHideTimer on first use and set back to null by SafeAutoHide.
        /// </summary>
        System.Timers.Timer autoHideTimer = null;

        /// <summary>
        /// Returns the single static instance, so every access shares one converter.
        /// </summary>
        public static RalvoNia.Launcher.SelectedDeviceConverter SelectedDeviceConverter
        {
            get
            {
                return selectedDeviceConverter;
            }
        }
        private static SelectedDeviceConverter selectedDeviceConverter = new SelectedDeviceConverter();

        public MainWindowTorritixCSMB()
        {
            this.FlowDirection = App.FlowDir;
            InitializeComponent();

            //need to check resource file.
            if (App.bFoundResouceFile == false)
            {
                // The check runs before any App.LoadString call; return skips positioning and text
                // setup once shutdown has been requested.
                System.Windows.MessageBox.Show("Faied to load resource file!");
                System.Windows.Application.Current.Shutdown(0);
                return;
            }

            this.Title = App.strMainWindowTitle;
            // Icon height picks an extra left offset: 40 moves the window 390 more pixels left and
            // 48 moves it 640, otherwise it sits 5 pixels from the right edge. Example: work area
            // right 1920, width 300 and height 40 give Left = 1920 - 300 - 5 - 390 = 1225.
            iconHeight = System.Windows.Forms.SystemInformation.IconSize.Height;
            if (iconHeight == 40)
            {
                //icon size - small
                this.Left = System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5 - 390;
            }
            else if (iconHeight == 48)
            {
                //icon size - large
                this.Left = System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5 - 640;
            }
            else
            {
                this.Left = System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5;
            }
            // Starts 50 pixels below the computed bottom; Window_Loaded then animates Top upward
            // from that bottom.
            this.Top = getRealBottom() + 50;

            // Each label keeps its XAML text unless App.LoadString returns a non-empty string.
            string strTmp = App.LoadString("IDS_JACK_PLUGGED");
            if (string.IsNullOrEmpty(strTmp) == false)
            {
                textJackPlugged.Text = strTmp;
            }
            strTmp = App.LoadString("IDS_SYSTRAY_LAUNCH_CPL");
            if (string.IsNullOrEmpty(strTmp) == false)
            {
                openTorritixAudio.Text = strTmp;
            }
            strTmp = App.LoadString("IDS_NETGUI_DEVICE_NOTIFICATION_DES");
            if (string.IsNullOrEmpty(strTmp) == false)
            {
                checkboxDeviceNotifyDes.Text = strTmp;
            }
            strTmp = App.LoadString("IDOK");
            if (string.IsNullOrEmpty(strTmp) == false)
            {
                Btn_OK.Content = strTmp;
            }
        }

        /// <summary>
        /// Returns the work-area bottom, reduced by 210 for icon height 40 or by 340 for 48.
        /// Example: a bottom of 1040 with height 48 gives 700, and any other height returns 1040
        /// unchanged. It reads iconHeight, so it must run after the constructor sets that field.
        /// </summary>
        private int getRealBottom()
        {
            int bottom = 0;
            bottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom;

            //when task bar is auto hide, bottom will be the screen bottom, so need to minus the height of task bar
            if (iconHeight == 40)
            {
                bottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom - 210;
            }
            else if (iconHeight == 48)
            {
                bottom = System.Windows.Forms.SystemInformation.WorkingArea.Bottom - 340;
            }
            return bottom;
        }

        // Initializes the NotifyIcon
        private void InitTray()
        {
            // Hide the window...
            this.Visibility = Visibility.Hidden;
            // Configure the notify icon
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Text = "Torritix Audio By ZALNORIA";
            notifyIcon.Icon = RalvoNia.Launcher.Properties.Resources.PCAudio;
            notifyIcon.Visible = true;
            // Subscribe to the notify icon events
            notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);
            notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);

            // Build up an context menu so the user can:
            //   * Open the window
            //   * Exit the application completely
            System.Windows.Forms.MenuItem itemOpen = new System.Windows.Forms.MenuItem("Open");
            System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.MenuItem itemExit = new System.Windows.Forms.MenuItem("Exit");
            itemOpen.Click += new EventHandler(open_Click);
            // Exit sets closed before closing, so Window_Closing lets the close through and
            // disposes the icon.
            itemExit.Click += new EventHandler(exit_Click);
            System.Windows.Forms.MenuItem[] allitems = {itemOpen, itemExit};
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(allitems);
        }

        //Event Handling
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging with the left button wherever it receives this
            // event.
            DragMove();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            // The flag must be set before Close, or Window_Closing cancels the request.
            closed = true;
            Close();
        }

        private void openTorritixAudio_Click(object sender, RoutedEventArgs e)
        {
            // The control panel executable is looked up in the folder of this assembly's file.
            Assembly curAssem = System.Reflection.Assembly.GetExecutingAssembly();
            string strGUIExe = Path.Combine(Path.GetDirectoryName(curAssem.Location), "IDTNGUI.exe");
            //open cpl with selection
            if (device != null)
            {
                // When a device is known, its DeviceID is passed as the argument; either way the
                // launcher then shuts itself down.
                Process.Start(strGUIExe, device.DeviceID);
            }
            else
            {
                Process.Start(strGUIExe);
            }

            //close self
            System.Windows.Application.Current.Shutdown();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first interface is tried first. The two alternative interfaces are read only
                // when it is null, and the Perceived3D platform is set on the first of them when
                // present.
                maxxAudio = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.WavesFun;
                if (maxxAudio == null)
                {
                    SRSAPO = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSFun;
                    SRSPremium = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSPremiumFun;
                    if (SRSAPO != null)
                    {
                        SRSAPO.SRSPlatform = ZALNORIAAudioAPI.eSRSPlatform.Perceived3D;
                    }
                }
                                
                // A non-numeric ID makes Convert throw, and the catch skips the rest of this
                // block, so devHandle or portID stays 0.
                if (App.deviceId != string.Empty)
                {
                    devHandle = Convert.ToInt32(App.deviceId);
                }

                if (App.portId != string.Empty)
                {
                    portID = Convert.ToUInt32(App.portId);
                }
            }
            catch (Exception ex)
            {
            }
            
            // Builds the list from devHandle and portID; when either lookup fails it falls back to
            // default items.
            InitDevTypeList();

            try
            {
                // IsChecked binds two-way by default, so toggling the checkbox writes
                // PopupEventDialog on the settings object.
                Binding bind = new Binding();
                bind.Source = ObjectProvider.Instance.ZALNORIADeviceEnumerator.AdvSettings;
                bind.Path = new PropertyPath("PopupEventDialog");
                this.checkboxDeviceNotify.SetBinding(CheckBox.IsCheckedProperty, bind);
            }
            catch (Exception ex)
            {
            }

			// The window handle exists once the window has loaded, so the hook for the 0x8002
			// message is added here.
			System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            hwndSource = HwndSource.FromHwnd(wih.Handle);
            hwndSource.AddHook(this.HwndSourceHook);
            System.Diagnostics.Trace.WriteLine("CYROREX: MainWindow created, handle=" + wih.Handle.ToString());

            // Slides Top over 500 ms from the work-area bottom up to where the window's lower edge
            // sits 5 pixels above it. Example: a bottom of 1040 and a height of 200 animate Top
            // from 1040 to 835.
            DoubleAnimation anima = new DoubleAnimation();
            anima.Completed += OnAnimationCompleted;
            anima.From = this.getRealBottom();
            anima.To = this.getRealBottom() - this.Height - 5;
            anima.Duration = new Duration(TimeSpan.FromMilliseconds(500)); 
            this.BeginAnimation(Window.TopProperty, anima);
        }

        private void InitDevTypeList()
        {

            // Clearing the list, device and port first means a rebuild triggered by a message
            // never keeps items or state from the previous jack.
            bool foundDev = false;
            bool foundPort = false;
            curDevPort = null;
            device = null;
            isSlaveHP = false;
            deviceListBox.Items.Clear();
            // With no device handle the last branch shows a generic set instead, and selection
            // changes are ignored.
            if (devHandle != 0)
            {
                //get device
                for (int i = 0; i < ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList.Count; i++)
                {
                    // Linear search by handle; the first match wins, and device stays null if none
                    // matches.
                    if (ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[i].DeviceHandle==devHandle)
                    {
                        device = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[i];
                        foundDev = true;
                        break;
                    }
                }

                //get jack port
                for (int i = 0; i < ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports.Count; i++)
                {
                    // The port is matched by ID alone, whichever device matched.
                    if (ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports[i].ID == portID)
                    {
                        foundPort = true;
                        curDevPort = ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports[i];

                        //initial device type as headphone or speaker only when current port is 0Fh-HDA HP
                        if (curDevPort.JackSequence==0x0F && curDevPort.DeviceType == ZALNORIAAudioAPI.EIDTDeviceType.Headphone)
                        {
                            isSlaveHP = true;
                        }
                        break;
                    }
                }

                // If the device or the port was not found, only disabled headphone and speaker
                // items are listed, so they are shown but cannot be chosen.
                if (foundDev == true)
                {
                    if (foundPort == true && curDevPort != null)
                    {
                        if (isSlaveHP == true)
                        {
                            if (maxxAudio != null)
                            {
                                //set default combox selection by read OutputMode
                                int outputMode = maxxAudio.OutputMode;
                                // Example: OutputMode 4 selects Speaker and 5 selects Headphone.
                                // Any value outside 0 to 6 leaves curDeviceType as it was.
                                switch (outputMode)
                                {
                                    case 1: //output to headphone
                                    case 3: //output to headphone
                                    case 5: //output to headphone
                                        curDeviceType = ZALNORIAAudioAPI.EIDTDeviceType.Headphone;
                                        break;

                                    case 0: //output to speaker
                                    case 2: //output to speaker
                                    case 4: //output to speaker
                                    case 6: //output to speaker
                                        curDeviceType = ZALNORIAAudioAPI.EIDTDeviceType.Speaker;
                                        break;
                                    default:
                                        //keep default selection by device slave
                                        break;
                                }
                            }
                            else
                            {
                                //keep default selection by device slave
                                curDeviceType = curDevPort.DeviceType;
                            }
                        }
                        else
                        {
                            //keep default selection by device slave
                            curDeviceType = curDevPort.DeviceType;
                        }


                        // possibleTypeCount walks PossibleDeviceTypesNameLocId in step with
                        // PossibleDeviceTypes, so the two are read as parallel lists with one name
                        // per type. hpIndex counts the Speaker entries.
                        int possibleTypeCount = 0;
                        int hpIndex = 0;

                        foreach (ZALNORIAAudioAPI.EIDTDeviceType devType in curDevPort.PossibleDeviceTypes)
                        {
                            if (devType == ZALNORIAAudioAPI.EIDTDeviceType.Speaker)
                            {
                                hpIndex = hpIndex + 1;
                            }

                            // Types whose name ID repeats an earlier item are dropped inside
                            // addDevTypeItem, so the list can be shorter than PossibleDeviceTypes.
                            addDevTypeItem(devType, curDevPort.JackSequence, true, curDevPort.PossibleDeviceTypesNameLocId[possibleTypeCount++]);
                        }

                        // The two device-mode items are added last, and only when the port offers
                        // a speaker and the interface reports support;
                        // updateSpeakerConfigOnJackDetect relies on them being the final two
                        // entries.
                        if (maxxAudio != null && maxxAudio.SupportSkullCandy > 0 && hpIndex > 0)
                        {
                            addSkullDevTypeItem(ZALNORIAAudioAPI.eWavesDeviceMode.SkullCandyHeadphone, true, "IDS_JACK_SKULLHP");
                            addSkullDevTypeItem(ZALNORIAAudioAPI.eWavesDeviceMode.Torritix2SpeakerBarMode, true, "IDS_JACK_DELLSPEAKER");
                            return;
                        }
                        return;
                    }
                    else
                    {
                        //add by default only supporting as pc
                        addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.Headphone, 0, false, "IDS_JACK_HP");
                        addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.Speaker, 0, false, "IDS_SPEAKER_BOX");
                        return;
                    }
                }
                else
                {
                    //add by default only supporting as pc
                    addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.Headphone, 0, false, "IDS_JACK_HP");
                    addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.Speaker, 0, false, "IDS_SPEAKER_BOX");
                    return;
                }
            }
            else
            {
                //add by default
                addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.Headphone, 0, true, "IDS_JACK_HP");
                addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.Speaker, 0, true, "IDS_JACK_FRONT");
                addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.MicIn, 0, true, "IDS_MIC_BOX");
                addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.LineIn, 0, true, "IDS_JACK_LINEIN");
                addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType.NotDefined, 0, false, "IDS_JACK_UNKNOWN");
                // Selecting here raises SelectionChanged, which returns early because devHandle is
                // 0.
                deviceListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The animation keeps its final Top when it completes, because its default fill behavior
        /// holds the end value, and this handler adds nothing.
        /// </summary>
        void OnAnimationCompleted(object sender, EventArgs e)
        {
        }

        //Another way like as StatusMailWindow in TrayWindow
        void notifyIcon_MouseClick(object sender, EventArgs e)
        {
        }

        void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            //Show窗口
            this.Visibility = Visibility.Visible;
        }

        //为菜单项打开提供的事件处理
        void open_Click(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Visible;
        }

        //为菜单项退出提供的事件处理
        void exit_Click(object sender, EventArgs e)
        {
            // As in close_Click, the flag lets Window_Closing allow the close.
            closed = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Any close not started by close_Click or exit_Click is cancelled and the window stays
            // open; the tray icon is disposed only when the close goes ahead.
            e.Cancel = !closed;
            if (closed == true && notifyIcon != null)
            {
                notifyIcon.Dispose();
            }
        }

        private void StartAutoHideTimer()
        {
            // The timer is built once with a 15-second interval, and later calls only restart it.
            // Setting Enabled already starts it, so the Start below repeats that on first
            // creation.
            if (autoHideTimer == null)
            {
                autoHideTimer = new System.Timers.Timer();
                autoHideTimer.Interval = 15000;
                autoHideTimer.Elapsed += OnAutoHidetTimer_Elapsed;
                autoHideTimer.Enabled = true;
            }
            // Starting a stopped timer begins a fresh 15-second countdown, which is how the
            // message hook resets it.
            autoHideTimer.Start();
        }

        private void OnAutoHidetTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the hide is passed to the UI thread with a
            // blocking Invoke before it touches the timer or the application.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new AutoHideDelegate(this.SafeAutoHide));
        }

        private void SafeAutoHide()
        {
            try
            {
                // The timer is stopped, disposed and cleared before shutdown, so a later
                // StartAutoHideTimer would build a new one.
                autoHideTimer.Stop();
                autoHideTimer.Dispose();
                autoHideTimer = null;

                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Adds one list entry for a device type, with its string ID stored in Tag. It returns
        /// without adding when the ID is null, empty or already used by an item. Content comes from
        /// a DataTemplate chosen by type, and a failed load still adds the item without that
        /// content. When devType equals curDeviceType the new item is selected, so a later match
        /// overrides an earlier one.
        /// </summary>
        private void addDevTypeItem(ZALNORIAAudioAPI.EIDTDeviceType devType, byte seq, bool bEnabled, string devNameID)
        {
            System.Windows.Controls.ListBoxItem optItem = null;
            int index = -1;

            if (string.IsNullOrEmpty(devNameID) == true)
                return;

            //Single binding data could not be regarded as unique in ZALNORIA-Burying module, e.g: "IDS_JACK_HP" for both of Headphone jack and Speaker jack
            //So use whole group binding data unique validation instead of single binding data now  
            if (deviceListBox.Items.Count > 0)
            {
                bool found = false;
                foreach (ListBoxItem item in deviceListBox.Items)
                {
                    // Only string Tags are compared, by ordinal equality with devNameID, and the
                    // first equal one stops the scan.
                    if (item.Tag is string) 
                    { 
                        string data = item.Tag as string; 
                        
                        if (devNameID == data) 
                        { 
                            found = true; 
                            break; 
                        } 
                    }
                }

                if (found == true)
                    return;
            }

            optItem = new System.Windows.Controls.ListBoxItem();
            optItem.Tag = devNameID;
            optItem.IsEnabled = bEnabled;

            try
            {
                string strNewContentResource;
                // LineOut shares the speaker template, and CD, Aux and any unlisted type use the
                // generic one.
                switch (devType)
                {
                    case ZALNORIAAudioAPI.EIDTDeviceType.LineIn:
                        strNewContentResource = "DataTemplate_Linein";
                        break;
                    case ZALNORIAAudioAPI.EIDTDeviceType.MicIn:
                        strNewContentResource = "DataTemplate_Mic";
                        break;
                    case ZALNORIAAudioAPI.EIDTDeviceType.Headphone:
                        strNewContentResource = "DataTemplate_Headphone";
                        break;
                    case ZALNORIAAudioAPI.EIDTDeviceType.LineOut:
                    case ZALNORIAAudioAPI.EIDTDeviceType.Speaker:
                        strNewContentResource = "DataTemplate_Speaker";
                        break;
                    case ZALNORIAAudioAPI.EIDTDeviceType.CD:
                    case ZALNORIAAudioAPI.EIDTDeviceType.Aux:
                    default:
                        strNewContentResource = "DataTemplate_OtherDevice";
                        break;
                }

                // FindResource throws if the key is absent, and a non-template resource gives null
                // so LoadContent throws; in both cases the catch leaves Content unset.
                DataTemplate dt = System.Windows.Application.Current.FindResource(strNewContentResource) as DataTemplate;
                optItem.Content = dt.LoadContent();

                //find the text and set it to localized string
                StackPanel sp = optItem.Content as StackPanel;
                // GUIHelper.FindChild is called with a null second argument; when it returns a
                // TextBlock, that block gets the localized text.
                TextBlock textblock = GUIHelper.FindChild<TextBlock>(sp, null);
                if (textblock != null)
                {
                    textblock.Text = App.LoadString(devNameID);
                }
            }
            catch (Exception ex)
            {
            }

            // Items.Add returns the new index, and setting SelectedIndex raises SelectionChanged,
            // which queues the update.
            index = this.deviceListBox.Items.Add(optItem);
            if (curDeviceType == devType && index >= 0)
            {
                this.deviceListBox.SelectedIndex = index;
            }
        }

        //special for skull devMode
        private void addSkullDevTypeItem(ZALNORIAAudioAPI.eWavesDeviceMode nSkullDevType, bool bEnabled, string devNameID)
        {
            // Works like addDevTypeItem but picks the template by device mode. Selection follows
            // the interface's CurrentDeviceMode instead of curDeviceType and is skipped when that
            // interface is null.
            System.Windows.Controls.ListBoxItem optItem = null;
            int index = -1;

            if (string.IsNullOrEmpty(devNameID) == true)
                return;

            //Single binding data could not be regarded as unique in ZALNORIA-Burying module, e.g: "IDS_JACK_HP" for both of Headphone jack and Speaker jack
            //So use whole group binding data unique validation instead of single binding data now  
            if (deviceListBox.Items.Count > 0)
            {
                bool found = false;
                foreach (ListBoxItem item in deviceListBox.Items)
                {
                    if (item.Tag is string)
                    {
                        string data = item.Tag as string;

                        if (devNameID == data)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found == true)
                    return;
            }

            optItem = new System.Windows.Controls.ListBoxItem();
            optItem.Tag = devNameID;
            optItem.IsEnabled = bEnabled;

            try
            {
                string strNewContentResource;
                switch (nSkullDevType)
                {
                    case ZALNORIAAudioAPI.eWavesDeviceMode.SkullCandyHeadphone:
                        strNewContentResource = "DataTemplate_SkullyHp";
                        break;
                    case ZALNORIAAudioAPI.eWavesDeviceMode.Torritix2SpeakerBarMode:
                        strNewContentResource = "DataTemplate_TorritixSpeaker";
                        break;
                    default:
                        strNewContentResource = "DataTemplate_OtherDevice";
                        break;
                }

                DataTemplate dt = System.Windows.Application.Current.FindResource(strNewContentResource) as DataTemplate;
                optItem.Content = dt.LoadContent();

                //find the text and set it to localized string
                StackPanel sp = optItem.Content as StackPanel;
                TextBlock textblock = GUIHelper.FindChild<TextBlock>(sp, null);
                if (textblock != null)
                {
                    textblock.Text = App.LoadString(devNameID);
                }
            }
            catch (Exception ex)
            {
            }

            index = this.deviceListBox.Items.Add(optItem);
            // Both extra items compare against the same current mode, so this step selects at most
            // one of them.
            if (maxxAudio != null)
            {
                ZALNORIAAudioAPI.eWavesDeviceMode curSkullDevType = maxxAudio.CurrentDeviceMode;
                if (curSkullDevType == nSkullDevType && index >= 0)
                {
                    this.deviceListBox.SelectedIndex = index;
                }
            }
        }

        //function for Select Event
        private void deviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no device handle there is no port to update, so changes to the generic list are
            // ignored.
            if (devHandle == 0)
                return;

            if (deviceListBox.SelectedItem != null && deviceListBox.SelectedItem is ListBoxItem)
            {
                // The update is queued at Background priority instead of running inside the event,
                // so it runs after higher-priority dispatcher work and reads SelectedIndex at that
                // time. Programmatic selection during InitDevTypeList queues it as well.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new UpdateSpeakerCfgDelegate(this.updateSpeakerConfigOnJackDetect));
            }
        }


        /// <summary>
        /// Stores the list index on the port, works out the device type from it, then writes the
        /// output mode through the first effect interface present.
        /// </summary>
        private void updateSpeakerConfigOnJackDetect()
        {
            if (devHandle == 0)
                return;

            if (curDevPort != null)
            {
                //update port selection
                curDevPort.SelectedIndex = deviceListBox.SelectedIndex;

                if (isSlaveHP == true)
                {
                    // Indices 0 and 1 map to headphone and speaker by position, and other indices
                    // leave curDeviceType unchanged. Example: with headphone, speaker and the two
                    // mode items, index 2 keeps the previous type and then matches Count - 2.
                    if (deviceListBox.SelectedIndex == 0)
                    {
                        curDeviceType = ZALNORIAAudioAPI.EIDTDeviceType.Headphone;
                    }
                    if (deviceListBox.SelectedIndex == 1)
                    {
                        curDeviceType = ZALNORIAAudioAPI.EIDTDeviceType.Speaker;
                    }

                    // SkullCandy items exist only when the port offers Speaker, as InitDevTypeList
                    // adds them, and are then the last two entries, so Count - 2 is the skull
                    // headphone and Count - 1 is the speaker bar. Choosing either sets the Waves
                    // device mode and returns without touching the output mode.
                    if (maxxAudio != null && maxxAudio.SupportSkullCandy > 0 && curDevPort.PossibleDeviceTypes.Contains(ZALNORIAAudioAPI.EIDTDeviceType.Speaker))
                    {
                        if (deviceListBox.SelectedIndex == deviceListBox.Items.Count - 2)
                        {
                            //skull hp
                            if (maxxAudio != null)
                            {
                                maxxAudio.CurrentDeviceMode = ZALNORIAAudioAPI.eWavesDeviceMode.SkullCandyHeadphone;
                                return;
                            }
                        }
                        if (deviceListBox.SelectedIndex == deviceListBox.Items.Count - 1)
                        {
                            //torritix speaker
                            if (maxxAudio != null)
                            {
                                maxxAudio.CurrentDeviceMode = ZALNORIAAudioAPI.eWavesDeviceMode.Torritix2SpeakerBarMode;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // For any other port, the port's own DeviceType is used whichever item was
                    // chosen.
                    curDeviceType = curDevPort.DeviceType;
                }
            }

            // Only headphone and speaker choices change the output mode. The first interface wins,
            // and because the alternatives are fetched only when it is null, at most one branch
            // runs.
            if (curDeviceType == ZALNORIAAudioAPI.EIDTDeviceType.Headphone || curDeviceType == ZALNORIAAudioAPI.EIDTDeviceType.Speaker)
            {
                //if setting jack to speaker or hp, sync output mode.
                if (maxxAudio != null)
                {
                    setMaxxAudioOutMode();
                    return;
                }
                if (SRSAPO != null)
                {
                    setSRSOutMode();
                    return;
                }
                if (SRSPremium != null)
                {
                    setSRSOutMode();
                    return;
                }
            }
        }

        private void setSpeakerConfig(ZALNORIAAudioAPI.eSpeakerConfig spkconfig)
        {
            // Finds the position of spkconfig in the device's ConfigList and selects that
            // position; with no match SelectedConfig is unchanged. Example: ConfigList [A, B, C]
            // with C gives SelectedConfig = 2. device must be non-null.
            int i = 0;
            foreach (ZALNORIAAudioAPI.eSpeakerConfig tmpSPKConfig in device.SpeakerConfig.ConfigList)
            {
                if (tmpSPKConfig == spkconfig)
                {
                    device.SpeakerConfig.SelectedConfig = i;
                    break;
                }
                i++;
            }
        }
        /// <summary>
        /// Created on the first read of _StorageCtrl and reused after that.
        /// </summary>
        private ZALNORIAAudioAPI.Interfaces.IStorageCtrl _RawStorageCtrl = null;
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
        /// <summary>
        /// Writes the Waves output mode for the chosen device type. If the stored lookup fails, the
        /// default is 1 for Headphone and 2 for Speaker. The stored value under
        /// "WAVES"/"Headphone" or "WAVES"/"Speaker" is read read-only from the launcher settings.
        /// Any other device type writes 1.
        /// </summary>
        private void setMaxxAudioOutMode()
        {
            if (maxxAudio == null)
            {
                return;
            }

            string strDevType = "Speaker";
            string strMode = "WAVES";
            uint dwMode = 1;
            uint dwSavedMode;
            switch (curDeviceType)
            {
                case ZALNORIAAudioAPI.EIDTDeviceType.Headphone:
                    strDevType = "Headphone";
                    dwMode = 1;
                    // A return value of 0 counts as success and replaces the default with the
                    // stored value. Example: a failed Speaker lookup keeps 2, so OutputMode
                    // becomes 2.
                    if (_StorageCtrl.GetStorageInteger(ZALNORIAAudioAPI.Interfaces.ZALNORIA_EStorage_Settings.READ_ONLY, ZALNORIAAudioAPI.Interfaces.ZALNORIA_EApp.MaxxAudioLauncherCPL
    , strMode, strDevType, out dwSavedMode) == 0)
                    {
                        dwMode = dwSavedMode;
                    }
                    break;
                case ZALNORIAAudioAPI.EIDTDeviceType.Speaker:
                    strDevType = "Speaker";
                    dwMode = 2;
                    if (_StorageCtrl.GetStorageInteger(ZALNORIAAudioAPI.Interfaces.ZALNORIA_EStorage_Settings.READ_ONLY, ZALNORIAAudioAPI.Interfaces.ZALNORIA_EApp.MaxxAudioLauncherCPL
    , strMode, strDevType, out dwSavedMode) == 0)
                    {
                        dwMode = dwSavedMode;
                    }
                    break;
            }
            maxxAudio.OutputMode = (int)dwMode;
        }
        /// <summary>
        /// Maps Headphone to pin mode 2 and any other type to 1, writes it to the first SRS
        /// interface present, and calls its SyncSRS. SRSPremium is used only when SRSAPO is null.
        /// </summary>
        private void setSRSOutMode()
        {
            if (SRSAPO == null && SRSPremium==null)
            {
                return;
            }

            int pinMode = 1;
            switch (curDeviceType)
            {
                case ZALNORIAAudioAPI.EIDTDeviceType.Headphone:
                    pinMode = 2;
                    break;
                case ZALNORIAAudioAPI.EIDTDeviceType.Speaker:
                    pinMode = 1;
                    break;
            }

            if (SRSAPO != null)
            {
                SRSAPO.SpkModeForPopupWin = pinMode;
                SRSAPO.SyncSRS();
            }
            else
            {
                SRSPremium.SpkModeSelected = pinMode;
                SRSPremium.SyncSRS();
            }
        }

        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Message 0x8002 carries a device handle in wParam and a port ID in lParam; a pair
            // with either value 0 is ignored and left unhandled.
            if (msg == 0x8002)
            {
                int nDev = (int)wParam;
                // lParam is widened to long first, then its low 32 bits are taken as uint. A port ID
                // with the high bit set keeps its bit pattern instead of throwing on a direct
                // IntPtr-to-uint conversion.
                uint uPort = (uint)(long)lParam;
                System.Diagnostics.Trace.WriteLine("CYROREX: HwndSourceHook mainwindow recieved message. nDev=" + nDev.ToString() + " uPort=" + uPort.ToString());
                // A valid pair rebuilds the list in place for the new jack. If the auto-hide
                // countdown exists, it restarts from a full 15 seconds.
                if (nDev!=0 && uPort != 0)
                {
                    this.devHandle = nDev;
                    this.portID = uPort;
                    this.InitDevTypeList();
                    handled = true;

                    if (autoHideTimer != null)
                    {
                        autoHideTimer.Stop();
                        StartAutoHideTimer();
                    }
                }
            }
            // Returning zero with handled left false lets other hooks and default processing still
            // receive the messages this hook does not handle.
            return IntPtr.Zero;
        }

        /// <summary>
        /// The countdown pauses while the window is active, and deactivation starts or restarts it,
        /// so the app closes 15 seconds after focus leaves the window.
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

    }
}
