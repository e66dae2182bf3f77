/*
 * Starts the application and hosts its page navigation. On first construction it opens or creates
 * the SQLite database under App_Data, reads the server from server.ini, prepares the Thumbnail and
 * Log folders and the logger, then builds the start page in the language chosen by lang.ini and
 * navigates to it. Later new navigations are cancelled, faded out, replayed and faded in, while
 * Back, Forward and Refresh are refused. A window-message hook receives text commands sent with
 * WM_COPYDATA and passes them to the start page's current screen page.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Misc;
using SQLite;
using Utility;

namespace DS_Lite_WPF
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Navigation.NavigationWindow
    {
        #region 類別函數
        public MainWindow()
        {
            try
            {
                InitializeComponent();

                // Setup runs only while the database is not connected; the state is read from the
                // DSLiteDatabaseAPI type, so a second MainWindow built in the same process skips
                // all of it and navigates nowhere.
                if (DSLiteDatabaseAPI.IsConnected == false)
                {
                    // Initialize Database Path
                    string dbFolderPath = string.Format(@"{0}\App_Data", AppDomain.CurrentDomain.BaseDirectory);
                    if (Directory.Exists(dbFolderPath) == false)
                    {
                        Directory.CreateDirectory(dbFolderPath);
                    }

                    string dbPath = string.Format(@"{0}\\ds_lite.db", dbFolderPath);

                    // Each failure shows its message and returns early, leaving the window with no
                    // page and Start unset.
                    if (InitializeDB(dbPath) != 0)
                    {
                        MessageBox.Show(ErrorMessage, "Easy Signage");
                        return;
                    }

                    // Default server, kept unless server.ini names another.
                    Server = "license.signage-vendor.example";
                    ReadServerSetting();

                    if (Directory.Exists(string.Format(@"{0}\Thumbnail", AppDomain.CurrentDomain.BaseDirectory)) == false)
                    {
                        Directory.CreateDirectory(string.Format(@"{0}\Thumbnail", AppDomain.CurrentDomain.BaseDirectory));
                    }

                    string logFolderPath = string.Format(@"{0}\Log", AppDomain.CurrentDomain.BaseDirectory);
                    CurrentLogger = new Logger();
                    CurrentLogger.FolderPath = logFolderPath;
                    // The logger has to be started before GotoStart, which hands it to the start
                    // page.
                    if (CurrentLogger.Start() != 0)
                    {
                        MessageBox.Show(CurrentLogger.ErrorMessage, "Easy Signage");
                        return;
                    }

                    GotoStart();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[MainWindow] [MainWindow] {0}", ex.Message), "Easy Signage");
            }
        }
        #endregion

        #region 類別方法
        private int InitializeDB(string dbPath)
        {
            // A missing file is treated as a new database: after connecting, every table is
            // created in turn, and the first step that fails stops with -1 and copies
            // DSLiteDatabaseAPI.ErrorMessage into ErrorMessage.
            if (File.Exists(dbPath) == false)
            {
                if (DSLiteDatabaseAPI.Connect(dbPath) != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }

                if (DSLiteDatabaseAPI.CreateScreenTable() != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }

                if (DSLiteDatabaseAPI.CreateZoneTable() != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }

                if (DSLiteDatabaseAPI.CreateMediaTable() != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }

                if (DSLiteDatabaseAPI.CreateMarqueeTable() != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }

                if (DSLiteDatabaseAPI.CreateLayoutTable() != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }

                if (DSLiteDatabaseAPI.CreatePlaylistTable() != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }

                if (DSLiteDatabaseAPI.CreateTemplateTable() != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }                    
            }
            else
            {
                // An existing file is only connected to; its tables are neither created nor
                // checked.
                if (DSLiteDatabaseAPI.Connect(dbPath) != 0)
                {
                    ErrorMessage = string.Format("[Error] [MainWindow] {0}", DSLiteDatabaseAPI.ErrorMessage);
                    return -1;
                }
            }

            // DBPath is set only on success, and it is the path GotoStart passes to the start
            // page.
            DBPath = dbPath;
            return 0;
        }

        /// <summary>
        /// Reads server.ini lines of the form key=value, as lang.ini is read: the key "server"
        /// names the licence server (host or host:port). Without the file the default stays.
        /// </summary>
        private void ReadServerSetting()
        {
            string settingFilename = string.Format(@"{0}\server.ini", AppDomain.CurrentDomain.BaseDirectory);
            if (File.Exists(settingFilename))
            {
                foreach (string line in File.ReadAllLines(settingFilename))
                {
                    // Only the text between the first and second '=' is taken, so "server=a=b"
                    // gives "a"; a line without '=' yields one field and fails the length check,
                    // and when several lines name the server the last one wins.
                    string[] settings = line.Split(new char[] { '=' });
                    if (settings[0].Trim().ToLower() == "server" && settings.Length > 1)
                    {
                        Server = settings[1].Trim();
                    }
                }
            }
        }

        private void GotoStart()
        {
            //設定語系
            string defaultLangFilename = string.Format(@"{0}\lang.ini", AppDomain.CurrentDomain.BaseDirectory);
            // en-US stays the language when lang.ini is absent or gives no value recognised below.
            string testLang = string.Format("en-US");
            if (File.Exists(defaultLangFilename))
            {
                using StreamReader readStream = new StreamReader(defaultLangFilename);
                string line = null;
                while ((line = readStream.ReadLine()) != null)
                {
                    string[] settings = line.Split(new char[] { '=' });
                    // The key is compared case-insensitively but untrimmed, so " lang=1" is
                    // ignored; among matching lines the last recognised value wins, and an
                    // unrecognised value leaves the earlier choice.
                    if (settings[0].ToLower() == "lang")
                    {
                        // "1", an exact "tw" or "zh-tw" in any letter case select zh-TW; "0", an
                        // exact "en" or "en-us" in any letter case select en-US.
                        if (settings[1] == "1" || settings[1].ToLower() == "zh-tw" || settings[1] == "tw")
                        {
                            testLang = string.Format("zh-TW");
                        }
                        else if (settings[1] == "0" || settings[1].ToLower() == "en-us" || settings[1] == "en")
                        {
                            testLang = string.Format("en-US");
                        }
                    }
                }

                readStream.Close();
            }

            // The logger, database path and server are handed over before LoadLicense runs and
            // before the page is shown.
            Start = new StartPage(testLang);
            Start.CurrentLogger = CurrentLogger;
            Start.DBPath = DBPath;
            Start.Server = Server;
            Start.LoadLicense();
            this.NavigationService.Navigate(Start);
        }
        #endregion

        #region 使用者事件
        private void NavigationWindow_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                // The first navigation, made while Content is still null, and the one replayed by
                // FadeOutCompleted with _allowDirectNavigation set both pass straight through.
                if (this.Content != null && !_allowDirectNavigation)
                {
                    // Back, Forward and Refresh are cancelled without any fade.
                    if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back ||
                        e.NavigationMode == System.Windows.Navigation.NavigationMode.Forward ||
                        e.NavigationMode == System.Windows.Navigation.NavigationMode.Refresh)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Intercept the navigation operation and start the transition animation
                    e.Cancel = true;
                    // Only the latest request is kept for FadeOutCompleted to replay; hit testing
                    // is off during the 300 ms fade so the fading page takes no mouse input.
                    _navArgs = e;

                    this.IsHitTestVisible = false;
                    var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(0.0, new System.Windows.Duration(TimeSpan.FromMilliseconds(300)));
                    fadeOut.Completed += new EventHandler(FadeOutCompleted); ;
                    this.BeginAnimation(System.Windows.Navigation.NavigationWindow.OpacityProperty, fadeOut);
                }
                // Clearing the flag lets the replayed navigation through only once, so the next
                // request is intercepted again.
                _allowDirectNavigation = false;
            }
            catch(Exception ex)
            {
                MessageBox.Show(string.Format("[MainWindow] [NavigationWindow_Navigating] {0}", ex.Message), "Easy Signage");
            }
        }

        // Transition animation completed, now navigate to the desired page.
        void FadeOutCompleted(object sender, EventArgs e)
        {
            ((System.Windows.Media.Animation.AnimationClock)sender).Completed -= FadeOutCompleted;
            // Hit testing returns and the flag is set before navigating, so the Navigating handler
            // lets this replay through instead of cancelling it again.
            this.IsHitTestVisible = true;
            _allowDirectNavigation = true;

            switch (_navArgs.NavigationMode)
            {
                case System.Windows.Navigation.NavigationMode.New:
                    // A navigation to an object, like the one GotoStart makes with the start page,
                    // has no Uri and is replayed with its content.
                    if (_navArgs.Uri == null)
                        this.NavigationService.Navigate(_navArgs.Content);
                    else
                        this.NavigationService.Navigate(_navArgs.Uri);
                    break;
                case System.Windows.Navigation.NavigationMode.Back:
                    this.NavigationService.GoBack();
                    break;
                case System.Windows.Navigation.NavigationMode.Forward:
                    this.NavigationService.GoForward();
                    break;
                case System.Windows.Navigation.NavigationMode.Refresh:
                    this.NavigationService.Refresh();
                    break;
            }

            // Fade in once the new content has been loaded.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(delegate
            {
                // Queued at Loaded priority, the fade-in runs after the navigation has been
                // processed and laid out, taking opacity from 0 back to 1 in 200 ms.
                var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(1.0, new System
                .Windows.Duration(TimeSpan.FromMilliseconds(200)));

                this.BeginAnimation(System.Windows.Navigation.NavigationWindow.OpacityProperty, fadeIn);
            }));
        }
        #endregion

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                // The window handle exists only from SourceInitialized on, so the message hook is
                // added here.
                IntPtr handle = (new WindowInteropHelper(this)).Handle;
                HwndSource.FromHwnd(handle).AddHook(new HwndSourceHook(WndProc));
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("[MainWindow] [MainWindow_SourceInitialized] {0}", ex.Message), "Easy Signage");
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // The command string comes from COPYDATASTRUCT.lpData; the checks below are
                // independent ifs, so one string can trigger more than one action.
                case Consts.WM_COPYDATA:
                    {
                        m_CDS = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));
                        string str = m_CDS.lpData;

                        // "return" is matched at the end of the string, every other command at its
                        // start.
                        if (str.EndsWith("return"))
                        {
                            Start.CurrentScreenPage.PerformReturn();
                        }

                        if (str.StartsWith("init"))
                        {
                            // The screen ID is the second ';'-separated field, as in "init;S1", so
                            // the string needs at least one ';'.
                            string[] commands = str.Split(new char[] { ';' });
                            string screenID = commands[1];
                            Start.CurrentScreenPage.PerformInitialized(screenID);
                        }

                        if (str.StartsWith("ready"))
                        {
                            string[] commands = str.Split(new char[] { ';' });
                            string screenID = commands[1];
                            Start.CurrentScreenPage.PerformReady(screenID);
                        }

                        if (str.StartsWith("reset"))
                        {
                            string[] commands = str.Split(new char[] { ';' });
                            string screenID = commands[1];
                            StringBuilder sb = new StringBuilder();
                            for (int i = 2; i < commands.Length; i++)
                            {
                                sb.Append(commands[i]);
                                sb.Append(";");
                            }

                            // The fields after the screen ID are rejoined without the trailing
                            // ';'; "reset;S1;a;b" gives S1 and "a;b", and "reset;S1" (a player
                            // with no zones) gives S1 and "".
                            Start.CurrentScreenPage.PerformReset(screenID, sb.Length > 0 ? sb.ToString(0, sb.Length - 1) : "");
                        }

                        if (str.StartsWith("normal"))
                        {
                            // "normal" sets IsNormal on the start page and, when one is open, on
                            // its current screen page.
                            if (Start != null)
                            {
                                Start.IsNormal = true;
                                if (Start.CurrentScreenPage != null)
                                {
                                    Start.CurrentScreenPage.IsNormal = true;
                                }
                            }
                        }
                        
                    }
                    break;

                default:
                    break;
            }


            // handled stays false and zero is returned, so WPF still processes every message,
            // WM_COPYDATA included.
            return IntPtr.Zero;
        }

        #region 類別屬性
        public string ErrorMessage { get; set; }
        private Logger CurrentLogger { get; set; }

        private string DBPath { get; set; }
        private string Server { get; set; }
        #endregion

        #region 類別變數
        /// <summary>
        /// Set only by FadeOutCompleted so the replayed navigation passes Navigating once;
        /// Navigating clears it again.
        /// </summary>
        private bool _allowDirectNavigation = false;
        /// <summary>
        /// The navigation cancelled by Navigating and replayed when the fade-out ends.
        /// </summary>
        private System.Windows.Navigation.NavigatingCancelEventArgs _navArgs = null;
        #endregion

        #region 類別元件
        /// <summary>
        /// Created by GotoStart; WndProc forwards commands to its current screen page.
        /// </summary>
        private StartPage Start;
        #endregion

        private COPYDATASTRUCT m_CDS;
    }
}
