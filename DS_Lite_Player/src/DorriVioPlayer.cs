/*
 * Plays a program of several screen zones in one WPF window, driven by text commands from a main
 * process. WndProc queues the string from each WM_COPYDATA message in CommandPool under
 * ReceiveLock. A one-second timer (MonitorCommand) drains that queue in arrival order and splits
 * each command on semicolons in ParseCommand. Any work on the window or its ZonePlayer children
 * goes to the UI thread through Dispatcher.Invoke with the matching delegate field. Replies (init,
 * ready, reset, return) go back to the main window as WM_COPYDATA in SendMessage. Other timers
 * trim memory every fifteen minutes, hide an idle cursor and close the context menu.
 */
using SQLite;
using Misc;
using Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DS_Lite_Player
{
    /// <summary>
    /// DorriVio播放器类
    /// </summary>
    /// <remarks>
    /// 实现多区域节目播放功能
    /// </remarks>
    public partial class DorriVioPlayer : Window
    {
        #region Public Constant

        /// <summary>
        /// 屏幕宽度
        /// </summary>
        public const int SM_CXSCREEN = 0;

        /// <summary>
        /// 屏幕高度
        /// </summary>
        public const int SM_CYSCREEN = 1;
        
        #endregion


        #region Private Field

        /// <summary>
        /// 显示
        /// </summary>
        private const int SWP_SHOWWINDOW = 0x40;

        /// <summary>
        /// 锁
        /// </summary>
        private static object SendLock = new object();

        /// <summary>
        /// 句柄顶部
        /// </summary>
        private static IntPtr HWND_TOP = IntPtr.Zero;

        /// <summary>
        /// 语言加载事件
        /// </summary>
        public LoadLanguageEventHandler LoadLanguageEvent;

        /// <summary>
        /// 初始化窗口事件
        /// </summary>
        public InitializeWindowEventHandler InitializeWindowEvent;
        
        /// <summary>
        /// 播放背景音乐事件
        /// </summary>
        public PlayBackgroundMusicEventHandler PlayBackgroundMusicEvent;

        /// <summary>
        /// 停止背景音乐事件
        /// </summary>
        public StopBackgroundMusicEventHandler StopBackgroundMusicEvent;

        /// <summary>
        /// 清空事件
        /// </summary>
        public ClearEventHandler ClearEvent;

        /// <summary>
        /// 新建区域播放器事件
        /// </summary>
        public NewZonePlayerEventHandler NewZonePlayerEvent;

        /// <summary>
        /// 启动所有区域播放器事件
        /// </summary>
        public StartAllZonePlayersEventHandler StartAllZonePlayersEvent;

        /// <summary>
        /// 停止所有区域播放器事件
        /// </summary>
        public StopAllZonePlayersEventHandler StopAllZonePlayersEvent;

        /// <summary>
        /// 重置区域播放器事件
        /// </summary>
        public ResetZonePlayerEventHandler ResetZonePlayerEvent;

        /// <summary>
        /// 播放视频事件
        /// </summary>
        public PlayVideoEventHandler PlayVideoEvent;

        /// <summary>
        /// 播放图片事件
        /// </summary>
        public PlayImageEventHandler PlayImageEvent;

        /// <summary>
        /// 播放跑马灯事件
        /// </summary>
        public PlayMarqueeEventHandler PlayMarqueeEvent;

        /// <summary>
        /// 停止区域事件
        /// </summary>
        public StopZoneEventHandler StopZoneEvent;

        /// <summary>
        /// 隐藏鼠标事件
        /// </summary>
        public HideCursorEventHandler HideCursorEvent;

        /// <summary>
        /// 隐藏菜单事件
        /// </summary>
        public HideMenuEventHandler HideMenuEvent;

        /// <summary>
        /// 键盘输入截取器
        /// </summary>
        private KeyHooker m_keyHooker;

        /// <summary>
        /// Esc Key是否按下
        /// </summary>
        private bool m_isEscKeyPressed;

        /// <summary>
        /// 清空时间
        /// </summary>
        private Timer m_flushTimer = new Timer();

        /// <summary>
        /// 指令时间
        /// </summary>
        private Timer m_commandTimer = new Timer();

        /// <summary>
        /// 鼠标时间
        /// </summary>
        private Timer m_cursorTimer = new Timer();

        /// <summary>
        /// 菜单时间
        /// </summary>
        private Timer m_menuTimer = new Timer();

        /// <summary>
        /// 清空时间事件
        /// </summary>
        private ElapsedEventHandler FlushElapsedEvent;

        /// <summary>
        /// 发送消息事件
        /// </summary>
        private event SendMessageEventHandler SendMessageEvent;

        /// <summary>
        /// 复制数据结构
        /// </summary>
        private COPYDATASTRUCT m_CDS;

        /// <summary>
        /// 指令时间事件
        /// </summary>
        private ElapsedEventHandler CommandElapsedEvent;

        /// <summary>
        /// 菜单时间事件
        /// </summary>
        private ElapsedEventHandler MenuElapsedEvent;

        #endregion


        #region Private Property

        /// <summary>
        /// 当前左部
        /// </summary>
        private int CurrentLeft
        {
            // Set from the x part of the init location field; InitializeWindow uses it both for
            // Left and for the SetWindowPos call.
            get;
            set;
        }

        /// <summary>
        /// 当前顶部
        /// </summary>
        private int CurrentTop
        {
            // Set from the y part of the init location field, in the same way as CurrentLeft.
            get;
            set;
        }

        /// <summary>
        /// 当前宽度
        /// </summary>
        private int CurrentWidth
        {
            // Parsed by InitializeWindow from the WxH part of the window title; it stays unchanged
            // if that parse throws.
            get;
            set;
        }

        /// <summary>
        /// 当前高度
        /// </summary>
        private int CurrentHeight
        {
            get;
            set;
        }

        /// <summary>
        /// 主窗口名称
        /// </summary>
        private string MainName
        {
            // Set by init from fields[2]. While MainHandle is still zero, SendMessage passes this
            // name to GetProcessHandle to find the window that receives replies.
            get;
            set;
        }

        /// <summary>
        /// 主窗口句柄
        /// </summary>
        private int MainHandle
        {
            // Zero means the main window has not been found yet. SendMessage repeats the lookup on
            // each send while the value is zero, then keeps the first non-zero handle for all
            // later sends.
            get;
            set;
        }

        /// <summary>
        /// 屏幕ID
        /// </summary>
        private string ScreenID
        {
            // Set by setposition from fields[1]. It is echoed in the ready reply and written as
            // the second field of the midnight reset message.
            get;
            set;
        }

        /// <summary>
        /// 播放器是否已准备好
        /// </summary>
        private bool IsReady
        {
            // Stays false until a setposition command has built the zones. EscKeyPress,
            // EnterKeyPress and menuItem_close_Click return at once while it is false, so none of
            // them can send return before the layout exists.
            get;
            set;
        }

        /// <summary>
        /// 背景音频是否已打开
        /// </summary>
        private bool IsBackgroundMusicOpened
        {
            // Set by init: true when fields[6] is 1, false for any other number.
            get;
            set;
        }

        /// <summary>
        /// 音频路径
        /// </summary>
        private string AudioPath
        {
            // Taken from init fields[7]. PlayBackgroundMusic builds a Uri from it directly, so a
            // relative path makes the Uri constructor throw, and the error is only logged.
            get;
            set;
        }

        /// <summary>
        /// 当前日志器
        /// </summary>
        private Logger CurrentLogger
        {
            // Created in the constructor and handed to every ZonePlayer built by NewZonePlayer.
            // Both return paths call Stop on it before sending return.
            get;
            set;
        }

        /// <summary>
        /// 当前语言
        /// </summary>
        private string CurrentLang
        {
            // Holds the language loaded by the constructor; later init commands load their own
            // language without updating this property.
            get;
            set;
        }

        /// <summary>
        /// 指令清单
        /// </summary>
        private List<string> CommandPool
        {
            // Queue of raw command strings. WndProc on the UI thread is the only code that appends
            // to it, and MonitorCommand on a timer thread consumes it from the front, so both
            // sides use ReceiveLock.
            get;
            set;
        }

        /// <summary>
        /// 接收锁
        /// </summary>
        private object ReceiveLock
        {
            // WndProc holds this lock for its whole call, so an append never interleaves with
            // MonitorCommand's short reads or its RemoveRange.
            get;
            set;
        }

        /// <summary>
        /// 操作锁
        /// </summary>
        private object HandleLock
        {
            // Held for a whole MonitorCommand tick. System.Timers.Timer can raise Elapsed on
            // several pool threads at once, so an overlapping tick waits here instead of parsing
            // the same commands a second time.
            get;
            set;
        }

        /// <summary>
        /// 区域播放器清单
        /// </summary>
        private List<ZonePlayer> ZonePlayerPool
        {
            // Zones in creation order. NewZonePlayer fills it and Clear empties it, both only on
            // the UI thread; the play, stop and reset paths search it by zone id.
            get;
            set;
        }

        /// <summary>
        /// 是否正在操作
        /// </summary>
        private bool IsHandling
        {
            // Set at the start of a tick and cleared on both exits of MonitorCommand; a tick that
            // finds it set returns without doing any work.
            get;
            set;
        }

        /// <summary>
        /// 是否context菜单正在打开
        /// </summary>
        private bool IsContextMenuOpening
        {
            // True between the context menu's opening and closing events. While it is set,
            // MonitorCursor leaves the cursor visible and EnterKeyPress is allowed to send return.
            get;
            set;
        }

        /// <summary>
        /// 计数
        /// </summary>
        private int CursorTickCount
        {
            // Counts cursor-timer ticks since the last mouse move; canvas_container_MouseMove
            // resets it to 0.
            get;
            set;
        }

        /// <summary>
        /// 数据库路径
        /// </summary>
        private string DBPath
        {
            // Last database path received by syncdb or reset. Connect is called with it only when
            // DSLiteDatabaseAPI reports no open connection.
            get;
            set;
        }

        #endregion


        #region System Method

        /// <summary>
        /// 在给定的Window中设置所给定窗口的大小（系统API调用）
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        /// <param name="hWndInsertAfter">用于具体描述z顺序</param>
        /// <param name="X">窗口新左部</param>
        /// <param name="Y">窗口新顶部</param>
        /// <param name="cx">窗口新宽度</param>
        /// <param name="cy">窗口新高度</param>
        /// <param name="uFlags">窗口尺寸和定位的标志</param>
        /// <returns>成功==true,否则==false</returns>
        [DllImportAttribute("user32.dll")]
        private static extern bool SetWindowPos(
            int hWnd,
            IntPtr hWndInsertAfter,
            int X,
            int Y,
            int cx,
            int cy,
            uint uFlags
        );
        
        /// <summary>
        /// 返回系统度量值（系统API调用）
        /// </summary>
        /// <param name="screensize">度量索引</param>
        /// <returns>系统度量值</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int screensize);
        
        /// <summary>
        /// 设置工作进程（系统API调用）
        /// </summary>
        /// <param name="proc">进程</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns>true==成功,false==失败</returns>
        [DllImportAttribute("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        #endregion


        #region Public Method

        /// <summary>
        /// 播放器构造器
        /// </summary>
        public DorriVioPlayer()
        {
            // Must run first, because it creates the named XAML elements (menu, canvas, title
            // label, background MediaElement) that every handler below uses.
            this.InitializeComponent();
            
            // Each delegate field wraps one UI method so timer-thread code can pass it to
            // Dispatcher.Invoke. The argument arrays built in ParseCommand must match these
            // signatures in order and type.
            this.LoadLanguageEvent = new LoadLanguageEventHandler(LoadLanguage);
            this.InitializeWindowEvent = new InitializeWindowEventHandler(InitializeWindow);
            this.PlayBackgroundMusicEvent = new PlayBackgroundMusicEventHandler(PlayBackgroundMusic);
            this.StopBackgroundMusicEvent = new StopBackgroundMusicEventHandler(StopBackgroundMusic);
            this.ClearEvent = new ClearEventHandler(Clear);
            this.NewZonePlayerEvent = new NewZonePlayerEventHandler(NewZonePlayer);
            this.StartAllZonePlayersEvent = new StartAllZonePlayersEventHandler(StartAllZonePlayers);
            this.StopAllZonePlayersEvent = new StopAllZonePlayersEventHandler(StopAllZonePlayers);
            this.ResetZonePlayerEvent = new ResetZonePlayerEventHandler(ResetZonePlayer);
            this.PlayVideoEvent = new PlayVideoEventHandler(PlayVideo);
            this.PlayImageEvent = new PlayImageEventHandler(PlayImage);
            this.PlayMarqueeEvent = new PlayMarqueeEventHandler(PlayMarquee);
            this.StopZoneEvent = new StopZoneEventHandler(StopZone);
            this.HideCursorEvent = new HideCursorEventHandler(HideCursor);
            this.HideMenuEvent = new HideMenuEventHandler(HideMenu);
            
            // The key hooker starts before the window handle exists;
            // DorriVioPlayer_SourceInitialized gives it the handle later. Esc and Enter do nothing
            // until IsReady is set.
            m_keyHooker = new KeyHooker();
            m_keyHooker.EscKeyEvent += new KeyHooker.EscKeyPress(EscKeyPress);
            m_keyHooker.EnterKeyEvent += new KeyHooker.EnterKeyPress(EnterKeyPress);
            m_keyHooker.Start();

            // 900000 ms is 15 minutes between FlushMemory calls.
            this.FlushElapsedEvent = new ElapsedEventHandler(MonitorFlush);
            m_flushTimer.Interval = 900000;
            m_flushTimer.Elapsed += FlushElapsedEvent;
            m_flushTimer.Start();
            
            // Every reply in this class goes through this event to SendMessage, so every reply
            // passes through that method's lock.
            this.SendMessageEvent += new SendMessageEventHandler(SendMessage);
            m_CDS = new COPYDATASTRUCT();

            // Logs go to a Log folder beside the executable, which is created on first run.
            string directory = string.Format(@"{0}\Log", AppDomain.CurrentDomain.BaseDirectory);
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            
            CurrentLogger = new Logger();
            CurrentLogger.FolderPath = directory;
            CurrentLogger.Start();

            // English resources are loaded at once, so FindResource lookups such as the close
            // item's text work before an init command picks another language.
            CurrentLang = "en-US";
            LoadLanguage(CurrentLang);

            CommandPool = new List<string>();
            HandleLock = new object();
            ReceiveLock = new object();
            IsReady = false;
            ZonePlayerPool = new List<ZonePlayer>();
            IsHandling = false;

            // Commands are drained once a second. The timer starts now, but commands reach the
            // pool only after SourceInitialized has hooked WndProc, so the first ticks find an
            // empty pool and return.
            this.CommandElapsedEvent = new ElapsedEventHandler(MonitorCommand);
            m_commandTimer.Interval = 1000;
            m_commandTimer.Elapsed += CommandElapsedEvent;
            m_commandTimer.Start();

            // The cursor timer is configured here but not started; canvas_container_MouseMove
            // starts it.
            m_cursorTimer.Interval = 2000;
            m_cursorTimer.Elapsed += new ElapsedEventHandler(MonitorCursor);
            
            // The menu timer also starts only on demand, from Esc or from the context menu
            // opening. MonitorMenu turns it off after one 5-second tick.
            this.MenuElapsedEvent = new ElapsedEventHandler(MonitorMenu);
            m_menuTimer.Interval = 5000;
            m_menuTimer.Elapsed += MenuElapsedEvent;
        }
        
        /// <summary>
        /// 清空内存
        /// </summary>
        private void FlushMemory()
        {
            // Collects first and then waits for finalizers, so objects released by finalizers are
            // gone before the working set is trimmed.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Passing -1 for both sizes asks Windows to remove as many pages as possible from this
            // process's working set. This lowers reported memory use; pages come back in when they
            // are touched again.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
            }
        }

        #endregion


        #region Load Language

        /// <summary>
        /// 加载语言
        /// </summary>
        /// <param name="lang">语言类型</param>
        private void LoadLanguage(string lang)
        {
            // A missing or invalid language file leaves xaml null, and the current resources then
            // stay as they are.
            ResourceDictionary xaml = null;

            try
            {
                // The path is relative to the application; for example, lang en-US loads
                // Language\en-US.xaml.
                xaml = Application.LoadComponent(new Uri(@"Language\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception)
            {
            }

            if (xaml != null)
            {
                // Removes every merged dictionary except the context-menu style; RemoveAt(i--)
                // steps back so the entry that slides into slot i is checked next. Example: [no
                // source, Styles\CustomContextMenu.xaml, Language\en-US.xaml] removes index 0,
                // keeps the style (now at 0), then removes the old language at 1, leaving only the
                // style.
                for (int i = 0; i < this.Resources.MergedDictionaries.Count; i++)
                {
                    ResourceDictionary oneXaml = this.Resources.MergedDictionaries[i];

                    if (oneXaml.Source == null)
                    {
                        this.Resources.MergedDictionaries.RemoveAt(i--);
                    }
                    //保留菜单样式
                    else if (oneXaml.Source.ToString() == @"Styles\CustomContextMenu.xaml")
                    {
                    }
                    else
                    {
                        this.Resources.MergedDictionaries.RemoveAt(i--);
                    }
                }
                // The new dictionary is added last, so later FindResource calls find its keys,
                // such as ezd_player_close.
                this.Resources.MergedDictionaries.Add(xaml);
            }
        }


        /// <summary>
        /// 更新多语言字符串
        /// </summary>
        private void UpdateMUI()
        {
            // FindResource throws if no loaded dictionary has the key.
            this.menuItem_close.Header = this.FindResource("ezd_player_close");
        }

        #endregion


        #region Timer Method

        /// <summary>
        /// 监视清空时间
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件的参数</param>
        private void MonitorFlush(object sender, ElapsedEventArgs e)
        {
            // Runs on a timer thread; FlushMemory touches no UI, so it is not dispatched.
            FlushMemory();
            // Removing and re-adding the same handler leaves a single subscription, so
            // MonitorFlush keeps running every 15 minutes.
            m_flushTimer.Elapsed -= FlushElapsedEvent;
            m_flushTimer.Elapsed += FlushElapsedEvent;
        }

        /// <summary>
        /// 监视菜单
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件的参数</param>
        private void MonitorMenu(object sender, ElapsedEventArgs e)
        {
            // Closes the 5-second window in which Enter, after Esc, sends return.
            m_isEscKeyPressed = false;

            // contextMenu_main is a UI object, so a call from a timer thread is marshalled; Invoke
            // blocks until the UI thread has run HideMenu.
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(HideMenuEvent);
            }
            else
            {
                HideMenu();
            }

            m_menuTimer.Elapsed -= MenuElapsedEvent;
            m_menuTimer.Elapsed += MenuElapsedEvent;
            // Disabling the timer means each Start gives exactly one tick; EscKeyPress or the menu
            // opening starts it again.
            m_menuTimer.Enabled = false;
        }

        /// <summary>
        /// 隐藏菜单
        /// </summary>
        private void HideMenu()
        {
            // A menu that is already closed is left alone, because the timer also fires after the
            // user has closed the menu.
            if (this.contextMenu_main.IsOpen)
            {
                this.contextMenu_main.IsOpen = false;
            }
        }

        #endregion


        #region Private Method

        /// <summary>
        /// Esc键按下
        /// </summary>
        private void EscKeyPress()
        {
            try
            {
                // Before setposition has run, Esc does nothing.
                if (!IsReady) return;

                // Fills the close item's text from the current resources only when it has none
                // yet, so a header set earlier is kept even after the language changes.
                if (!this.menuItem_close.HasHeader)
                {
                    this.menuItem_close.Header = this.FindResource("ezd_player_close");
                }
                // Forces the arrow back, because MonitorCursor may have hidden the cursor.
                Mouse.OverrideCursor = Cursors.Arrow;
                this.contextMenu_main.IsOpen = true;
                // Opens the window for Enter; when the started menu timer fires, MonitorMenu
                // clears this flag and closes the menu.
                m_isEscKeyPressed = true;
                m_menuTimer.Start();
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [EscKeyPress] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Enter键按下
        /// </summary>
        private void EnterKeyPress()
        {
            try
            {
                if (!IsReady) return;
                // Enter acts only after Esc, within the menu timer's 5 seconds, or while the
                // context menu is open.
                if (!m_isEscKeyPressed && !IsContextMenuOpening) return;
                
                // Key hooking and command processing stop first, so no further keys or queued
                // commands run while control is handed back.
                if (m_keyHooker != null) m_keyHooker.Stop();
                if (m_commandTimer != null) m_commandTimer.Stop();

                // StopBackgroundMusic touches the MediaElement, so it has to run on the UI thread.
                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.Invoke(StopBackgroundMusicEvent);
                }
                else
                {
                    StopBackgroundMusic();
                }
                
                Mouse.OverrideCursor = Cursors.Arrow;

                // The logger is stopped before the reply; return is the last message this path
                // sends.
                if (CurrentLogger != null) CurrentLogger.Stop();
                SendMessageEvent("return");
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [EnterKeyPress] {0}", ex.Message));
            }
        }

        /// <summary>
        /// 监视鼠标
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件的参数</param>
        private void MonitorCursor(object sender, ElapsedEventArgs e)
        {
            // While the menu is open, the cursor stays visible and CursorTickCount is not advanced.
            if (IsContextMenuOpening) return;
            if (m_isEscKeyPressed) return;
            // CursorTickCount is reset to 0 on each mouse move. The first tick hides the cursor, and the
            // second tick hides it again and then disables the timer, so an idle cursor disappears
            // after about 2 seconds.
            if (CursorTickCount == 1) m_cursorTimer.Enabled = false;
        
            // The cursor override is UI state, so a tick on a timer thread hides the cursor
            // through Dispatcher.Invoke.
            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
            {
                this.Dispatcher.Invoke(HideCursorEvent);
            }
            else
            {
                HideCursor();
            }

            CursorTickCount += 1;
        }

        /// <summary>
        /// 隐藏鼠标
        /// </summary>
        private void HideCursor()
        {
            // Cursors.None hides the pointer for the whole application until OverrideCursor is set
            // again, as MouseMove, Esc, Enter and the close item do.
            Mouse.OverrideCursor = Cursors.None;
        }

        /// <summary>
        /// 监视指令
        /// </summary>
        /// <param name="sender">事件的源</param>
        /// <param name="e">事件的参数</param>
        private void MonitorCommand(object sender, ElapsedEventArgs e)
        {
            // Taken before IsHandling is read, so the check and the set below happen together.
            lock (this.HandleLock)
            {
                if (IsHandling) return;
                IsHandling = true;

                // The local time is compared to the second, so this branch runs only on a
                // one-second tick that lands on 00:00:00. It stops every zone and reports where
                // each zone was.
                if (DateTime.Now.ToString("HH:mm:ss").Equals("00:00:00"))
                {
                    if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                    {
                        this.Dispatcher.Invoke(StopAllZonePlayersEvent);
                    }
                    else
                    {
                        StopAllZonePlayers();
                    }

                    // Builds reset;ScreenID followed by one ;id:index:position per zone. For
                    // example, a screen S1 with zone z1 at item 3, position 1200 gives
                    // reset;S1;z1:3:1200.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("reset;");
                    sb.Append(ScreenID);

                    for (int i = 0; i < ZonePlayerPool.Count; i++)
                    {
                        ZonePlayer oneZone = ZonePlayerPool[i];

                        if (oneZone != null)
                        {
                            sb.Append(";");
                            sb.Append(oneZone.ID);
                            sb.Append(":");
                            sb.Append(oneZone.CurrentIndex.ToString());
                            sb.Append(":");
                            sb.Append(oneZone.CurrentPositionOfItem.ToString());
                        }
                    }

                    // Sent from the timer thread while HandleLock is held; SendMessage takes its
                    // own separate lock.
                    SendMessageEvent(sb.ToString());
                }

                // An empty pool ends the tick. IsHandling is cleared here because this return
                // skips the clear at the end.
                if (CommandPool.Count == 0)
                {
                    IsHandling = false;
                    return;
                }

                // Snapshot the count so that commands queued while these are being parsed are kept
                // for the next tick. RemoveRange then drops only the commands already handled, in
                // arrival order. WndProc adds to the pool under ReceiveLock on the UI thread, so
                // the pool is read and trimmed under that lock too; it is not held while a command
                // runs, because the commands wait on the UI thread.
                int cnt;
                lock (this.ReceiveLock) cnt = CommandPool.Count;

                for (int i = 0; i < cnt; i++)
                {
                    string command;
                    lock (this.ReceiveLock) command = CommandPool[i];

                    // A malformed command is logged and skipped, so it neither stops the commands
                    // after it nor leaves IsHandling set.
                    try
                    {
                        ParseCommand(command);
                    }
                    catch (Exception ex)
                    {
                        CurrentLogger.Append(string.Format("[DorriVioPlayer] [MonitorCommand] {0}", ex.Message));
                    }
                }

                lock (this.ReceiveLock) CommandPool.RemoveRange(0, cnt);

                // Unsubscribing and then subscribing the same handler leaves the timer with
                // exactly one MonitorCommand subscription.
                m_commandTimer.Elapsed -= CommandElapsedEvent;
                m_commandTimer.Elapsed += CommandElapsedEvent;

                // Cleared last, so the next tick may run.
                IsHandling = false;
            }
        }
        
        /// <summary>
        /// 解析指令
        /// </summary>
        /// <param name="command">指令</param>
        private void ParseCommand(string command)
        {
            // Fields are separated by semicolons, and the first one selects the action; an unknown
            // first field does nothing. A missing field index or a non-numeric number throws, and
            // MonitorCommand logs it and moves on, leaving any steps already done in place.
            string[] fields = command.Split(new char[] { ';' });

            switch (fields[0])
            {
                case "init":
                    {
                        // init layout: 1 value echoed in the reply, 2 main window name, 3 title, 4
                        // language, 5 x,y, 6 music flag, 7 audio path. For example,
                        // init;7;Main;A,B,1920x1080;en-US;0,0;1;C:\m.mp3 places the window at
                        // (0,0) at 1920x1080, loads en-US, loops m.mp3 and replies init;7.
                        MainName = fields[2];

                        //取播放器的位置
                        //为"横向坐标,纵向坐标"
                        string[] location = fields[5].Split(new char[] { ',' });
                        // The location needs two comma parts; Convert.ToInt32 throws on anything
                        // that is not a whole number.
                        CurrentLeft = Convert.ToInt32(location[0]);
                        CurrentTop = Convert.ToInt32(location[1]);
                        
                        // The position is stored before InitializeWindow runs, because that method
                        // reads CurrentLeft and CurrentTop.
                        if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            this.Dispatcher.Invoke(InitializeWindowEvent, new object[] { fields[3] });
                        }
                        else
                        {
                            InitializeWindow(fields[3]);
                        }

                        if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            this.Dispatcher.Invoke(LoadLanguageEvent, new object[] { fields[4] });
                        }
                        else
                        {
                            LoadLanguage(fields[4]);
                        }
                        
                        // Only the value 1 turns background music on; fields[7] is read only in
                        // that case.
                        if (Convert.ToInt32(fields[6]) == 1)
                        {
                            IsBackgroundMusicOpened = true;
                            AudioPath = fields[7];
                            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.Invoke(PlayBackgroundMusicEvent);
                            }
                            else
                            {
                                PlayBackgroundMusic();
                            }
                        }
                        else
                        {
                            IsBackgroundMusicOpened = false;
                        }
                        
                        // Invoke waits for each dispatched step, so this reply goes out after the
                        // window, the language and the music have all been handled.
                        SendMessageEvent("init;" + fields[1]);
                    }

                    break;

                case "setposition":
                    {
                        // setposition rebuilds the layout from scratch: every existing zone is
                        // stopped and removed first.
                        if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            this.Dispatcher.Invoke(ClearEvent);
                        }
                        else
                        {
                            Clear();
                        }

                        ScreenID = fields[1];

                        // Each field from index 2 describes one zone as
                        // id:left,top,width,height:...:mute:stretch, and only the first two and
                        // last two colon parts are read. For example, z1:0,0,960,540:1:0 makes a
                        // muted, unstretched 960 by 540 zone at (0,0).
                        for (int i = 2; i < fields.Length; i++)
                        {
                            string[] variables = fields[i].Split(new char[] { ':' });

                            string[] position = variables[1].Split(new char[] { ',' });

                            bool isMute = variables[variables.Length - 2] == "1" ? true : false;
                            bool isStretched = variables[variables.Length - 1] == "1" ? true : false;

                            // The array order must match NewZonePlayerEventHandler, because
                            // Dispatcher.Invoke binds the array to the parameters by position.
                            object[] objs = new object[] { variables[0],
                                                           Convert.ToDouble(position[0]),
                                                           Convert.ToDouble(position[1]),
                                                           Convert.ToDouble(position[2]),
                                                           Convert.ToDouble(position[3]),
                                                           isMute,
                                                           isStretched };

                            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.Invoke(NewZonePlayerEvent, objs);
                            }
                            else
                            {
                                NewZonePlayer(variables[0],
                                              Convert.ToDouble(position[0]),
                                              Convert.ToDouble(position[1]),
                                              Convert.ToDouble(position[2]),
                                              Convert.ToDouble(position[3]),
                                              isMute,
                                              isStretched);
                            }
                        }

                        // ready is sent and IsReady set only after every zone field has been
                        // processed; IsReady is what enables Esc, Enter and the close item.
                        SendMessageEvent("ready;" + ScreenID);
                        IsReady = true;
                    }

                    break;

                case "syncdb":
                    {
                        // syncdb: fields[1] is the database path. An open connection is kept,
                        // otherwise one is opened, and then every zone is started.
                        DBPath = fields[1];

                        //如果数据库未打开，重新打开
                        if (!DSLiteDatabaseAPI.IsConnected) DSLiteDatabaseAPI.Connect(DBPath);

                        // Zones are started on the UI thread once the connection step has run; the
                        // result of Connect is not checked here.
                        if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            this.Dispatcher.Invoke(StartAllZonePlayersEvent);
                        }
                        else
                        {
                            StartAllZonePlayers();
                        }
                    }

                    break;

                case "play":
                    {
                        // play layout: 2 zone id, 3 type (video, image or marquee), 4 file path or
                        // marquee text. Video reads field 6 as its mute flag and image reads field
                        // 7 as an integer angle; any other type does nothing.
                        string guid = fields[2];
                        string type = fields[3];

                        switch (type)
                        {
                            case "video":
                                {
                                    // The order matches PlayVideoEventHandler (id, path, mute),
                                    // and only the value 1 mutes.
                                    object[] objs = new object[] { guid,
                                                                   fields[4],
                                                                   fields[6] == "1" ? true : false };

                                    if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                                    {
                                        this.Dispatcher.Invoke(PlayVideoEvent, objs);
                                    }
                                    else
                                    {
                                        PlayVideo(guid, fields[4], fields[6] == "1" ? true : false);
                                    }
                                }

                                break;

                            case "image":
                                {
                                    // Convert.ToInt32 on fields[7] runs before anything is
                                    // dispatched, so a non-number throws and no image is shown.
                                    object[] objs = new object[] { guid,
                                                                   fields[4],
                                                                   Convert.ToInt32(fields[7]) };

                                    if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                                    {
                                        this.Dispatcher.Invoke(PlayImageEvent, objs);
                                    }
                                    else
                                    {
                                        PlayImage(guid, fields[4], Convert.ToInt32(fields[7]));
                                    }
                                }

                                break;

                            case "marquee":
                                {
                                    // The marquee text in fields[4] is passed on whole; no further
                                    // splitting happens here.
                                    object[] objs = new object[] { guid,
                                                                   fields[4]};

                                    if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                                    {
                                        this.Dispatcher.Invoke(PlayMarqueeEvent, objs);
                                    }
                                    else
                                    {
                                        PlayMarquee(guid, fields[4]);
                                    }
                                }

                                break;
                        }
                    }

                    break;

                case "stop":
                    {
                        // stop: fields[2] is the zone id; an id that matches no zone stops
                        // nothing.
                        string guid = fields[2];

                        if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            this.Dispatcher.Invoke(StopZoneEvent, guid);
                        }
                        else
                        {
                            StopZone(guid);
                        }
                    }

                    break;

                case "clear":
                    {
                        // clear stops and removes every zone without sending a reply, and IsReady
                        // keeps its value.
                        if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            this.Dispatcher.Invoke(ClearEvent);
                        }
                        else
                        {
                            Clear();
                        }
                    }

                    break;
                case "reset":
                    {
                        // reset: fields[1] is a database path, and each later field is
                        // id:index:position with two integers, handed to ResetZonePlayer.
                        DBPath = fields[1];

                        // Connects only when no connection is open, as syncdb does.
                        if (!DSLiteDatabaseAPI.IsConnected) DSLiteDatabaseAPI.Connect(DBPath);

                        for (int j = 2; j < fields.Length; j++)
                        {
                            string[] pairs = fields[j].Split(new char[] { ':' });

                            object[] objs = new object[] { pairs[0],
                                                           Convert.ToInt32(pairs[1]),
                                                           Convert.ToInt32(pairs[2]) };

                            if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.Invoke(ResetZonePlayerEvent, objs);
                            }
                            else
                            {
                                ResetZonePlayer(pairs[0], Convert.ToInt32(pairs[1]), Convert.ToInt32(pairs[2]));
                            }
                        }
                    }
                   
                    break;
            }
        }
        
        /// <summary>
        /// 初始化窗口
        /// </summary>
        /// <param name="title">标题</param>
        private void InitializeWindow(string title)
        {
            try
            {
                // The window is moved and maximized before the size is parsed, so these steps stay
                // in place even if the title has no size part and parsing throws; SetWindowPos is
                // then skipped.
                this.Left = this.CurrentLeft;
                this.Top = this.CurrentTop;
                this.WindowState = WindowState.Maximized;
                this.label_title.Content = title;

                // The title is split on commas, and its third part must be WxH. For example,
                // A,B,1280x720 gives a width of 1280 and a height of 720.
                string[] titles = title.Split(new char[] { ',' });
                string[] sizes = titles[2].Split(new char[] { 'x' });

                CurrentWidth = int.Parse(sizes[0]);
                CurrentHeight = int.Parse(sizes[1]);

                // The handle already exists here, because init can only arrive through the WndProc
                // hook that is installed once the handle is available.
                IntPtr handle = new WindowInteropHelper(this).Handle;

                // HWND_TOP (the zero handle) puts the window at the top of the z-order, and
                // SWP_SHOWWINDOW shows it at the init position with the size from the title.
                SetWindowPos(handle.ToInt32(),
                             DorriVioPlayer.HWND_TOP,
                             this.CurrentLeft,
                             this.CurrentTop,
                             this.CurrentWidth,
                             this.CurrentHeight,
                             DorriVioPlayer.SWP_SHOWWINDOW);
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [InitializeWindow] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 清空
        /// </summary>
        private void Clear()
        {
            try
            {
                // Each zone is stopped while it is still in the pool; then the pool and the canvas
                // are emptied together, so they keep holding the same zones.
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer oneZone = ZonePlayerPool[i];

                    if (oneZone != null)
                    {
                        oneZone.Stop();
                    }
                }

                ZonePlayerPool.Clear();
                this.m_canvas.Children.Clear();
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [Clear] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 新建区域播放器
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="left">左部</param>
        /// <param name="top">顶部</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="isMute">静音播放</param>
        private void NewZonePlayer(
            string guid, 
            double left, 
            double top, 
            double width, 
            double height, 
            bool isMute, 
            bool isStretched
        )
        {
            try
            {
                // Zone ids are not checked for duplicates. The play and stop methods act on the
                // first matching zone, and ResetZonePlayer on every match.
                ZonePlayer newZone = new ZonePlayer(guid, isMute, isStretched);
                newZone.CurrentLogger = CurrentLogger;
                // Left, top, width and height are WPF device-independent units on m_canvas, taken
                // as sent in setposition.
                newZone.SetValue(Canvas.LeftProperty, left);
                newZone.SetValue(Canvas.TopProperty, top);
                newZone.SetValue(Control.WidthProperty, width);
                newZone.SetValue(Control.HeightProperty, height);
                // The zone joins the canvas before the pool, so if adding to the canvas throws,
                // the pool is left unchanged.
                this.m_canvas.Children.Add(newZone);
                
                ZonePlayerPool.Add(newZone);
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [NewZonePlayer] {0}", ex.Message));
            }
        }

        /// <summary>
        /// 启动所有区域播放器
        /// </summary>
        private void StartAllZonePlayers()
        {
            try
            {
                // A throw from one zone's Start ends the loop and is logged, and later zones in
                // the pool are not reached.
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer onePlayer = ZonePlayerPool[i];

                    if (onePlayer != null)
                    {
                        onePlayer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [StartAllZonePlayers] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 重置区域播放器
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="index">索引</param>
        /// <param name="position">位置</param>
        private void ResetZonePlayer(
            string guid, 
            int index, 
            int position
        )
        {
            try
            {
                // There is no break here, so every zone with the matching id is reset to the given
                // index and position.
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer oneZone = ZonePlayerPool[i];

                    if (oneZone != null && oneZone.ID == guid)
                    {
                        oneZone.Reset(index, position);
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [ResetZonePlayer] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 播放视频
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="isMute">静音播放</param>
        private void PlayVideo(
            string guid, 
            string filePath, 
            bool isMute
        )
        {
            try
            {
                // The first zone with a matching id plays the file; an unknown id is ignored.
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer oneZone = ZonePlayerPool[i];

                    if (oneZone != null && oneZone.ID == guid)
                    {
                        oneZone.PlayVideo(filePath, isMute);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [PlayVideo] {0}", ex.Message));
            }
        }

        /// <summary>
        /// 播放图片
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="angle">角度</param>
        private void PlayImage(
            string guid, 
            string filePath, 
            int angle
        )
        {
            try
            {
                // Same first-match search as PlayVideo; the angle is passed through unchanged.
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer oneZone = ZonePlayerPool[i];

                    if (oneZone != null && oneZone.ID == guid)
                    {
                        oneZone.PlayImage(filePath, angle);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [PlayImage] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 播放跑马灯
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="variables">变量</param>
        private void PlayMarquee(
            string guid, 
            string variables
        )
        {
            try
            {
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer oneZone = ZonePlayerPool[i];

                    if (oneZone != null && oneZone.ID == guid)
                    {
                        // The marquee string is passed on whole, with the two trailing arguments
                        // fixed at 0.
                        oneZone.PlayMarquee(variables, 0, 0);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [PlayMarquee] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 停止区域
        /// </summary>
        /// <param name="guid">区域ID</param>
        private void StopZone(string guid)
        {
            try
            {
                // Stops only the first zone with this id; the zone stays in the pool and on the
                // canvas.
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer oneZone = ZonePlayerPool[i];

                    if (oneZone != null && oneZone.ID == guid)
                    {
                        oneZone.Stop();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [StopZone] {0}", ex.Message));
            }
        }

        /// <summary>
        /// 停止所有区域播放器
        /// </summary>
        private void StopAllZonePlayers()
        {
            try
            {
                // Unlike Clear, the zones stay in the pool and on the canvas, so a later
                // StartAllZonePlayers reaches the same zones again.
                for (int i = 0; i < ZonePlayerPool.Count; i++)
                {
                    ZonePlayer onePlayer = ZonePlayerPool[i];

                    if (onePlayer != null)
                    {
                        onePlayer.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [StopAllZonePlayers] {0}", ex.Message));
            }
        }

        /// <summary>
        /// 播放背景音乐
        /// </summary>
        private void PlayBackgroundMusic()
        {
            try
            {
                //获取或设置媒体Source的位置。
                MediaTimeline mediaTimeline = new MediaTimeline(new Uri(AudioPath));
                mediaTimeline.RepeatBehavior = RepeatBehavior.Forever;//设置播放无限循环

                // While a Clock is assigned, the MediaElement is controlled through
                // Clock.Controller rather than through its own Play and Stop methods.
                MediaClock mediaClock = mediaTimeline.CreateClock();
                this.mediaElement_background_music.Clock = mediaClock;
                this.mediaElement_background_music.Clock.Controller.Begin();   
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [PlayBackgroundMusic] {0}", ex.Message));
            }
        }

        /// <summary>
        /// 停止背景音乐
        /// </summary>
        private void StopBackgroundMusic()
        {
            try
            {
                // The null check makes a second call do nothing; Stop, Remove and then clearing
                // Clock detach the timeline from the element.
                if (this.mediaElement_background_music.Clock != null)
                {
                    this.mediaElement_background_music.Clock.Controller.Stop();
                    this.mediaElement_background_music.Clock.Controller.Remove();
                    this.mediaElement_background_music.Clock = null;
                }
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [StopBackgroundMusic] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 源已初始化
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void DorriVioPlayer_SourceInitialized(object sender, EventArgs e)
        {
            try
            {
                // The HWND exists from this event on, so this is the earliest point where the
                // WndProc hook can be added.
                IntPtr handle = new WindowInteropHelper(this).Handle;
                HwndSource source = HwndSource.FromHwnd(handle);

                source.AddHook(new HwndSourceHook(WndProc));

                // The key hooker receives the same window handle as an int.
                if (m_keyHooker != null) m_keyHooker.CurrentHandle = handle.ToInt32();
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [DorriVioPlayer_SourceInitialized] {0}", ex.Message));
            }
        }

        /// <summary>
        /// 回调函数
        /// </summary>
        /// <param name="hwnd">窗体句柄</param>
        /// <param name="wParam">消息附带参数</param>
        /// <param name="lParam">消息附带参数</param>
        /// <param name="msg">消息名</param>
        /// <param name="handled">是否处理</param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Runs on the UI thread for every window message and holds ReceiveLock for the whole
            // call.
            lock (this.ReceiveLock)
            {
                try
                {
                    // Only WM_COPYDATA is acted on; handled is left false and zero is returned, so
                    // WPF still processes every message as usual.
                    switch (msg)
                    {
                        //收到消息
                        case WindowCommunicationUtility.WM_COPYDATA:
                            {
                                // The marshalled structure is kept in a local, because
                                // SendMessage fills the shared m_CDS field for outgoing messages.
                                COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(COPYDATASTRUCT));

                                // The string is queued as it arrived; parsing happens later, on
                                // the command timer.
                                CommandPool.Add(cds.lpData);

                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    CurrentLogger.Append(string.Format("[DorriVioPlayer] [WndProc] {0}", ex.Message));
                }

                return IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// 关闭Menu项点击
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void menuItem_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs the same shutdown steps as EnterKeyPress, without requiring Esc or an open
                // context menu.
                if (!IsReady) return;

                if (m_keyHooker != null) m_keyHooker.Stop();
                if (m_commandTimer != null) m_commandTimer.Stop();

                // Click handlers run on the UI thread, so the direct-call branch is the one taken
                // here.
                if (System.Threading.Thread.CurrentThread != this.Dispatcher.Thread)
                {
                    this.Dispatcher.Invoke(StopBackgroundMusicEvent);
                }
                else
                {
                    StopBackgroundMusic();
                }

                Mouse.OverrideCursor = Cursors.Arrow;

                if (CurrentLogger != null) CurrentLogger.Stop();
                SendMessageEvent("return");
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [menuItem_close_Click] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="command">指令</param>
        private void SendMessage(string command)
        {
            // SendLock is static and guards the shared m_CDS field, so two senders cannot
            // overwrite each other's structure before it is sent.
            lock (SendLock)
            {
                try
                {
                    // The main window handle is looked up from MainName only while no handle is
                    // cached; if the lookup gives zero, the message is dropped without any log
                    // entry.
                    if (MainHandle == 0)
                    {
                        MainHandle = WindowCommunicationUtility.GetProcessHandle(MainName);
                    }

                    if (MainHandle == 0) return;
                    
                    m_CDS.dwData = IntPtr.Zero;
                    m_CDS.lpData = command;
                    // cbData counts the encoded bytes plus one for a terminating null; for return
                    // that is 6 + 1 = 7.
                    m_CDS.cbData = Encoding.Default.GetBytes(command).Length + 1;

                    WindowCommunicationUtility.SendMessage(MainHandle, WindowCommunicationUtility.WM_COPYDATA, IntPtr.Zero, ref m_CDS);
                }
                catch (Exception ex)
                {
                    CurrentLogger.Append(string.Format("[DorriVioPlayer] [SendMessage] {0}", ex.Message));
                }
            }
        }
        
        /// <summary>
        /// Context菜单打开时
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void canvas_container_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Starts the same 5-second menu timer as Esc, so the right-click menu also closes on
            // its own. While the flag is set, the cursor stays visible and Enter sends return.
            IsContextMenuOpening = true;
            m_menuTimer.Start();
        }
        
        /// <summary>
        /// Context菜单关闭时
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void canvas_container_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Only the flag is cleared; the menu timer still fires and calls HideMenu, which
            // leaves a closed menu alone.
            IsContextMenuOpening = false;
        }
        
        /// <summary>
        /// 鼠标移动时
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void canvas_container_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Any mouse move shows the arrow, restarts the idle count and starts the cursor
                // timer, which hides the cursor again on its next ticks.
                Mouse.OverrideCursor = Cursors.Arrow;
                CursorTickCount = 0;
                m_cursorTimer.Start();   
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(string.Format("[DorriVioPlayer] [canvas_container_MouseMove] {0}", ex.Message));
            }
        }
        
        #endregion
        
        #region Event Handler

        /// <summary>
        /// 语言加载事件句柄
        /// </summary>
        /// <param name="lang">语言</param>
        public delegate void LoadLanguageEventHandler(string lang);

        /// <summary>
        /// 初始化窗口事件句柄
        /// </summary>
        /// <param name="title">标题</param>
        public delegate void InitializeWindowEventHandler(string title);
        
        /// <summary>
        /// 播放背景音乐事件句柄
        /// </summary>
        public delegate void PlayBackgroundMusicEventHandler();

        /// <summary>
        /// 停止背景音乐事件句柄
        /// </summary>
        public delegate void StopBackgroundMusicEventHandler();

        /// <summary>
        /// 清空事件句柄
        /// </summary>
        public delegate void ClearEventHandler();

        /// <summary>
        /// 新建区域播放器事件句柄
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="left">左部</param>
        /// <param name="top">顶部</param>
        /// <param name="width">宽度</param>
        /// <param name="height">高度</param>
        /// <param name="isMute">静音播放</param>
        public delegate void NewZonePlayerEventHandler(
            string guid, 
            double left, 
            double top, 
            double width, 
            double height, 
            bool isMute,
            bool isStretched
        );

        /// <summary>
        /// 启动所有区域播放器事件句柄
        /// </summary>
        public delegate void StartAllZonePlayersEventHandler();

        /// <summary>
        /// 停止所有区域播放器事件句柄
        /// </summary>
        public delegate void StopAllZonePlayersEventHandler();

        /// <summary>
        /// 重置区域播放器事件句柄
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="index">索引</param>
        /// <param name="position">位置</param>
        public delegate void ResetZonePlayerEventHandler(
            string guid, 
            int index, 
            int position
        );

        /// <summary>
        /// 播放视频事件句柄
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="isMute">静音播放</param>
        public delegate void PlayVideoEventHandler(
            string guid, 
            string filePath, 
            bool isMute
        );

        /// <summary>
        /// 播放图片事件句柄
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="angle">角度</param>
        public delegate void PlayImageEventHandler(
            string guid, 
            string filePath, 
            int angle
        );

        /// <summary>
        /// 播放跑马灯事件句柄
        /// </summary>
        /// <param name="guid">区域ID</param>
        /// <param name="variables">变量</param>
        public delegate void PlayMarqueeEventHandler(
            string guid, 
            string variables
        );

        /// <summary>
        /// 停止区域事件句柄
        /// </summary>
        /// <param name="guid">区域ID</param>
        public delegate void StopZoneEventHandler(string guid);

        /// <summary>
        /// 发送消息事件句柄
        /// </summary>
        /// <param name="command">指令</param>
        private delegate void SendMessageEventHandler(string command);
        
        /// <summary>
        /// 隐藏鼠标事件句柄
        /// </summary>
        public delegate void HideCursorEventHandler();

        /// <summary>
        /// 隐藏菜单事件句柄
        /// </summary>
        public delegate void HideMenuEventHandler();

        #endregion
    }
}
