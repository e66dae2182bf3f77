/*
 * Drives an external player process by sending it semicolon-separated text commands through a
 * window message that carries a COPYDATASTRUCT. Update builds one ZoneController per zone of the
 * screen. Run or Reset then sends init and setposition, resending each every second until the
 * matching player flag is true, and finishes with syncdb or reset. Zone controllers queue their
 * commands through AddMessage into a shared pool, which MonitorCommand forwards while IsPlaying is
 * true. Close clears the player state, then stops the command thread and the controllers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Bindings;
using Misc;
using SQLite;
using Utility;

namespace DS_Lite_WPF
{
    public class Playback
    {
        #region Member

        /// <summary>
        /// Both locks are static, so sending and pool access are serialized across every Playback
        /// instance, not just this one.
        /// </summary>
        private static object SendLock = new object();
        private static object AddLock = new object();
        /// <summary>
        /// The constructor wires SendMessage to this event, so every outgoing command ends up in
        /// SendMessage.
        /// </summary>
        private event SendMessageEventHandler SendMessageEvent;
        private delegate void SendMessageEventHandler(string command);
        /// <summary>
        /// One structure is reused for every send; it is only filled and sent while SendLock is
        /// held.
        /// </summary>
        private COPYDATASTRUCT m_CDS;
        private Thread m_commandThread;

        #endregion

        #region Property

        public string AppName { get; set; }
        public string PlayerName { get; set; }
        public string PlayerTitle { get; set; }
        public string PlayerPosition { get; set; }
        public string Left { set; get; }
        public string Width { set; get; }
        public string Height { set; get; }
        public string Top { set; get; }
        public int PlayerHandle { get; set; }
        public bool IsPlayerInitialized { get; set; }
        public bool IsPlayerReady { get; set; }
        public string DBPath { get; set; }
        public string CurrentLang { get; set; }
        public string Type { get; set; }
        public ScreenItem Screen { get; set; }
        /// <summary>
        /// Holds commands queued by zone controllers until MonitorCommand forwards them; it is
        /// accessed under AddLock.
        /// </summary>
        private List<string> CommandPool { get; set; }
        private List<ZoneController> ZoneControllerPool { get; set; }
        public bool IsPlaying { get; set; }
        /// <summary>
        /// This shared builder is cleared at the start of Initialize, SetPosition, SyncDB and
        /// SendReset, so those methods must not run at the same time.
        /// </summary>
        private StringBuilder Command { get; set; }

        #endregion

        #region Constructor

        public Playback()
        {
            SendMessageEvent += new SendMessageEventHandler(SendMessage);

            m_CDS = new COPYDATASTRUCT();
            PlayerHandle = 0;
            IsPlayerInitialized = false;
            IsPlayerReady = false;
            CommandPool = new List<string>();
            ZoneControllerPool = new List<ZoneController>();
            IsPlaying = false;
            Command = new StringBuilder();
        }

        public Playback(ScreenItem screen)
            : this()
        {
            Screen = screen;
        }

        #endregion

        #region Function - Public

        public void Update()
        {
            List<ZoneItem> zoneList = new List<ZoneItem>();
            // The database call fills zoneList through the ref parameter.
            DSLiteDatabaseAPI.GetZonesByScreenID(Screen.ID, ref zoneList);

            // Running controllers are stopped before the pool is cleared, so none keep running
            // after they lose their only reference here.
            StopAllControllers();
            ZoneControllerPool.Clear();

            double left = 0;
            double top = 0;
            double width = 0;
            double height = 0;

            for (int i = 0; i < zoneList.Count; i++)
            {
                ZoneItem zone = zoneList[i];

                if (zone != null)
                {
                    // Zone values are percentages of the screen size; for example, a screen width
                    // of 1920 and a zone left of 25 give 1920 * 25 / 100 = 480.
                    left = Screen.Width * zone.Left / 100;
                    top = Screen.Height * zone.Top / 100;
                    width = Screen.Width * zone.Width / 100;
                    height = Screen.Height * zone.Height / 100;

                    ZoneController controller = new ZoneController(Screen.ID, zone.ID, left.ToString(), top.ToString(), width.ToString(), height.ToString(), zone.IsMute, zone.IsStretched);
                    // Controller messages are queued through AddMessage rather than sent directly,
                    // so MonitorCommand sends them in order.
                    controller.AddMessageEvent += new ZoneController.AddMessageEventHandler(AddMessage);
                    ZoneControllerPool.Add(controller);
                }
            }
        }
        #endregion

        #region StopAllControllers
        private void StopAllControllers()
        {
            for (int i = 0; i < ZoneControllerPool.Count; i++)
            {
                ZoneController controller = ZoneControllerPool[i];

                if (controller != null)
                {
                    controller.Stop();
                }
            }
        }
        #endregion
        #region Run
        public void Run()
        {
            // Each step blocks on the previous one: Initialize waits for IsPlayerInitialized,
            // SetPosition waits for IsPlayerReady, and only then is syncdb sent, once.
            Initialize();
            SetPosition();
            SyncDB();
        }
        #endregion
        #region Reset
        public void Reset(string history)
        {
            // Follows the same handshake as Run, but ends with a reset command that carries the
            // given history instead of syncdb.
            Initialize();
            SetPosition();
            SendReset(history);
        }
        #endregion
        #region Initialize
        private void Initialize()
        {
            // init is resent once a second and this loop does not end until IsPlayerInitialized is
            // true.
            while (true)
            {
                Command.Remove(0, Command.Length);
                Command.Append("init;");
                Command.Append(string.Format("{0};", Screen.ID));
                Command.Append(string.Format("{0};", AppName));
                Command.Append(string.Format("{0};", PlayerTitle));
                Command.Append(string.Format("{0};", CurrentLang));
                Command.Append(string.Format("{0};", PlayerPosition));
                // With background music on, the command ends with "1;" and the audio path, which
                // adds one extra field; otherwise it ends with "0".
                if (Screen.IsBackgroundMusicOpened)
                {
                    Command.Append(string.Format("1;{0}", Screen.AudioPath));
                }
                else
                {
                    Command.Append("0");
                }
                SendMessageEvent(Command.ToString());

                if (IsPlayerInitialized == true)
                {
                    break;
                }

                Thread.Sleep(1000);
            }
        }
        #endregion
        #region SetPosition
        private void SetPosition()
        {
            // The resulting format is
            // "setposition;screenID;zoneID:left,top,width,height:mute:stretch;" with one such
            // group for each controller.
            Command.Remove(0, Command.Length);
            Command.Append("setposition;");
            Command.Append(string.Format("{0};", Screen.ID));
            for (int i = 0; i < ZoneControllerPool.Count; i++)
            {
                ZoneController controller = ZoneControllerPool[i];

                if (controller != null)
                {
                    Command.Append(string.Format("{0}:", controller.ZoneID));
                    Command.Append(string.Format("{0},", controller.Left));
                    Command.Append(string.Format("{0},", controller.Top));
                    Command.Append(string.Format("{0},", controller.Width));
                    Command.Append(string.Format("{0}:", controller.Height));
                    Command.Append(string.Format("{0}:", controller.IsMute ? "1" : "0"));
                    Command.Append(string.Format("{0};", controller.IsStretched ? "1" : "0"));
                }
            }
            // This drops the trailing ';'. With no controllers, "setposition;3;" becomes
            // "setposition;3".
            string command = Command.ToString().Substring(0, Command.Length - 1);

            // The same position command is resent every second until IsPlayerReady is true.
            while (true)
            {
                SendMessageEvent(command);
                if (IsPlayerReady == true)
                {
                    break;
                }
                Thread.Sleep(1000);
            }
        }
        #endregion
        #region SyncDB
        private void SyncDB()
        {
            Command.Remove(0, Command.Length);
            // syncdb is sent once, with no retry and no wait for a flag.
            Command.Append(string.Format("syncdb;{0}", DBPath));
            SendMessageEvent(Command.ToString());
        }
        #endregion

        #region SendReset
        private void SendReset(string history)
        {
            Command.Remove(0, Command.Length);
            Command.Append(string.Format("reset;{0};{1}", DBPath, history));
            SendMessageEvent(Command.ToString());
        }
        #endregion

        #region MonitorCommand

        /// <summary>
        /// Forwards queued zone commands in batches roughly every second for as long as IsPlaying
        /// is true.
        /// </summary>
        private void MonitorCommand()
        {
            while (IsPlaying)
            {
                lock (AddLock)
                {
                    // The sleep happens while AddLock is held, so any AddMessage call waits for up
                    // to a second when the pool is empty.
                    if (CommandPool.Count == 0)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    // AddLock is held for the whole batch, so no command can be added meanwhile,
                    // and RemoveRange removes exactly the commands that were sent.
                    int count = CommandPool.Count;
                    string command = null;

                    for (int i = 0; i < count; i++)
                    {
                        command = CommandPool[i];
                        SendMessageEvent(command);
                        // Consecutive commands are spaced 100 ms apart.
                        Thread.Sleep(100);
                    }

                    CommandPool.RemoveRange(0, count);
                }

                Thread.Sleep(1000);
            }
        }

        #endregion

        #region Close

        public void Close()
        {
            PlayerHandle = 0;
            IsPlayerInitialized = false;
            IsPlayerReady = false;

            // The thread and the controllers are only stopped if playback was running; the player
            // flags are reset in either case.
            if (IsPlaying)
            {
                IsPlaying = false;

                if (m_commandThread != null)
                {
                    m_commandThread.Abort();
                    // Join waits for the aborted thread to end before the reference is dropped.
                    m_commandThread.Join();
                    m_commandThread = null;
                }
                StopAllControllers();
            }
        }

        #endregion

        #region Message

        private void SendMessage(string command)
        {
            lock (SendLock)
            {
                // The player handle is looked up by PlayerName on first use and then cached;
                // because Close resets it to 0, the next send looks it up again.
                if (PlayerHandle == 0)
                {
                    PlayerHandle = WindowCommunicationUtility.GetProcessHandle(PlayerName);
                }

                if (PlayerHandle == 0)
                {
                    // If the player process is not found, the command is dropped; the retry loops
                    // in Initialize and SetPosition then resend on their next pass.
                    return;
                }

                m_CDS.dwData = IntPtr.Zero; // lpData 的自訂型態資料
                m_CDS.lpData = command;
                // cbData is the byte length in the system default encoding plus one for the
                // terminating null; for example, "syncdb;x" is 8 bytes, giving 9.
                m_CDS.cbData = (Encoding.Default.GetBytes(command)).Length + 1; // 傳遞字元數的位元組長度。

                WindowCommunicationUtility.SendMessage(PlayerHandle, (short)MessageCodeType.LPARAM_INFO_TEXT, 0, ref m_CDS); // 送出訊息
            }
        }

        /// <summary>
        /// Runs on whatever thread the zone controller raises its event from; it only queues the
        /// command, and MonitorCommand sends it later.
        /// </summary>
        private void AddMessage(string command)
        {
            lock (AddLock)
            {
                CommandPool.Add(command);
            }
        }

        #endregion
    }
}
