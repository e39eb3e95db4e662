/*
 * Hosts the main borderless window: it blocks a second running copy, shows a splash screen on its
 * own STA thread, builds the six setting and view pages once, and wires them to the Logic1 timer
 * and parameter events. On load it opens the USB link and sends each completed transfer through
 * Logic1 before refreshing the pages that show that command's data. The left menu grids swap which
 * page fills the frame, and the bottom bar shows the link state by colour and text. Window
 * dragging, double-click sizing and a corner resize grip are handled here because the window has
 * no system frame.
 */
using EvneTor;
using RendaRo;
using OscilloscopeControl;
using S8_Assistant.Tools;
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace S8_Assistant
{
    public partial class mWindow1 : Window
    {
        /// <summary>
        /// Mirrors the Win32 hit-test codes a WM_NCHITTEST handler may return; members without a
        /// value count up from the one before, so HTMENU is 5 and HTBOTTOMRIGHT is 17.
        /// </summary>
        public enum HitTest
        {
            HTERROR = -2, //0xfffffffe
            HTTRANSPARENT,//0xffffffff
            HTNOWHERE,    //0
            HTCLIENT,//1
            HTCAPTION,
            HTSYSMENU,//    3
            HTGROWBOX,//     4
            HTSIZE = HTGROWBOX,
            HTMENU,
            HTHSCROLL,
            HTVSCROLL,
            HTMINBUTTON,
            HTMAXBUTTON,
            HTLEFT,//            10
            HTRIGHT,
            HTTOP,
            HTTOPLEFT,
            HTTOPRIGHT,//     14
            HTBOTTOM,
            HTBOTTOMLEFT,
            HTBOTTOMRIGHT,
            HTBORDER,          //18
            HTREDUCE = HTMINBUTTON,
            HTZOOM=HTMAXBUTTON,
            HTSIZEFIRST = HTLEFT,
            HTSIZELAST = HTBOTTOMRIGHT,//0x00000011
            HTOBJECT = 19,
            HTCLOSE,
            HTHELP
        }
        /// <summary>
        /// Windows sends this message to ask which part of the window lies under the cursor;
        /// WndProc intercepts it.
        /// </summary>
        const int WM_NCHITTEST = 0x84;

        //用于保存左边按钮
        Grid[] MenuList;
        //These are our User Controls
        
        Page_StableSetting  mPage_StableSetting;
        Page_AirCraftFrame  mPage_AirCraftFrame;
        Page_Safe mPage_Safe;
        Page_System mPage_System;
        Page_SensorView mPage_DataView;
        Page_StateView mPage_StateView;

        /// <summary>
        /// Raises the periodic and parameter events the pages subscribe to, and carries out
        /// parameter reads and writes for the Read and Write buttons.
        /// </summary>
        private Logic1 mLogic1;

        //=====================
        public static Process GetRunningInstance()
        {
            // Another instance is a process with the same process name and the same executable
            // path but a different Id; the first one found is returned, or null when this is the
            // only copy.
            Process currentProcess = Process.GetCurrentProcess();
            string fileName = currentProcess.MainModule.FileName;

            Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
            foreach (Process process in processesByName)
            {
                if (process.MainModule.FileName == fileName)
                {
                    if (process.Id != currentProcess.Id)
                        return process;
                }
            }
            return null;
        }
        /// <summary>
        /// Splash window created and shown on the thread started in the constructor; Window_Loaded
        /// closes it through DoClose once the pages and USB link are set up.
        /// </summary>
        Win_Startup StartUpWindows;
        /// <summary>
        /// Set once the splash has loaded inside its ShowDialog, so DoClose never comes first.
        /// </summary>
        ManualResetEvent StartUpShown = new ManualResetEvent(false);
        /// <summary>
        /// Shows an error and closes the window when the current Windows user is not in the
        /// Administrators role; any exception from the identity lookup is ignored and the window
        /// stays open.
        /// </summary>
        private void CheckAdministrator()
        {
            try
            {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                WindowsPrincipal pricipal = new WindowsPrincipal(id);
                bool b = pricipal.IsInRole(WindowsBuiltInRole.Administrator);
                if (!b)
                {
                    MessageBox.Show("Please run with administrator privileges.", "Run Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// Height in pixels of the top strip that starts a drag or a double-click resize; the
        /// constructor sets it to 24, matching the first row of the window's grid.
        /// </summary>
        public int TitleHeight = 16;
        /// <summary>
        /// Distance in pixels from the bottom-right corner within which WndProc reports the resize
        /// grip.
        /// </summary>
        private readonly int agWidth = 12;//可改变窗体的像素范围
        private readonly int bThickness = 4;//可改变窗体的像素范围
        /// <summary>
        /// Reused by WndProc to hold the cursor's screen position from each hit-test message.
        /// </summary>
        Point mousePoint = new Point();

        
        public mWindow1()
        {
            // If another copy is already running, the window closes without building its UI or
            // subscribing to any events.
            if (GetRunningInstance() != null)
            {
                Close();
            }
            else
            {
                InitializeComponent();
                // With fixedSize true, the corner resize grip in WndProc is disabled and a
                // double-click never maximises.
                fixedSize = true;//固定大小
                TitleHeight = 24;//12.5
                this.MouseLeftButtonDown += WinHead_MouseLeftButtonDown;//窗体移动
                this.MouseDoubleClick += Window_MouseDoubleClick;

              

                // The splash screen gets its own STA thread so its modal ShowDialog loop keeps
                // running while this thread builds the pages; as a background thread it does not
                // keep the process alive.
                Thread threadX = new Thread(ThreadShowInit);//创建进程执行
                threadX.SetApartmentState(ApartmentState.STA);

                threadX.IsBackground = true;
                threadX.Start();
                
                // Each page is created once and kept, so switching menus keeps a page's state
                // instead of rebuilding it.
                mPage_AirCraftFrame = new Page_AirCraftFrame();
                mPage_StableSetting = new Page_StableSetting();
                mPage_Safe = new Page_Safe();
                mPage_System = new Page_System();
                mPage_StateView = new Page_StateView();
                mPage_DataView = new Page_SensorView();
                mLogic1 = new Logic1();

                //===================== time call back 
                mLogic1.TimeCall += new Logic1.TimeCallEventHandler(mPage_AirCraftFrame.TimeCallEventHandler);
                // Page_System subscribes two handlers; every page and this window's own
                // TimeCallEventHandler run on each TimeCall, in the order they were added.
                mLogic1.TimeCall += new Logic1.TimeCallEventHandler(mPage_StableSetting.TimeCallEventHandler);
                mLogic1.TimeCall += new Logic1.TimeCallEventHandler(mPage_Safe.TimeCallEventHandler);
                mLogic1.TimeCall += new Logic1.TimeCallEventHandler(mPage_System.TimeCallEventHandler);
                mLogic1.TimeCall += new Logic1.TimeCallEventHandler(mPage_System.Time2CallEventHandler);
                mLogic1.TimeCall += new Logic1.TimeCallEventHandler(mPage_StateView.TimeCallEventHandler);
                mLogic1.TimeCall += new Logic1.TimeCallEventHandler(TimeCallEventHandler);
                
                // The state map and data chart also refresh on TimeCall_20HZ.
                mLogic1.TimeCall_20HZ += new Logic1.TimeCallEventHandler(mPage_StateView.Time2CallEventHandler);
                mLogic1.TimeCall_20HZ += new Logic1.TimeCallEventHandler(mPage_DataView.Time2CallEventHandler);


                // Through these events Logic1 asks the three editing pages to show the current
                // parameters or to copy their edited values back, and asks the status bar to show
                // the save state.
                mLogic1.UpdateParamterToUI += new Logic1.TimeCallEventHandler(CallBack_UpdateParameterToUI);
                mLogic1.UpdateParamterFromUI += new Logic1.TimeCallEventHandler(CallBack_UpdateParameterFromUI);
                mLogic1.ReadyToSaveParameter += new Logic1.TimeCallEventHandler(CallBack_ReadytoSave);
                
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // MenuList must be filled before the Grid_MouseLeftButtonDown call below, which clears
            // every entry's background.
            this.MenuList = new System.Windows.Controls.Grid[] { g_m_1, g_m_2, g_m_3, g_m_4, g_m_5, g_m_6 };

            BitmapImage bi3 = new BitmapImage();
            bi3.BeginInit();
            // The logo is read from LOGO_T.png relative to the application's site of origin, not
            // from an embedded resource.
            System.Windows.Resources.StreamResourceInfo streamInfo = Application.GetRemoteStream(new Uri("LOGO_T.png", UriKind.Relative));
            bi3.StreamSource = streamInfo.Stream;
            bi3.EndInit();
            img_logo.Source = bi3;

            // Logic1 is initialised before the USB link opens and before completion events are
            // routed to it.
            mLogic1.Init();

            SGlobalVariable.mUsbCommunication.Init(this);
            SGlobalVariable.mUsbCommunication.Open();
            SGlobalVariable.mUsbCommunication.ComIsComplete += Event_IsComComplete;
            // Other code can start a parameter read through this global delegate, which points at
            // Logic1.TimeToReadParameter.
            SGlobalVariable.ReadParameterFromAircraft = new SGlobalVariable.WriteToAircraft(mLogic1.TimeToReadParameter);
            // Selects the System page at start-up; the handler never reads its event arguments, so
            // null is passed.
            this.Grid_MouseLeftButtonDown(this.g_m_4,null);

            // The splash stays up until this point, and the administrator check after it may still
            // close the main window.
            StartUpShown.WaitOne();
            this.StartUpWindows.DoClose();
            CheckAdministrator();
        }

        /// <summary>
        /// Runs on every TimeCall: a failed link turns the indicator red and asks for a device, and
        /// a working link with no unsaved changes turns it green; with unsaved changes the yellow
        /// set by CallBack_ReadytoSave stays.
        /// </summary>
        public void TimeCallEventHandler(object sender)
        {
            if (SGlobalVariable.mUsbCommunication.IsLinkFail)
            {
                IMG_LinkIndication.Fill = new SolidColorBrush(Colors.Red);
                L_CommunicationTip.Content = Application.Current.Resources.MergedDictionaries[0]["LS_DeviceReqConnect"].ToString();
            }
            else if (!mLogic1.Parameterhasmodfly)
                IMG_LinkIndication.Fill = new SolidColorBrush(Color.FromArgb(0xff,0x00,251,28));
        }
        /// <summary>
        /// Always restores the connected text with the device IdNumber; a non-null sender then
        /// replaces it with the ready-to-save text and a yellow indicator.
        /// </summary>
        public void CallBack_ReadytoSave(object sender)
        {
            L_CommunicationTip.Content = Application.Current.Resources.MergedDictionaries[0]["LS_DeviceConnected"].ToString() + SGlobalVariable.IdNumber.ToString();
            if (sender != null)
            {
                IMG_LinkIndication.Fill = new SolidColorBrush(Colors.Yellow);
                L_CommunicationTip.Content = Application.Current.Resources.MergedDictionaries[0]["LS_ReadyToSave"].ToString();
            }
        }
        /// <summary>
        /// Refreshes only the three pages that edit settings; the System, state map and data chart
        /// pages refresh from transfer results in Event_IsComComplete.
        /// </summary>
        public void CallBack_UpdateParameterToUI(object sender)
        {
            mPage_AirCraftFrame.ShowParameter();
            mPage_StableSetting.ShowParameter();
            mPage_Safe.ShowParameter();
        }
        /// <summary>
        /// Pulls edited values from the same three pages, the reverse of
        /// CallBack_UpdateParameterToUI.
        /// </summary>
        public void CallBack_UpdateParameterFromUI(object sender)
        {
            mPage_AirCraftFrame.UpdateParameterTable();
            mPage_StableSetting.UpdateParameterTable();
            mPage_Safe.UpdateParameterTable();
        }
        public void Event_IsComComplete(byte cmd,byte[] databuf,int datalen)
        {
            // USB completions can arrive on another thread; Dispatcher.Invoke re-enters this
            // method on the UI thread and blocks the caller until it finishes, so pages are only
            // touched on the UI thread.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new HidUsbCommunication.Event_ComComplete(Event_IsComComplete), new object[] { cmd,databuf,datalen});
            }
            else
            {
                // Logic1 processes every reply first; the two commands below then also refresh
                // pages.
                mLogic1.Event_IsComComplete(cmd, databuf, datalen);
                if(cmd == SGlobalVariable.CI_GetRecData)//recordata
                {
                    // A record-data reply is unpacked into the global RecordData structure before
                    // the state map and data chart read it; a reply shorter than the structure is
                    // dropped.
                    object record = Logic1.BytesToStruts(databuf, SGlobalVariable.RecordData.GetType());
                    if (record == null) return;
                    SGlobalVariable.RecordData = (SGlobalVariable.tRecordData)record;
                    mPage_StateView.ShowParameter();
                    mPage_DataView.ShowParameter();
                } 
                else if (cmd == SGlobalVariable.CI_GetMacDesc)//getdesc
                {
                    // A device-description reply updates the System page and the status text with
                    // the IdNumber.
                    mPage_System.ShowParameter();
                    L_CommunicationTip.Content = Application.Current.Resources.MergedDictionaries[0]["LS_DeviceConnected"].ToString() + SGlobalVariable.IdNumber.ToString();
                }
            }
        }
        public void ThreadShowInit()
        {
            StartUpWindows = new Win_Startup();
            StartUpWindows.Loaded += delegate { StartUpShown.Set(); };
            StartUpWindows.ShowDialog();
        }

        
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the highlight from every menu grid, then marks the clicked one with the brush
            // from the second merged resource dictionary.
            for (var i = 0; i < MenuList.Length; i++)
                MenuList[i].Background = null;
            SolidColorBrush brush = (SolidColorBrush)Application.Current.Resources.MergedDictionaries[1]["MenuSelBackgroundBrush"];

            ((Grid)sender).Background = brush;

            // The title shows the menu grid's tooltip; the Read and Write buttons are shown by
            // default and hidden below for pages that do not edit parameters.
            this.mTitle.Content = ((Grid)sender).ToolTip;
            this.RWPlane.Visibility = System.Windows.Visibility.Visible;
            // The page number is the grid name after its fourth character, so g_m_3 gives 3; a
            // number outside 1 to 6 leaves the frame unchanged.
            switch (Convert.ToInt32(((Grid)sender).Name.Substring(4)))
            {
                case 1:
                    this.islandFrame.Content = this.mPage_StableSetting;
                    break;
                case 2:
                    this.islandFrame.Content = this.mPage_AirCraftFrame;
                    break;
                case 3:
                    this.islandFrame.Content = this.mPage_Safe;
                    break;
                case 4:
                    this.islandFrame.Content = this.mPage_System;
                    this.RWPlane.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case 5:
                    this.islandFrame.Content = this.mPage_StateView;
                    this.RWPlane.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case 6:
                    this.islandFrame.Content = this.mPage_DataView;
                    this.RWPlane.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }

        }

        private void Button_Click_ReadPar(object sender, RoutedEventArgs e)
        {
            // A false result from ReadParameter is reported to the user as no connection.
            if (!mLogic1.ReadParameter())
                MessageBox.Show("No Connect");
        }

        private void Button_Click_WritePar(object sender, RoutedEventArgs e)
        {
            mLogic1.WriteParameterToAircraft();
        }



        #region 边框拖拽，窗体移动，关闭窗体

        /// <summary>
        /// When true, a double-click only restores normal size and the corner resize grip is
        /// disabled.
        /// </summary>
        public bool fixedSize;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook needs the window's Win32 handle, which exists only from OnSourceInitialized
            // onward.
            HwndSource hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                hwndSource.AddHook(WndProc);
            }
        }
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_NCHITTEST:
                    // lParam packs the cursor's screen X in its low 16 bits and its Y in the next
                    // 16 bits, both signed; ToInt64 takes it whole in a 64-bit process too.
                    mousePoint.X = (short)(lParam.ToInt64() & 0xffff);
                    mousePoint.Y = (short)(lParam.ToInt64() >> 16);
                    handled = true;
                    // Both distances to the bottom-right corner must be within agWidth; for
                    // example, Left 100 and ActualWidth 1000 with cursor X 1095 gives 5, which
                    // qualifies.
                    if ((this.ActualWidth + this.Left - mousePoint.X) <= this.agWidth && (this.ActualHeight + this.Top - mousePoint.Y) <= this.agWidth)
                    {
                        if (!fixedSize)
                            return new IntPtr((int)HitTest.HTBOTTOMRIGHT);
                    }

                    // Every other position is left to default processing, so the window keeps its
                    // normal hit testing.
                    handled = false;
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion


        #region 拖拽窗体操作
        public void WinHead_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press within the top TitleHeight pixels moves the window; DragMove needs the
            // left button still held down.
            if (e.GetPosition(this).Y < TitleHeight)//只在上方移动
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
        }
        #endregion
        #region 窗体双击  窗体放大
        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //双击头
            if (fixedSize)
            {
                // With fixedSize set, any double-click returns the window to normal size and never
                // maximises it.
                this.WindowState = WindowState.Normal;

                return;
            }


            // Otherwise a double-click in the title strip toggles between maximised and normal.
            if (e.GetPosition(this).Y < TitleHeight)
            {

                if (WindowState == WindowState.Maximized)
                    WindowState = WindowState.Normal;

                else
                    WindowState = WindowState.Maximized;


            }
        }
        #endregion
        #region 退出软件
        private void Grid_ExitApp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
