/*
 * Drives playback of one zone of a screen by raising text commands through AddMessageEvent. The
 * full constructor loads the zone's playlist and a media or marquee record for each entry; Start
 * keeps the playable records in m_validList and starts a thread that wakes every 500 ms, and Stop
 * ends that thread. Each item owns a slot of its length plus one second counted from CurrentTime:
 * while the slot runs the item is sent at most once as "stop" then "play", and when it ends
 * CurrentTime moves to the slot's end and the next item follows. Commands sent during playback are
 * raised on the zone thread and built in one shared StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Bindings;

namespace DS_Lite_WPF
{
    public class ZoneController
    {
        public delegate void AddMessageEventHandler(string command);
        public event AddMessageEventHandler AddMessageEvent;

        #region 類別函數
        public ZoneController()
        {
            CurrentIndex = 0;
            // The current day from 00:00:00 to 23:59:59; with RoundTime these bound the rounds
            // that CheckPlaylist2 works through.
            StartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            EndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            RoundTime = 0;
            IsPlaying = false;
            Command = new StringBuilder();
        }

        public ZoneController(string screenID,
                              string zoneID,
                              string left,
                              string top,
                              string width,
                              string height, 
                              bool isMute, 
                              bool isStretched)
            : this()
        {
            ScreenID = screenID;
            ZoneID = zoneID;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
            IsMute = isMute;
            IsStretched = isStretched;
            // Null playlist entries are skipped; "marquee" entries are fetched as marquees and any
            // other type as media, and a reference left null is still added, to be dropped later
            // by UpdateValidList.
            SQLite.DSLiteDatabaseAPI.GetPlaylistByZoneID(zoneID, ref m_playlist);
            m_meterialList.Clear();
            
            for(int i = 0; i < m_playlist.Count; i++)
            {
                PlaylistItem item = m_playlist[i];
                if (item != null)
                {
                    if(item.Type == "marquee")
                    {
                        MeterialItem marquee = null;
                        SQLite.DSLiteDatabaseAPI.GetMarquee(item.ClipID, "", ref marquee);
                        m_meterialList.Add(marquee);
                    }
                    else
                    {
                        MeterialItem media = null;
                        SQLite.DSLiteDatabaseAPI.GetMedia(item.ClipID, "", ref media);
                        m_meterialList.Add(media);
                    }
                }
            }
        }

        public void Start()
        {
            // A second Start while playing does nothing, so one controller runs one zone thread at
            // a time.
            if (IsPlaying == false)
            {
                CurrentIndex = 0;
                // Forgetting the item played before a Stop makes the first pass send play again.
                CurrentItem = null;
                // The first slot begins now, and the files are checked again on every Start.
                CurrentTime = DateTime.Now;
                IsPlaying = true;
                UpdateValidList();
                // m_validList is rebuilt only in Start, before the thread begins, so it doesn't
                // change while the thread reads it.
                m_zoneThread = new Thread(new ThreadStart(MonitorPlaylist));
                m_zoneThread.Start();
            }
        }

        private void UpdateValidList()
        {
            m_validList.Clear();
            for(int i = 0; i < m_meterialList.Count; i++)
            {
                MeterialItem material = m_meterialList[i];
                if (material != null)
                {
                    // A marquee counts when its length is non-zero; a media item also needs its
                    // file at FolderPath\Name to exist with exactly the recorded non-zero size, so
                    // a 1,024-byte file recorded as 2,048 bytes is left out.
                    if (material.Type == "marquee")
                    {
                        if (material.TotalLength != 0)
                        {
                            // Clearing IsPlaying lets Loop send play for the item again.
                            material.IsPlaying = false;
                            m_validList.Add(material);
                        }
                    }
                    else
                    {
                        string filePath = string.Format("{0}\\{1}", material.FolderPath, material.Name);
                        FileInfo file = new FileInfo(filePath);
                        if(file.Exists && file.Length != 0 &&
                            material.FileSize != 0 && file.Length == material.FileSize &&
                            material.TotalLength != 0)
                        {
                            material.IsPlaying = false;
                            m_validList.Add(material);
                        }
                    }
                }
            }
        }

        private void MonitorPlaylist()
        {
            while (IsPlaying)
            {
                // The list size picks the mode: none idles, one repeats through Loop, more cycle
                // through CheckPlaylist; the 500 ms sleep means a slot's end is noticed up to half
                // a second late.
                if(m_validList.Count == 0)
                {
                    Thread.Sleep(500);
                    continue;
                }
                else if(m_validList.Count == 1)
                {
                    Loop();
                    Thread.Sleep(500);
                    continue;
                }
                else
                {
                    CheckPlaylist();
                    Thread.Sleep(500);
                }
            }
        }

        private void Loop()
        {
            MeterialItem currentMaterial = m_validList[0];
            // With TotalLength 10 and CurrentTime 12:00:00, the slot lasts until 12:00:11.
            ExpiredTime = CurrentTime.AddSeconds(currentMaterial.TotalLength + 1.0);
            TimeSpan diff = DateTime.Now.Subtract(ExpiredTime);
            if (diff.TotalSeconds < 0)
            {
                // The IsPlaying flag makes play go out once per slot although this runs every 500
                // ms.
                if (currentMaterial.IsPlaying == false)
                {
                    SendStopCommand();

                    SendPlayCommand(currentMaterial, 0);
                    currentMaterial.IsPlaying = true;
                }
            }
            else
            {
                // Moving CurrentTime to the slot end, not to now, keeps the schedule from drifting
                // by the tick delay; the cleared flag restarts the item on the next pass.
                CurrentTime = ExpiredTime;
                currentMaterial.IsPlaying = false;
            }
        }

        private void CheckPlaylist()
        {
            MeterialItem currentMaterial = m_validList[CurrentIndex];

            ExpiredTime = CurrentTime.AddSeconds(currentMaterial.TotalLength + 1.0);
            TimeSpan diff = DateTime.Now.Subtract(ExpiredTime);

            if (diff.TotalSeconds < 0)
            {
                // Play is sent only when the slot's item differs by ID from the last one sent, so
                // two consecutive entries with the same ID don't restart playback.
                if (CurrentItem == null)
                {
                    SendStopCommand();

                    SendPlayCommand(currentMaterial, 0);
                    currentMaterial.IsPlaying = true;
                    CurrentItem = currentMaterial;
                }
                else
                {
                    if (CurrentItem.ID != currentMaterial.ID)
                    {
                        SendStopCommand();

                        CurrentItem.IsPlaying = false;

                        SendPlayCommand(currentMaterial, 0);
                        currentMaterial.IsPlaying = true;
                        CurrentItem = currentMaterial;
                    }
                    else
                    {
                        // Do Nothing
                    }
                }
            }
            else
            {
                CurrentTime = ExpiredTime;
                // Past the slot, the next slot starts where this one ended and the index wraps, so
                // with three items index 2 moves to 0; when far behind, one slot is passed per 500
                // ms tick.
                CurrentIndex = (CurrentIndex + 1) % m_validList.Count;
            }
        }

        private void CheckPlaylist2()
        {
            // The day bounds are moved to today once the stored day has passed.
            if (IsToday(StartTime) == false)
            {
                StartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                EndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            }

            DateTime roundStartTime = StartTime;
            DateTime roundEndTime = EndTime.AddSeconds(RoundTime);

            while (IsPlaying)
            {
                TimeSpan diff = DateTime.Now.Subtract(roundStartTime);
                TimeSpan diff2 = roundEndTime.Subtract(DateTime.Now);

                // Inside the round, the seconds since its start choose the item through
                // GetCurrentMeterial.
                if (diff.TotalSeconds >= 0 && diff2.TotalSeconds >= 0)
                {
                    double position = 0;
                    double secondsDiff = diff.TotalSeconds;
                    MeterialItem currentMaterial = GetCurrentMeterial(secondsDiff, ref position);

                    // Returning once the item matches the last one sent means each call sends at
                    // most one stop and play pair.
                    if (CurrentItem2 != null && CurrentItem2.ID == currentMaterial.ID)
                    {
                        return;
                    }

                    SendStopCommand();

                    SendPlayCommand(currentMaterial, position);

                    CurrentItem2 = currentMaterial;
                }
                else
                {
                    // Outside the round, the next round starts where this one ended; once that
                    // start reaches EndTime the method returns, and otherwise an end past EndTime
                    // is cut back to EndTime.
                    roundStartTime = roundEndTime;
                    roundEndTime = EndTime.AddSeconds(RoundTime);

                    TimeSpan diffx = roundStartTime.Subtract(EndTime);

                    if (diffx.TotalSeconds >= 0)
                    {
                        return;
                    }

                    TimeSpan diffy = roundStartTime.Subtract(EndTime);

                    if (diffy.TotalSeconds < 0)
                    {
                        if (roundEndTime.Subtract(EndTime).TotalSeconds >= 0)
                        {
                            roundEndTime = EndTime;
                        }
                    }
                }
            }
        }

        private MeterialItem GetCurrentMeterial(double diff, ref double position)
        {
            MeterialItem materialItem = null;

            double begin = 0;
            // Items occupy back-to-back ranges from 0: with lengths 10 and 20, a diff of 5 or 10
            // gives the first item, 15 the second and 31 gives null. Range ends are inclusive, so
            // at a shared boundary the earlier item wins; the list must not be empty.
            double end = begin + m_validList[0].TotalLength;

            for (int i = 0; i < m_validList.Count; i++)
            {
                double leftDiff = diff - begin;
                double rightDiff = end - diff;

                if (leftDiff >= 0 && rightDiff >= 0)
                {
                    return m_validList[i];
                }

                // The next range ends after the next item's length.
                begin = end;
                if (i + 1 < m_validList.Count) end = begin + m_validList[i + 1].TotalLength;
            }

            return materialItem;
        }

        private bool IsToday(DateTime dateTime)
        {
            if (DateTime.Now.Year == dateTime.Year)
            {
                if (DateTime.Now.Month == dateTime.Month)
                {
                    if (DateTime.Now.Day == dateTime.Day)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void Stop()
        {
            if (IsPlaying == true)
            {
                // Clearing IsPlaying ends MonitorPlaylist at its next check; Join then blocks for
                // up to one 500 ms sleep plus any handler still running, and would never return if
                // Stop were called from an AddMessageEvent handler on the zone thread.
                IsPlaying = false;
                if (m_zoneThread != null)
                {
                    m_zoneThread.Join();
                    m_zoneThread = null;
                }
            }
        }

        private void SendStopCommand()
        {
            // The shared builder is emptied first; the result is "stop;<screen>;<zone>", such as
            // "stop;S1;Z2".
            Command.Remove(0, Command.Length);
            Command.Append("stop;");
            Command.Append(string.Format("{0};", ScreenID));
            Command.Append(string.Format("{0}", ZoneID));
            if (AddMessageEvent != null)
            {
                AddMessageEvent(Command.ToString());
            }
        }

        private void SendPlayCommand(MeterialItem item, double seekPosition)
        {
            Command.Remove(0, Command.Length);
            Command.Append("play;");
            Command.Append(string.Format("{0};", ScreenID));
            Command.Append(string.Format("{0};", ZoneID));
            // Marquees become "play;S;Z;marquee;<fields>" and other items
            // "play;S;Z;<type>;<folder>\<name>;<seek>;<1 or 0 mute>;<angle>", with muting taken
            // from the item rather than the zone's IsMute.
            if (item.Type == "marquee")
            {
                Command.Append("marquee;");
                Command.Append(string.Format("{0}", GetMarqueeVariables(item)));
            }
            else
            {
                Command.Append(string.Format("{0};", item.Type));
                string path = item.FolderPath + "\\" + item.Name;
                Command.Append(string.Format("{0};", path));
                Command.Append(string.Format("{0};", seekPosition.ToString()));
                Command.Append(item.IsMute == true ? "1;" : "0;");
                Command.Append(item.Angle.ToString());
            }

            if (AddMessageEvent != null)
            {
                AddMessageEvent(Command.ToString());
            }
        }

        private string GetMarqueeVariables(MeterialItem item)
        {
            //String(255) Foreground | String(255) Background | Int32 Direction | String(255) FontFamily | Int32 FontSize | Boolean(1/0) IsBold |
            //Boolean(1/0) IsItalic | Boolean(1/0) IsStrikeThrough | Boolean(1/0) IsUnderline | Int32 Speed | Base64 MarqueeText
            StringBuilder marqueeVariables = new StringBuilder();
            // The eleven fields listed above are joined by '&' into a single ';'-field; only the
            // text is encoded, so the other values go as they are and have to be free of '&' and
            // ';'.
            marqueeVariables.Append(item.Foreground);
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.Background);
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.Direction);
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.FontFamily);
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.FontSize);
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.IsBold == true ? "1" : "0");
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.IsItalic == true ? "1" : "0");
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.IsStrikeThrough == true ? "1" : "0");
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.IsUnderline == true ? "1" : "0");
            marqueeVariables.Append("&");
            marqueeVariables.Append(item.Speed);
            marqueeVariables.Append("&");
            // The text goes Base64-encoded, as the player's marquee reads it.
            marqueeVariables.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(item.MarqueeText)));

            return marqueeVariables.ToString();
        }
        #endregion

        #region 類別屬性
        public string ScreenID { get; set; }
        public string ZoneID { get; set; }
        public string Left { get; set; }
        public string Top { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public bool IsMute { get; set; }
        public bool IsStretched { get; set; }
        #endregion

        #region 私有屬性
        /// <summary>
        /// Start of the running slot; Start sets it to the present time and each expired slot moves
        /// it on by that slot's length.
        /// </summary>
        private DateTime CurrentTime
        {
            get;
            set;
        }

        /// <summary>
        /// End of the running slot, CurrentTime plus TotalLength plus one second, recomputed on
        /// every tick.
        /// </summary>
        private DateTime ExpiredTime
        {
            get;
            set;
        }

        private DateTime StartTime
        {
            get;
            set;
        }

        private DateTime EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Index into m_validList of the item whose slot is running.
        /// </summary>
        private int CurrentIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Last item CheckPlaylist sent play for; Start resets it to null so the first slot always
        /// plays.
        /// </summary>
        private MeterialItem CurrentItem
        {
            get;
            set;
        }

        /// <summary>
        /// Seconds added to EndTime to end a round in CheckPlaylist2; the constructor sets it to 0.
        /// </summary>
        private double RoundTime
        {
            get;
            set;
        }

        private MeterialItem CurrentItem2 { get; set; }

        #endregion

        #region 私有變數
        private Thread m_zoneThread;
        private List<PlaylistItem> m_playlist = new List<PlaylistItem>();
        /// <summary>
        /// One record per non-null playlist entry, in playlist order, and possibly null.
        /// </summary>
        private List<MeterialItem> m_meterialList = new List<MeterialItem>();
        /// <summary>
        /// The playable subset built by UpdateValidList, from which the zone thread schedules.
        /// </summary>
        private List<MeterialItem> m_validList = new List<MeterialItem>();
        #endregion

        /// <summary>
        /// Start and Stop check this flag, and MonitorPlaylist loops while it is set.
        /// </summary>
        public bool IsPlaying { get; set; }
        /// <summary>
        /// Shared by both send methods, each of which empties it before building its command.
        /// </summary>
        private StringBuilder Command { get; set; }
    }
}
