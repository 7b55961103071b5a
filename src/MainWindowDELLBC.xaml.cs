/*
 * Shows a small popup window after a jack event. The popup slides up from the bottom of the work
 * area, lists the device types a port can take, and applies the chosen type to the Waves
 * (MaxxAudio) or SRS output mode. The constructor places and localizes the window. Window_Loaded
 * picks the effect interface, reads the device and port ids from App, builds the list through
 * InitDevTypeList, hooks window messages and starts the slide-in animation. A 0x8002 window
 * message with a new device handle and port id rebuilds the list. A selection change defers
 * updateSpeakerConfigOnJackDetect, which turns the selected index into curDeviceType and writes
 * the output mode. Deactivation starts a 15-second timer that shuts the application down, and
 * activation stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows.Data;
using System.Windows.Interop;
using System.Timers; 
using ZALNORIAAudioAPI.Interfaces;
using ZALNORIAAudioAPI;
using RalvoNia.Launcher;


namespace RalvoNia.Launcher
{
    public partial class MainWindowDELLBC : Window
    {
        /// <summary>
        /// A single shared converter instance, exposed through a static read-only property so it
        /// can be referenced as a static member.
        /// </summary>
        private static SelectedDeviceConverter selectedDeviceConverter = new SelectedDeviceConverter();
        public static SelectedDeviceConverter SelectedDeviceConverter { get { return selectedDeviceConverter; } }
        /// <summary>
        /// Stays null until InitTray creates the tray icon; Window_Closing disposes it only when it
        /// is non-null.
        /// </summary>
        System.Windows.Forms.NotifyIcon notifyIcon = null;
        /// <summary>
        /// Holds the source of this window's handle, to which Window_Loaded attaches
        /// HwndSourceHook.
        /// </summary>
        System.Windows.Interop.HwndSource hwndSource;
        /// <summary>
        /// Window_Closing cancels every close unless this flag was set first; close_Click and
        /// exit_Click set it before calling Close.
        /// </summary>
        private bool closed = false;
        /// <summary>
        /// Zero means no device was given. InitDevTypeList then shows the generic list, and both
        /// selection handlers return early, so no output mode is written.
        /// </summary>
        private int devHandle = 0;
        private ZALNORIADevice device = null;
        /// <summary>
        /// Matched against the ID of each port in the enumerator's Ports list to find curDevPort.
        /// </summary>
        private uint portID = 0;
        /// <summary>
        /// When the Waves interface is present it takes precedence; the two SRS interfaces are
        /// fetched only when it is null.
        /// </summary>
        private IDTAPOMaxxAudio maxxAudio = null;
        private IDTAPOSRS SRSAPO = null;
        private IDTAPOSRSPremium SRSPremium = null;
        /// <summary>
        /// Must be set before getRealBottom is called, because both the horizontal offset and the
        /// bottom offset depend on it.
        /// </summary>
        private int iconHeight;

        /// <summary>
        /// addDevTypeItem selects every item whose type equals this value, and
        /// updateSpeakerConfigOnJackDetect chooses the output mode from it.
        /// </summary>
        EIDTDeviceType curDeviceType = EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER;
        ZALNORIAPort curDevPort = null;

        /// <summary>
        /// When true, the list index, not the port's own type, decides between headphone and
        /// speaker, and the last two items may map to Waves modes.
        /// </summary>
        bool isSlaveHP = false;

        public MainWindowDELLBC()
        {
            // The flow direction is taken from App before the XAML content is built.
            this.FlowDirection = App.FlowDir;
            InitializeComponent();

            // Without the resource file none of the localized strings can be loaded, so the
            // application shuts down; the return keeps the rest of the constructor from running.
            if (App.bFoundResouceFile == false)
            {
                MessageBox.Show("Faied to load resource file!");
                Application.Current.Shutdown(0);
                return;
            }

            Title = App.strMainWindowTitle;

           
            // Example: with a work-area right edge of 1920 and a width of 300, Left is
            // 1920-300-5-390 = 1225 for icon height 40, 975 for 48, and 1615 otherwise.
            iconHeight = System.Windows.Forms.SystemInformation.IconSize.Height;
            if (iconHeight == 40)
            {
                Left = System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5.0 - 390;
            }
            else if (iconHeight == 48)
            {
                Left = System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5.0 - 640;
            }
            else
            {
                Left = System.Windows.Forms.SystemInformation.WorkingArea.Right - this.Width - 5.0;
            }
            // Starts 50 pixels below the adjusted bottom so the window is out of view until
            // Window_Loaded animates Top upward.
            Top = getRealBottom() + 50;

            // Each lookup replaces the text from the XAML only when it returns a non-empty string,
            // so a missing id keeps the default text.
            string str = App.LoadString("IDS_JACK_PLUGGED");
            if (!string.IsNullOrEmpty(str))
                textJackPlugged.Text = str;

            str = App.LoadString("IDS_SYSTRAY_LAUNCH_CPL");
            if (!string.IsNullOrEmpty(str))
                openTorritixAudio.Text = str;

            str = App.LoadString("IDS_NETGUI_DEVICE_NOTIFICATION_DES");
            if (!string.IsNullOrEmpty(str))
                checkboxDeviceNotifyDes.Text = str;

            str = App.LoadString("IDOK");
            if (!string.IsNullOrEmpty(str))
                Btn_OK.Content = str;

        }
        //Torritix task bar automatically hide, the bottom of the working area is different depends on the iiconsize
        private int getRealBottom()
        {
            // Example: with a work-area bottom of 1040, the result is 830 for icon height 40, 700
            // for 48, and 1040 for any other size. It reads iconHeight, so the constructor sets
            // that field first.
            int top;
            top = System.Windows.Forms.SystemInformation.WorkingArea.Bottom;
            if (iconHeight == 40)
            {
                top = System.Windows.Forms.SystemInformation.WorkingArea.Bottom - 210;
            }
            else if (iconHeight == 48)
            {
                top = System.Windows.Forms.SystemInformation.WorkingArea.Bottom - 340;
            }
            return top;
        }

        /// <summary>
        /// Hides the window and adds a tray icon with Open and Exit entries. Open and a
        /// double-click make the window visible again; Exit sets closed so the close is allowed.
        /// </summary>
        private void InitTray()
        {
            Visibility = Visibility.Hidden;
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Text = "Torritix Audio By ZALNORIA";
            notifyIcon.Icon = RalvoNia.Launcher.Properties.Resources.PCAudio;
            notifyIcon.Visible = true;
            notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(notifyIcon_MouseClick);
            notifyIcon.DoubleClick += new System.EventHandler(notifyIcon_DoubleClick);

            
            System.Windows.Forms.MenuItem show = new System.Windows.Forms.MenuItem("Open");
            System.Windows.Forms.ToolStripSeparator line = new System.Windows.Forms.ToolStripSeparator();
            System.Windows.Forms.MenuItem exit = new System.Windows.Forms.MenuItem("Exit");

            show.Click += new System.EventHandler(open_Click);
            exit.Click += new System.EventHandler(exit_Click);
            

            System.Windows.Forms.MenuItem[] menuItems = new System.Windows.Forms.MenuItem[]{show,exit};
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(menuItems);
        }        

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // WPF's DragMove only works while the left button is down, which this handler
            // guarantees, so a drag anywhere on the window moves it.
            DragMove();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so that Window_Closing does not cancel the close.
            closed = true;
            Close();
        }
        private void openTorritixAudio_Click(object sender, RoutedEventArgs e)
        {
            // Starts IDTNGUI.exe from the folder of this assembly, passing the resolved device's
            // DeviceID as the argument when InitDevTypeList found a device, and then ends this
            // popup.
            Assembly Asm = Assembly.GetExecutingAssembly();
            string cplPath = Path.Combine(Path.GetDirectoryName(Asm.Location), "IDTNGUI.exe");
            if (device != null)
            {
                System.Diagnostics.Process.Start(cplPath, device.DeviceID);
            }
            else
            {
                System.Diagnostics.Process.Start(cplPath);
            }
            Application.Current.Shutdown();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            { 
                        // Waves is tried first. The SRS interfaces, including the platform
                        // assignment on the basic one, are used only when no Waves interface
                        // exists.
                        maxxAudio = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.WavesFun;
                        if (maxxAudio == null)
                        {
                            SRSAPO = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSFun;
                            SRSPremium = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.SRSPremiumFun;
                            if (SRSAPO != null)
                                SRSAPO.SRSPlatform = eSRSPlatform.ZALNORIA_SRS_PLATFORM_DELLEX;
                        }

                        // Convert throws on a non-numeric id. The catch below then skips the rest
                        // of this block, leaving devHandle and portID at their previous values,
                        // and loading continues.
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

            // Runs after the ids and effect interfaces are read, because it depends on devHandle,
            // portID and maxxAudio.
            InitDevTypeList();

            Binding binding;
            try
            {
                // IsChecked binds two-way by default, so ticking the checkbox writes
                // PopupEventDialog back to the advanced settings. A failure here leaves the
                // checkbox unbound but does not stop loading.
                binding = new Binding();
                binding.Source = ObjectProvider.Instance.ZALNORIADeviceEnumerator.AdvSettings;
                binding.Path = new PropertyPath("PopupEventDialog");
                checkboxDeviceNotify.SetBinding(ToggleButton.IsCheckedProperty, binding);
            }
            catch (Exception ex) { }

            // The handle exists by the time Loaded fires, so the hook can be attached here.
            WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            hwndSource = HwndSource.FromHwnd(wih.Handle);
            hwndSource.AddHook(new HwndSourceHook(HwndSourceHook));

            Trace.WriteLine("CYROREX: MainWindow created, handle=" + wih.Handle.ToString());
            
            // Example: with an adjusted bottom of 1040 and a height of 200, Top moves from 1040 to
            // 835 over 500 ms, leaving a 5-pixel gap above the bottom.
            DoubleAnimation timelinesAnimation = new DoubleAnimation();
            timelinesAnimation.Completed += new EventHandler(OnAnimationCompleted);
            timelinesAnimation.From = getRealBottom();
            timelinesAnimation.To = getRealBottom()-this.Height-5;
            timelinesAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            BeginAnimation(Window.TopProperty, timelinesAnimation);
        }
        //根据界面item的type，初始化设备的type默认选项
        private void InitDevTypeList()
        {
            // Resets the port, device and slave flag, clears the list and rebuilds it. There are
            // three cases. With no handle, a generic five-item list is shown. If the device or
            // port is not found, two disabled items are shown. Otherwise the port's possible types
            // are listed, followed by the optional Waves items.
            bool devFound = false;
            bool portFound = false;
            curDevPort = null;
            device = null;

            isSlaveHP = false;
            deviceListBox.Items.Clear();
            if (devHandle != 0)
            {
                // Linear search; the first device whose handle matches wins.
                for (int i = 0; i < ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList.Count; i++)
                {
                    if (ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[i].DeviceHandle == devHandle)
                    {
                        device = ObjectProvider.Instance.ZALNORIADeviceEnumerator.CommonParts.AllDeviceList[i];
                        devFound = true;
                        break;
                    }
                }
                // The port is searched by portID independently of the device lookup, and the first
                // match is kept.
                for (int i = 0; i < ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports.Count; i++)
                {
                    if (ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports[i].ID == portID)
                    {
                        portFound = true;
                        curDevPort = ObjectProvider.Instance.ZALNORIADeviceEnumerator.Ports[i];

                        if (curDevPort.JackSequence == 0xf && curDevPort.DeviceType == EIDTDeviceType.ZALNORIA_DEVICETYPE_HP)
                        {
                            isSlaveHP = true;
                        }
                        break;
                    }
                }

                if (devFound == true)
                {
                    if (portFound == true && curDevPort != null)
                    {
                        if (isSlaveHP == true)
                        {
                            if (maxxAudio != null)
                            {
                                // Even modes 0, 2, 4 and 6 map to speaker, and odd modes 1, 3 and
                                // 5 map to headphone. Example: OutputMode 3 gives headphone. Any
                                // other value leaves curDeviceType as it was before.
                                switch (maxxAudio.OutputMode)
                                {
                                    case 0:
                                    case 2:
                                    case 4:
                                    case 6:
                                        curDeviceType = EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER;
                                        break;
                                    case 1:
                                    case 3:
                                    case 5:
                                        curDeviceType = EIDTDeviceType.ZALNORIA_DEVICETYPE_HP;
                                        break;
                                }
                            }
                            else
                            {
                                curDeviceType = curDevPort.DeviceType;
                            }
                        }
                        else
                        {
                            curDeviceType = curDevPort.DeviceType;
                        }

                        // i walks PossibleDeviceTypesNameLocId in step with PossibleDeviceTypes,
                        // so the name list needs an entry for each possible type.
                        int i = 0;
                        int countSpeaker = 0;

                        foreach (EIDTDeviceType devType in curDevPort.PossibleDeviceTypes)
                        {
                            if (devType == EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER)
                                countSpeaker ++;
                            // Items are enabled. A name id that is already in the list is skipped
                            // by addDevTypeItem, so repeated names yield one item.
                            addDevTypeItem(devType, curDevPort.JackSequence, true, curDevPort.PossibleDeviceTypesNameLocId[i++]);
                        }

                        //最后再加替换的类型
                        if (maxxAudio != null && (maxxAudio.SupportSkullCandy > 0) && (countSpeaker > 0))
                        {
                            // These two items are added only when Skull support is reported and
                            // the port offers a speaker. updateSpeakerConfigOnJackDetect relies on
                            // them being the last two items in the list.
                            addSkullDevTypeItem(eWavesDeviceMode.WAVES_MODE_SKULL, true, "IDS_JACK_SKULLHP");
                            addSkullDevTypeItem(eWavesDeviceMode.WAVES_MODE_TORRITIX, true, "IDS_JACK_DELLSPEAKER");
                        }
                    }
                    else
                    {
                        // When the port is not found, the items are disabled, so the list only
                        // shows the choices and cannot change them.
                        addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_HP, 0, false, "IDS_JACK_HP");
                        addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER, 0, false, "IDS_SPEAKER_BOX");
                    }
                }
                else
                {
                    addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_HP, 0, false, "IDS_JACK_HP");
                    addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER, 0, false, "IDS_SPEAKER_BOX");
                }
            }
            else
            {
                // All items except Unknown are enabled. addDevTypeItem may already have selected
                // the item matching curDeviceType, for example Front for the default speaker type,
                // and the next step resets the selection to the first item.
                addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_HP, 0, true, "IDS_JACK_HP");
                addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER, 0, true, "IDS_JACK_FRONT");
                addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_MIC, 0, true, "IDS_MIC_BOX");
                addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_LINEIN, 0, true, "IDS_JACK_LINEIN");
                addDevTypeItem(EIDTDeviceType.ZALNORIA_DEVICETYPE_UNKNOWN, 0, false, "IDS_JACK_UNKNOWN");

                // Because devHandle is zero here, the resulting selection change returns early and
                // writes no output mode.
                deviceListBox.SelectedIndex = 0;
            }
        }
        //增加skull相关类型的item
        private void addSkullDevTypeItem(eWavesDeviceMode nSkullDevType, bool bEnabled, string devNameID)
        {
            // Works like addDevTypeItem, except that the template comes from the Waves device mode
            // and the item is selected when it matches maxxAudio's CurrentDeviceMode rather than
            // curDeviceType.
            ListBoxItem item = null;
            int index = -1;

            // An empty name id adds nothing, since the Tag would not identify the item.
            if (string.IsNullOrEmpty(devNameID))
                return;

            //check if exist the same item
            if (deviceListBox.Items.Count > 0)
            {
                bool bSame = false;
                // Items are identified by their name id in Tag, so a second item with the same id
                // is never added.
                foreach (ListBoxItem curItem in deviceListBox.Items)
                {
                    string namID = curItem.Tag as string;
                    if (namID != null && devNameID == namID)
                    {
                        bSame = true;
                        break;
                    }
                }
                if (bSame == true)
                {
                    return;
                }
            }

            item = new ListBoxItem();
            item.Tag = devNameID;
            item.IsEnabled = bEnabled;

            //template从资源中查找(把代码放置该代码段前执行主线程会产生异常)
            try
            {
                //从前边参数上下文得到加载哪个DataTemplate，加载。
                string dataTemplate;
                switch (nSkullDevType)
                {
                    case eWavesDeviceMode.WAVES_MODE_SKULL:
                        dataTemplate = "DataTemplate_SkullyHp";
                        break;
                    case eWavesDeviceMode.WAVES_MODE_TORRITIX:
                        dataTemplate = "DataTemplate_TorritixSpeaker";
                        break;
                    default:
                        dataTemplate = "DataTemplate_OtherDevice";
                        break;
                }
                // If the resource lookup or the loading fails, the exception is caught and the
                // item is still added, possibly without content.
                DataTemplate template = Application.Current.FindResource(dataTemplate) as DataTemplate;
                item.Content = template.LoadContent();
                StackPanel stackPanel = item.Content as StackPanel;
                //寻找Text控件
                TextBlock textblock = GUIHelper.FindChild<TextBlock>(stackPanel, null);
                if (textblock != null)
                {
                    textblock.Text = App.LoadString(devNameID);
                }
            }
            catch (System.Exception ex) { }

            // Items.Add returns the new item's position, which is then used for selection.
            index = deviceListBox.Items.Add(item);
            //相对应的就选中
            if (maxxAudio != null)
            {
                if((maxxAudio.CurrentDeviceMode == nSkullDevType)
                 && (index >= 0))
                {
                    // Setting SelectedIndex raises SelectionChanged, which queues the update that
                    // applies the mode.
                    deviceListBox.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Attached to the slide-in animation; nothing runs when it finishes.
        /// </summary>
        private void OnAnimationCompleted(object sender, EventArgs e)
        {

        }


        private void notifyIcon_MouseClick(object sender, EventArgs e)
        {
        }
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // Shows the hidden window again; the tray icon stays in place.
            Visibility = Visibility.Visible;
        }
        private void open_Click(object sender, EventArgs e)
        {
            Visibility = Visibility.Visible;
        }
        private void exit_Click(object sender, EventArgs e)
        {
            // Same sequence as close_Click: the flag must be set first or Window_Closing cancels
            // the close.
            closed = true;
            Close();
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A close that did not come through close_Click or exit_Click is cancelled and the
            // window stays open. When the close goes ahead, the tray icon is disposed so it leaves
            // the notification area.
            e.Cancel = !closed;
            if (closed == true && notifyIcon != null)
                notifyIcon.Dispose();
        }
#region AutoHide 定时器操作
        private void StartAutoHideTimer()
        {
            // The timer is created once and then reused. Start on a running timer restarts the
            // 15000 ms (15 s) countdown.
            if (autoHideTimer == null)
            {
                autoHideTimer = new Timer();
                autoHideTimer.Interval = 15000.0;
                autoHideTimer.Elapsed += new ElapsedEventHandler(OnAutoHidetTimer_Elapsed);
                autoHideTimer.Enabled = true;
            }
            autoHideTimer.Start();  //start or restart timer
        }
        private delegate void AutoHideDelegate();
        private void OnAutoHidetTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the shutdown is
            // marshalled to the window's dispatcher.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new AutoHideDelegate(SafeAutoHide));
        }
        private void SafeAutoHide()
        {
            try
            {
                // Runs on the UI thread. It stops, disposes and clears the timer before shutting
                // down, so no later Elapsed repeats the shutdown. Errors are swallowed.
                autoHideTimer.Stop();
                autoHideTimer.Dispose();
                autoHideTimer = null;
                Application.Current.Shutdown();
            }
            catch (Exception ex) { }
        }
#endregion
        /// <summary>
        /// Null until the first deactivation calls StartAutoHideTimer, and cleared again by
        /// SafeAutoHide.
        /// </summary>
        private System.Timers.Timer autoHideTimer;

        #region Add UI controls based on devType and seq,add the related CPL code
        /// <summary>
        /// Adds one list item for a device type. The name id must be non-empty and must not already
        /// be in the list. The template is chosen by type, its text is set from the localized name,
        /// and the item is selected when its type equals curDeviceType.
        /// </summary>
        private void addDevTypeItem(EIDTDeviceType devType, byte seq, bool bEnabled, string devNameID)
        {
            ListBoxItem item = null;
            int index = -1;

            if (string.IsNullOrEmpty(devNameID))
                return;

            //check if exist the same item
            if (deviceListBox.Items.Count > 0)
            {
                bool bSame = false;
                foreach (ListBoxItem curItem in deviceListBox.Items)
                {
                    string namID = curItem.Tag as string;
                    if (namID != null && devNameID == namID)
                    {
                        bSame = true;
                        break;
                    }
                }
                if (bSame == true)
                {
                    return;
                }
            }

            item = new ListBoxItem();
            item.Tag = devNameID; 
            item.IsEnabled = bEnabled;

            //template从资源中查找(把代码放置该代码段前执行主线程会产生异常)
            try
            {
                //从前边参数上下文得到加载哪个DataTemplate，加载。
                string dataTemplate;
                // Unselected speaker shares the speaker template. Other, SPDIF and every type not
                // listed use the generic template.
                switch (devType)
                {
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_LINEIN:
                        {
                            dataTemplate = "DataTemplate_Linein";
                        }
                        break;
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_MIC:
                        {
                            dataTemplate = "DataTemplate_Mic";
                        }
                        break;
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_HP:
                        {
                            dataTemplate = "DataTemplate_Headphone";
                        }
                        break;
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER:
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_UNSEL_SPEAKER:
                        {
                            dataTemplate = "DataTemplate_Speaker";
                        }
                        break;
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_OTHER:
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_SPDIF:
                    default:
                        {
                            dataTemplate = "DataTemplate_OtherDevice";
                        }
                        break;
                }
                DataTemplate template = Application.Current.FindResource(dataTemplate) as DataTemplate;
                item.Content = template.LoadContent();
                StackPanel stackPanel = item.Content as StackPanel;
                //寻找Text控件
                TextBlock textblock = GUIHelper.FindChild<TextBlock>(stackPanel, null);
                if (textblock != null)
                {
                    textblock.Text = App.LoadString(devNameID);
                }
            }
            catch (System.Exception ex) { }

            index = deviceListBox.Items.Add(item);
            //相对应的就选中
            // Every item whose type matches is selected in turn, so the last matching
            // item added is the one that stays selected.
            if (curDeviceType == devType && index >= 0)
            {
                deviceListBox.SelectedIndex = index;
            }
        }

        private void deviceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no device handle there is no port to update, so selection is only visual.
            if (devHandle == 0)
                return;

            if (deviceListBox.SelectedItem != null && deviceListBox.SelectedItem is ListBoxItem)
            {
                // Queued at Background priority, so it runs after the current list building and
                // layout. Each programmatic selection made while the list is built queues another
                // call, and those calls read the final SelectedIndex.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new UpdateSpeakerCfgDelegate(updateSpeakerConfigOnJackDetect));
            }
        }
        private delegate void UpdateSpeakerCfgDelegate();
        //根据listItem设置，修改speakerconfig
        private void updateSpeakerConfigOnJackDetect()
        {
            // Turns the current selection into curDeviceType, or into a Waves device mode, and
            // then writes the matching output mode. It needs a resolved port to interpret the
            // index; without one, the existing curDeviceType is used.
            if (devHandle == 0)
                return;

            //isSlaveHP
            if (curDevPort != null)
            {
                // Records the chosen index on the port object itself.
                curDevPort.SelectedIndex = deviceListBox.SelectedIndex;
                
                if (isSlaveHP == true)
                {
                    // For a slave headphone port, index 0 means headphone and index 1 means
                    // speaker, whatever the item order. Other indexes keep the previous type.
                    if (deviceListBox.SelectedIndex == 0)
                    {
                        curDeviceType = EIDTDeviceType.ZALNORIA_DEVICETYPE_HP;
                    }
                    if (deviceListBox.SelectedIndex == 1)
                    {
                        curDeviceType = EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER;
                    }
                    if (maxxAudio != null && maxxAudio.SupportSkullCandy > 0 && curDevPort.PossibleDeviceTypes.Contains(EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER))
                    {
                        // InitDevTypeList adds the two Waves items last, when the port offers a
                        // speaker, so the last two indexes map to them. Example: with 4 items,
                        // index 2 selects the Skull mode and index 3 selects the Torritix mode.
                        if (deviceListBox.SelectedIndex == deviceListBox.Items.Count - 2 && maxxAudio!=null)
                        {
                            // The Waves device mode is set and the method returns, so the output
                            // mode is not written for these two items.
                            maxxAudio.CurrentDeviceMode = eWavesDeviceMode.WAVES_MODE_SKULL;
                            return;
                        }
                        else if (deviceListBox.SelectedIndex == deviceListBox.Items.Count - 1 && maxxAudio!=null)
                        {
                            maxxAudio.CurrentDeviceMode = eWavesDeviceMode.WAVES_MODE_TORRITIX;
                            return;
                        }
                    }
                }
                else
                {
                    // For other ports the type comes from the port, not from the selected index.
                    curDeviceType = curDevPort.DeviceType;
                }
            }

            //speaker config config the speakerconfig later
            if (curDeviceType == EIDTDeviceType.ZALNORIA_DEVICETYPE_HP)
            {
                // For both headphone and speaker the same priority applies: Waves when present,
                // otherwise SRS. Any other type writes nothing.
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
            else if (curDeviceType == EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER)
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

        private void setSpeakerConfig(eSpeakerConfig spkconfig)
        {
            // Finds the position of spkconfig in the device's configuration list and selects it.
            // If the value is absent, the selection stays unchanged. It uses device, which must be
            // non-null.
            int index = 0;
            foreach (eSpeakerConfig cfg in device.SpeakerConfig.ConfigList)
            {
                if (cfg == spkconfig)
                {
                    device.SpeakerConfig.SelectedConfig = index;
                    break;
                }
                index++;
            }
        }
        #endregion

        #region 输出模式设置
        private IStorageCtrl _RawStorageCtrl;
        /// <summary>
        /// The storage control is created on first use and then reused for every later read.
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

        //设置Waves输出模式并存储
        private void setMaxxAudioOutMode()
        {
            if (maxxAudio == null)
                return;

            // The module key is fixed, and the XML key names the device type. Other device types
            // skip the storage read and end with mode 1. Example: for a speaker with no stored
            // value, OutputMode becomes 2.
            string MaxxAudioXMLKey = "Speaker";
            string MaxxAudioKey = "WAVES";

            uint curMode = 1;
            uint savedMode;

            switch (curDeviceType)
            {
                case EIDTDeviceType.ZALNORIA_DEVICETYPE_HP:
                    MaxxAudioXMLKey = "Headphone";

                    curMode = 1;
                    // The saved value replaces the default only when the storage read succeeds
                    // (status 0). The default is 1 for headphones and 2 for speakers.
                    if (_StorageCtrl.GetStorageInteger(
                        ZALNORIA_EStorage_Settings.ZALNORIA_ESTORAGE_SETTINGS,
                        ZALNORIA_EApp.ZALNORIA_EAPP_MODULE_WAVES,
                        MaxxAudioKey,
                        MaxxAudioXMLKey,
                        out savedMode) == 0)
                        curMode = savedMode;

                    break;
                case EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER:
                    MaxxAudioXMLKey = "Speaker";
                    curMode = 2;

                    if (_StorageCtrl.GetStorageInteger(
                        ZALNORIA_EStorage_Settings.ZALNORIA_ESTORAGE_SETTINGS,
                        ZALNORIA_EApp.ZALNORIA_EAPP_MODULE_WAVES,
                        MaxxAudioKey,
                        MaxxAudioXMLKey,
                        out savedMode) == 0)
                        curMode = savedMode;

                    break;
            }
            // The stored value is unsigned; it is cast to int for the Waves property.
            maxxAudio.OutputMode = (int)curMode;            
        }
        private void setSRSOutMode()
        {
            // Headphone gives SRS mode 2, and speaker or any other type gives 1. The basic SRS
            // interface is preferred over Premium, and SyncSRS is called after the mode is set.
            if (SRSAPO == null && SRSPremium == null)
                return;

            var devSRSMode = 1;
                switch (curDeviceType)
                {
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_HP:
                            devSRSMode = 2;
                        break;
                    case EIDTDeviceType.ZALNORIA_DEVICETYPE_SPEAKER:
                            devSRSMode = 1;
                        break;
                }

            if (SRSAPO != null)
            {
                SRSAPO.SpkModeForPopupWin = devSRSMode;
                SRSAPO.SyncSRS();
            }
            else
            {
                SRSPremium.SpkModeSelected = devSRSMode;
                SRSPremium.SyncSRS();
            }
        }
#endregion
#region 消息处理
        private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // wParam carries the device handle and lParam carries the port id. Only a message with
            // both non-zero is handled; any other message passes through with handled left false.
            if (msg == 0x8002)
            {
                int nDev = (int)wParam;
                // The message carries the port id in lParam; the cast through long keeps the low 32
                // bits, so a port id above int.MaxValue still comes back as the same uint value.
                uint uPort = (uint)(long)lParam;
                Trace.WriteLine("CYROREX: HwndSourceHook mainwindow recieved message. nDev=" + nDev.ToString() + " uPort=" + uPort.ToString());
                if (nDev != 0 && uPort != 0)
                {
                    devHandle = nDev;
                    portID = uPort;
                    // Rebuilds the list for the new jack while the popup is already showing.
                    InitDevTypeList();
                    handled = true;

                    //Rest and reschedule the autohide window.
                    if (autoHideTimer != null)
                    {
                        // Restarts the countdown only when a timer already exists; otherwise the
                        // next deactivation creates it.
                        autoHideTimer.Stop();
                        StartAutoHideTimer();
                    }
                }
            }
            return IntPtr.Zero;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // Stops the auto-hide countdown while the popup has focus, so it stays open while the
            // user works with it.
            if (autoHideTimer != null)
            {
                autoHideTimer.Stop();
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing focus starts the countdown or restarts it from zero; after 15 seconds the
            // application shuts down.
            StartAutoHideTimer();
        }

        
#endregion
    }
}
