/**
* ZonePlayer.cs
* Handle zone thread and decide whether a meterial item can be played or not.
* @since       : Lite_Player ver 1.2.0
*/

using Bindings;
using Misc;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace DS_Lite_Player
{
    /// <summary>
    /// Interaction logic for ZonePlayer.xaml
    /// </summary>
    public partial class ZonePlayer : UserControl
    {
        #region Delegate definition
        /// <summary>
        /// The signature matches Play, so the timer thread can pass an argument array of the item
        /// and its seek position in seconds to Dispatcher.Invoke and have Play run on the UI
        /// thread.
        /// </summary>
        public delegate void PlayEventHandler(MeterialItem item, double seekPosition);
        public delegate void StopZoneEventHandler();
        #endregion
        #region Property definition
        /// <summary>
        /// The constructor binds PlayEvent to Play and StopZoneEvent to StopZone, and Loop and
        /// CheckPlaylist invoke them through the Dispatcher when they run off the UI thread.
        /// </summary>
        public PlayEventHandler PlayEvent { get; set; }
        public StopZoneEventHandler StopZoneEvent { get; set; }
        public string ID { get; set; }
        public bool IsMute { get; set; }
        public bool IsStretched { get; set; }
        public Logger CurrentLogger { get; set; }
        /// <summary>
        /// Indexes m_validList, not m_playlist, so the same number can name different playlist
        /// entries once invalid files are filtered out.
        /// </summary>
        public int CurrentIndex { get; set; }
        private MeterialItem CurrentItem { get; set; }
        /// <summary>
        /// Whole seconds since the current item's start, recomputed on every handled tick from
        /// CurrentTime, and the position value that Reset accepts back.
        /// </summary>
        public int CurrentPositionOfItem { get; set; }
        public bool IsPlaying { get; set; }
        /// <summary>
        /// Set while a tick is inside MonitorPlaylist, so an overlapping tick returns at once
        /// instead of processing the same item twice.
        /// </summary>
        private bool IsHandling { get; set; }
        private object HandleLock { get; set; }
        #endregion
        #region Private variables
        /// <summary>
        /// Data moves through three stages: playlist rows from the database, then material records
        /// loaded for each row, then the subset that passes the checks in UpdateValidList, which is
        /// the only list the timer plays from.
        /// </summary>
        private List<PlaylistItem> m_playlist = new List<PlaylistItem>();
        private List<MeterialItem> m_meterialList = new List<MeterialItem>();
        private List<MeterialItem> m_validList = new List<MeterialItem>();
        /// <summary>
        /// CurrentTime is the moment the current item is taken to have started, and ExpiredTime is
        /// that moment plus the item's length plus one second; both are rewritten on each tick.
        /// </summary>
        private DateTime CurrentTime;
        private DateTime ExpiredTime;
        private System.Timers.Timer m_zoneTimer = new System.Timers.Timer();
        private Thread m_zoneThread = null;
        private ElapsedEventHandler ZoneElapsedEvent = null;
        /// <summary>
        /// Set by Reset and cleared at the end of the next handled tick, so the seek position from
        /// Reset is applied to exactly one playback start.
        /// </summary>
        private bool isResetMode = false;
        #endregion
        #region Constructor
        public ZonePlayer()
        {
            InitializeComponent();
            //Init delegates
            PlayEvent = new PlayEventHandler(Play);
            StopZoneEvent = new StopZoneEventHandler(StopZone);
            //Init variables
            m_playlist = new List<PlaylistItem>();
            m_meterialList = new List<MeterialItem>();
            m_validList = new List<MeterialItem>();
            CurrentItem = null;
            IsPlaying = false;
            IsHandling = false;
            // HandleLock serialises timer ticks in MonitorPlaylist.
            HandleLock = new object();
        }

        /// <summary>
        /// Stores the zone GUID used for the database lookup, plus the zone-wide mute and stretch
        /// settings that PlayVideo and PlayImage read later.
        /// </summary>
        public ZonePlayer(string guid, bool isMute, bool isStretched)
            : this()
        {
            ID = guid;
            IsMute = isMute;
            IsStretched = isStretched;
        }
        #endregion
        #region Public methods
        /// <summary>
        /// The playlist is reloaded even when the zone is already playing, but the valid list is
        /// rebuilt only inside this branch, so a running zone keeps playing its current valid list.
        /// </summary>
        public void Start()
        {
            //Retrieve playlist
            UpdateOriginalPlaylist();
            //Start zone playback
            if (!IsPlaying)
            {
                IsPlaying = true;
                // Stop disposes the timer, so a restarted zone gets a new one.
                if (m_zoneTimer == null) m_zoneTimer = new System.Timers.Timer();
                // Playback always begins at the first valid item with the start time set to now;
                // Reset is the path for resuming mid-list.
                CurrentIndex = 0;
                CurrentTime = DateTime.Now;
                IsPlaying = true;
                UpdateValidList();

                // The handler is kept in a field so the same instance can be removed and added
                // again in MonitorPlaylist.
                ZoneElapsedEvent = new ElapsedEventHandler(MonitorPlaylist);
                // System.Timers.Timer raises Elapsed on a thread-pool thread every 500 ms, which
                // is why the handlers marshal every UI change through the Dispatcher.
                m_zoneTimer.Interval = 500;
                m_zoneTimer.Elapsed += ZoneElapsedEvent;
                m_zoneTimer.Start();
            }
        }

        /// <summary>
        /// Reset by index and position of item;
        /// </summary>
        /// <param name="index">Current index of playlist item</param>
        /// <param name="position">Current position of playlist item</param>
        public void Reset(int index, int position)
        {
            //Retrieve playlist
            UpdateOriginalPlaylist();
            //Start zone playback
            if (!IsPlaying)
            {
                IsPlaying = true;
                // Seeds the position that the first tick subtracts from CurrentTime, so the item's
                // timing window lines up with the seconds already played.
                CurrentPositionOfItem = position;
                CurrentIndex = index;                
                CurrentTime = DateTime.Now;
                // Tells Loop or CheckPlaylist to seek into the item on the first tick instead of
                // starting it at zero.
                isResetMode = true;
                IsPlaying = true;
                UpdateValidList();
                // An index past the valid list (a file became invalid since it was reported)
                // starts again from the first item.
                if (CurrentIndex >= m_validList.Count)
                {
                    CurrentIndex = 0;
                    CurrentPositionOfItem = 0;
                }

                if (m_zoneTimer == null) m_zoneTimer = new System.Timers.Timer();

                ZoneElapsedEvent = new ElapsedEventHandler(MonitorPlaylist);
                m_zoneTimer.Interval = 500;
                m_zoneTimer.Elapsed += ZoneElapsedEvent;
                m_zoneTimer.Start();
            }
        }
        /// <summary>
        /// Fetches the zone's playlist rows, then loads a material record for each row by ClipID,
        /// through GetMarquee for marquee rows and GetMedia for every other type, keeping playlist
        /// order.
        /// </summary>
        private void UpdateOriginalPlaylist()
        {
            try
            {
                //Retrieve playlist
                int result = DSLiteDatabaseAPI.GetPlaylistByZoneID(ID, ref m_playlist);
                // The return comes before m_meterialList.Clear, so a failed playlist query leaves
                // the previously loaded materials in place.
                if (result != 0)
                {
                    CurrentLogger.Append(String.Format("[ZonePlayer] [UpdateOriginalPlaylist] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }

                //Fill meterial
                m_meterialList.Clear();
                // Null rows are skipped, and a row whose material lookup fails is logged and
                // skipped, so m_meterialList can be shorter than m_playlist.
                for(int i=0; i<m_playlist.Count; i++)
                {
                    PlaylistItem pItem = m_playlist[i];
                    if(pItem != null)
                    {
                        if (pItem.Type == "marquee")
                        {
                            MeterialItem mItem = null;
                            // The fixed unit string is passed unchanged to both material lookups.
                            result = DSLiteDatabaseAPI.GetMarquee(pItem.ClipID, "秒", ref mItem);
                            if (result != 0)
                            {
                                CurrentLogger.Append(String.Format("[ZonePlayer] [UpdateOriginalPlaylist] {0}", DSLiteDatabaseAPI.ErrorMessage));
                                continue;
                            }
                            m_meterialList.Add(mItem);
                        }
                        else
                        {
                            MeterialItem mItem = null;
                            result = DSLiteDatabaseAPI.GetMedia(pItem.ClipID, "秒", ref mItem);
                            if (result != 0)
                            {
                                CurrentLogger.Append(String.Format("[ZonePlayer] [UpdateOriginalPlaylist] {0}", DSLiteDatabaseAPI.ErrorMessage));
                                continue;
                            }
                            m_meterialList.Add(mItem);
                        }                        
                    }
                }
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [UpdateOriginalPlaylist] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds m_validList from m_meterialList, keeping only items that can actually play; an
        /// exception part-way through leaves a partly filled list and is only logged.
        /// </summary>
        private void UpdateValidList()
        {
            try
            {
                m_validList.Clear();
                for(int i=0; i<m_meterialList.Count; i++)
                {
                    MeterialItem mItem = m_meterialList[i];
                    if(mItem != null)
                    {
                        // A marquee has no file, so it needs only a nonzero TotalLength.
                        if (mItem.Type == "marquee")
                        {
                            //Check marquee
                            if (mItem.TotalLength != 0)
                            {
                                mItem.IsPlaying = false;
                                m_validList.Add(mItem);
                            }                            
                        }
                        else
                        {
                            //Check file length
                            string filePath = mItem.FolderPath + "\\" + mItem.Name;
                            // A media item is kept only if its file exists, is not empty, matches
                            // the recorded FileSize byte for byte and has a nonzero TotalLength;
                            // for example a partly copied file of 500 bytes against a recorded
                            // 1000 is left out until a later rebuild.
                            FileInfo fInfo = new FileInfo(filePath);
                            if (fInfo.Exists && fInfo.Length != 0 && mItem.FileSize != 0 && fInfo.Length == mItem.FileSize && mItem.TotalLength != 0)
                            {
                                mItem.IsPlaying = false;
                                // IsPlaying is cleared on every kept item, so Loop sees a fresh
                                // item and starts it on the first tick.
                                m_validList.Add(mItem);
                            }
                        }                        
                    }
                }
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [UpdateValidList] {0}", ex.Message));
            }
        }

        /// <summary>
        /// handling elapsed event
        /// </summary>
        private void MonitorPlaylist(object sender, ElapsedEventArgs e)
        {
            // Ticks can arrive on several pool threads at once; the lock and the IsHandling flag
            // together ensure only one thread runs the playlist logic at a time.
            lock(HandleLock)
            {
                if (IsHandling)
                {
                    return;
                }
                else
                {
                    IsHandling = true;
                }


                // With no playable items the tick does nothing and the zone stays blank until the
                // valid list is rebuilt.
                if (m_validList.Count == 0)
                {
                    IsHandling = false;
                    return;
                }
                else if (m_validList.Count == 1)
                {
                    // A single item is replayed forever using its IsPlaying flag, whereas
                    // CheckPlaylist tracks the item in CurrentItem and advances an index.
                    Loop();
                }
                else
                {
                    CheckPlaylist();
                }

                // Removing and re-adding the same stored delegate instance leaves exactly one
                // subscription on the timer.
                m_zoneTimer.Elapsed -= ZoneElapsedEvent;
                m_zoneTimer.Elapsed += ZoneElapsedEvent;
                IsHandling = false;
            }
        }
        /// <summary>
        /// Repeats the single valid item: inside its window it starts playback once, and after the
        /// window it moves CurrentTime forward and clears IsPlaying so the next tick starts it
        /// again.
        /// </summary>
        private void Loop()
        {
            try
            {
                MeterialItem mItem = m_validList[0];
                //Start next MeterialItem if current item is ended
                if (isResetMode)
                {
                    // Moves the start time back by the resumed position; for a 30 s item resumed
                    // at 10 s at time T, CurrentTime becomes T-10 and ExpiredTime T+21, so about
                    // 21 s remain.
                    CurrentTime = CurrentTime.Subtract(TimeSpan.FromSeconds(CurrentPositionOfItem));
                    ExpiredTime = CurrentTime.AddSeconds(mItem.TotalLength + 1);
                }
                else
                {
                    // The extra second extends every window past the stated length, so for a 30 s
                    // item the next start comes 31 s after this one.
                    ExpiredTime = CurrentTime.AddSeconds(mItem.TotalLength + 1);
                }

                // A negative span means ExpiredTime is still in the future, so the item is inside
                // its window.
                TimeSpan span = DateTime.Now.Subtract(ExpiredTime);
                if (span.TotalSeconds < 0)
                {

                    //Item is not played now
                    if (!mItem.IsPlaying)
                    {
                        //Stop zone
                        if (Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            // Dispatcher.Invoke is synchronous, so the zone is cleared before Play
                            // is invoked on the next call.
                            this.Dispatcher.Invoke(StopZoneEvent, new object[] { });
                        }
                        else
                        {
                            StopZone();
                        }

                        //Start play item
                        if (isResetMode)
                        {
                            object[] args = new object[] { mItem, CurrentPositionOfItem };
                            if (Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.Invoke(PlayEvent, args);
                            }
                            else
                            {
                                Play(mItem, CurrentPositionOfItem);
                            }
                        }
                        else
                        {
                            object[] args = new object[] { mItem, 0 };
                            if (Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.Invoke(PlayEvent, args);
                            }
                            else
                            {
                                Play(mItem, 0);
                            }
                        }

                        // Marks the item as started so later ticks in the same window leave
                        // playback alone.
                        mItem.IsPlaying = true;
                    }
                }
                //Current item is ended
                else
                {
                    //Update current time
                    CurrentTime = ExpiredTime;
                    // CurrentTime was just moved to the old expiry, so on the next tick the window
                    // restarts from there and the cleared flag triggers a fresh playback of the
                    // same item.
                    mItem.IsPlaying = false;
                }

                //Reset current item to first index
                CurrentIndex = 0;

                //Calculate current position of item
                TimeSpan timeSpan = DateTime.Now.Subtract(CurrentTime);
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // number, so 2.5 s becomes 2 and 3.5 s becomes 4.
                CurrentPositionOfItem = Convert.ToInt32(timeSpan.TotalSeconds);
                if (isResetMode)
                {
                    isResetMode = false;
                }
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [Loop] {0}", ex.Message));
            }
        }
        /// <summary>
        /// Steps through a list of two or more items: it starts the item at CurrentIndex inside its
        /// window, and when the window ends it moves the start time to the expiry and advances the
        /// index for the next tick.
        /// </summary>
        private void CheckPlaylist()
        {
            
            try
            {
                // CurrentIndex is always kept within the list by the modulo below, and Reset
                // starts from the first item when its index is past the list.
                MeterialItem mItem = m_validList[CurrentIndex];
                //Start next MeterialItem if current item is ended
                if (isResetMode)
                {
                    // Same shift as in Loop; resuming a 60 s item at 45 s at time T gives an
                    // ExpiredTime of T+16.
                    CurrentTime = CurrentTime.Subtract(TimeSpan.FromSeconds(CurrentPositionOfItem));
                    ExpiredTime = CurrentTime.AddSeconds(mItem.TotalLength + 1);
                }
                else
                {
                    ExpiredTime = CurrentTime.AddSeconds(mItem.TotalLength + 1);
                }
                
                // A negative value means the current item's window, including the extra second,
                // has not yet run out.
                TimeSpan timeSpan = DateTime.Now.Subtract(ExpiredTime);
                //Wait for current item ended playback
                if (timeSpan.TotalSeconds < 0 )
                {
                    //Current item is not playing
                    if (CurrentItem == null)
                    {
                        //Stop zone
                        if (Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            // CurrentItem is null only before the first start on this control,
                            // which is also the only branch that applies the reset seek position.
                            this.Dispatcher.Invoke(StopZoneEvent, new object[] { });
                        }
                        else
                        {
                            StopZone();
                        }

                        //Start play item
                        if( isResetMode)
                        {
                            object[] args = new object[] { mItem, CurrentPositionOfItem };
                            if (Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.Invoke(PlayEvent, args);
                            }
                            else
                            {
                                Play(mItem, CurrentPositionOfItem);
                            }
                        }
                        else
                        {
                            object[] args = new object[] { mItem, 0 };
                            if (Thread.CurrentThread != this.Dispatcher.Thread)
                            {
                                this.Dispatcher.Invoke(PlayEvent, args);
                            }
                            else
                            {
                                Play(mItem, 0);
                            }
                        }

                        mItem.IsPlaying = true;
                        // CurrentItem is what later ticks compare against, so an item is started
                        // only once per window.
                        CurrentItem = mItem;
                    }
                    else if (CurrentItem.ID != mItem.ID)
                    {
                        //Stop zone
                        if (Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            // The index has moved to an item with a different ID, so the previous
                            // one is stopped and flagged as not playing before the new one starts.
                            this.Dispatcher.Invoke(StopZoneEvent, new object[] { });
                        }
                        else
                        {
                            StopZone();
                        }
                        CurrentItem.IsPlaying = false;
                        

                        //Start play item
                        object[] args = new object[] { mItem, 0 };
                        // This start always begins at zero seconds.
                        if (Thread.CurrentThread != this.Dispatcher.Thread)
                        {
                            this.Dispatcher.Invoke(PlayEvent, args);
                        }
                        else
                        {
                            Play(mItem, 0);
                        }
                        mItem.IsPlaying = true;
                        CurrentItem = mItem;
                    }
                }
                //Current item is finished
                else
                {
                    //Update current time
                    CurrentTime = ExpiredTime;

                    //Move to next index
                    CurrentIndex = (CurrentIndex + 1) % m_validList.Count;
                }

                //Calculate current position of item
                TimeSpan position = DateTime.Now.Subtract(CurrentTime);
                // When an item finishes, CurrentTime becomes the old ExpiredTime and the index
                // wraps modulo the count (index 2 of 3 becomes 0), and the next item is started on
                // the following tick when its ID differs from CurrentItem.
                CurrentPositionOfItem = Convert.ToInt32(position.TotalSeconds);
                if (isResetMode)
                {
                    isResetMode = false;
                }
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [CheckPlaylist] {0}", ex.Message));
            }
        }
        /// <summary>
        /// Play MeterialItem
        /// </summary>
        /// <param name="item"></param>
        /// <param name="seekPosition"></param>
        private void Play(MeterialItem item, double seekPosition)
        {
            try
            {
                // The type string chooses the control; an unknown type falls to default and
                // nothing is shown, while the timer still waits out the item's TotalLength.
                switch (item.Type)
                {
                    case "video":
                        string filePath = item.FolderPath + "\\" + item.Name;
                        // A muted zone forces silence, and otherwise each item's own IsMute
                        // setting decides.
                        if (IsMute)
                        {
                            PlayVideo(filePath, seekPosition, true);
                        }
                        else
                        {
                            PlayVideo(filePath, seekPosition, item.IsMute);
                        }                        
                        break;
                    case "image":
                        string imgPath = item.FolderPath + "\\" + item.Name;
                        // The stored angle is applied by a RotateTransform inside a
                        // TransformedBitmap, which accepts only right-angle rotations; any other
                        // angle throws and is logged by the catch below.
                        PlayImage(imgPath, item.Angle);
                        break;
                    case "marquee":
                        // A marquee gets its style and text packed into one string, with its
                        // length and the seek position passed through as seconds.
                        PlayMarquee(GetMarqueeVariables(item), item.TotalLength, seekPosition);
                        break;
                    default:
                        break;
                }
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [Play] {0}", ex.Message));
            }
        }
        /// <summary>
        /// Play video
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="isMute"></param>
        public void PlayVideo(string filePath, bool isMute)
        {
            try
            {
                // Sibling controls are hidden before the file check, so a missing file leaves the
                // zone blank rather than showing the previous item.
                marquee_zone.Visibility = System.Windows.Visibility.Hidden;
                image_zone.Visibility = System.Windows.Visibility.Hidden;
                mediaElement_zone.Visibility = System.Windows.Visibility.Visible;
                if (!File.Exists(filePath))
                {
                    return;
                }
                if (IsStretched)
                {
                    mediaElement_zone.Stretch = Stretch.Fill;
                }
                else
                {
                    mediaElement_zone.Stretch = Stretch.Uniform;
                }
                // Same rule as in Play: the zone mute overrides the argument, which takes effect
                // only when the zone is not muted.
                if (!IsMute)
                {
                    mediaElement_zone.IsMuted = isMute;
                }
                else
                {
                    mediaElement_zone.IsMuted = true;
                }
                // RelativeOrAbsolute lets the folder path plus file name be used whether or not
                // the path is rooted.
                mediaElement_zone.Source = new Uri(filePath, UriKind.RelativeOrAbsolute);
                mediaElement_zone.Play();
                mediaElement_zone.UpdateLayout();
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [PlayVideo] {0}", ex.Message));
            }
        }
        /// <summary>
        /// Play video from a position
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="seekPosition"></param>
        /// <param name="isMute"></param>
        public void PlayVideo(string filePath, double seekPosition, bool isMute)
        {
            try
            {
                marquee_zone.Visibility = System.Windows.Visibility.Hidden;
                image_zone.Visibility = System.Windows.Visibility.Hidden;
                mediaElement_zone.Visibility = System.Windows.Visibility.Visible;
                if (!File.Exists(filePath))
                {
                    return;
                }
                if (IsStretched)
                {
                    mediaElement_zone.Stretch = Stretch.Fill;
                }
                else
                {
                    mediaElement_zone.Stretch = Stretch.Uniform;
                }
                if (!IsMute)
                {
                    mediaElement_zone.IsMuted = isMute;
                }
                else
                {
                    mediaElement_zone.IsMuted = true;
                }
                mediaElement_zone.Source = new Uri(filePath, UriKind.RelativeOrAbsolute);
                mediaElement_zone.Play();
                // The position is set after Play, so the video jumps to the resumed second; a seek
                // of 0 starts it from the beginning.
                mediaElement_zone.Position = TimeSpan.FromSeconds(seekPosition);
                mediaElement_zone.UpdateLayout();
            }
            catch (Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [PlayVideo] {0}", ex.Message));
            }
        }
        /// <summary>
        /// Play image
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="angle"></param>
        public void PlayImage(string filePath, int angle)
        {
            try
            {
                // Only the image control is left visible, and as with video a missing file leaves
                // the zone blank.
                mediaElement_zone.Visibility = System.Windows.Visibility.Hidden;
                marquee_zone.Visibility = System.Windows.Visibility.Hidden;
                image_zone.Visibility = System.Windows.Visibility.Visible;

                if (!File.Exists(filePath))
                {
                    return;
                }

                if (IsStretched)
                {
                    image_zone.Stretch = Stretch.Fill;
                }
                else
                {
                    image_zone.Stretch = Stretch.Uniform;
                }

                BitmapImage bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not kept open after
                // loading.
                bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                bmpImage.UriSource = new Uri(filePath);
                bmpImage.EndInit();

                TransformedBitmap tBitmap = new TransformedBitmap();
                RotateTransform rotate = new RotateTransform(angle);

                tBitmap.BeginInit();
                tBitmap.Source = bmpImage;
                tBitmap.Transform = rotate;
                tBitmap.EndInit();

                image_zone.Source = tBitmap;
                image_zone.UpdateLayout();
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [PlayImage] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Play marquee
        /// </summary>
        /// <param name="variables"></param>
        /// <param name="duration"></param>
        /// <param name="position"></param>
        public void PlayMarquee(string variables, double duration, double position)
        {
            try
            {
                marquee_zone.Visibility = System.Windows.Visibility.Visible;
                image_zone.Visibility = System.Windows.Visibility.Hidden;
                mediaElement_zone.Visibility = System.Windows.Visibility.Hidden;
                // The packed string, the duration and the position are passed to the marquee
                // control exactly as received.
                marquee_zone.Play(variables, duration, position);
                marquee_zone.UpdateLayout();
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [PlayMarquee] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Joins eleven fields with "&amp;" in a fixed order: foreground, background, direction,
        /// font family, font size, four 1/0 style flags, speed, and the text, so the marquee
        /// control can split them by position.
        /// </summary>
        private string GetMarqueeVariables(MeterialItem meterialItem)
        {
          
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(meterialItem.Foreground);
                sb.Append("&");
                sb.Append(meterialItem.Background);
                sb.Append("&");
                sb.Append(meterialItem.Direction.ToString());
                sb.Append("&");
                sb.Append(meterialItem.FontFamily);
                sb.Append("&");
                sb.Append(meterialItem.FontSize.ToString());
                sb.Append("&");
                sb.Append(meterialItem.IsBold ? "1" : "0");
                sb.Append("&");
                sb.Append(meterialItem.IsItalic ? "1" : "0");
                sb.Append("&");
                sb.Append(meterialItem.IsStrikeThrough ? "1" : "0");
                sb.Append("&");
                sb.Append(meterialItem.IsUnderline ? "1" : "0");
                sb.Append("&");
                sb.Append(meterialItem.Speed.ToString());
                sb.Append("&");
                // The text is UTF-8 then Base64 encoded, and since the Base64 alphabet has no "&",
                // any "&" in the text cannot break the field split; for example the text "A&B" is
                // sent as "QSZC".
                sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(meterialItem.MarqueeText)));
                
                return sb.ToString();
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [GetMarqueeVariables] {0}", ex.Message));
                // A failure returns null, and Play passes that null on to PlayMarquee.
                return null;
            }
        }
        /// <summary>
        /// Stop playback
        /// </summary>
        public void StopZone()
        {
            try
            {
                // Clears all three controls so nothing from the previous item remains; it touches
                // UI elements, which is why the timer thread reaches it only through
                // Dispatcher.Invoke.
                image_zone.Visibility = System.Windows.Visibility.Hidden;
                image_zone.Source = null;
                image_zone.UpdateLayout();

                mediaElement_zone.Visibility = System.Windows.Visibility.Hidden;
                // Close after Stop releases the media source before it is set to null.
                mediaElement_zone.Stop();
                mediaElement_zone.Close();
                mediaElement_zone.Source = null;
                mediaElement_zone.UpdateLayout();

                marquee_zone.Visibility = System.Windows.Visibility.Hidden;
                marquee_zone.Stop();
                marquee_zone.UpdateLayout();
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [StopZone] {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// Stop zone and clear items
        /// </summary>
        public void Stop()
        {
            try
            {
                //Stop monitoring thread
                if (IsPlaying)
                {
                    // Clearing IsPlaying lets a later Start or Reset run its startup branch again.
                    IsPlaying = false;
                    if (m_zoneThread != null)
                    {
                        m_zoneThread.Abort();
                        m_zoneThread.Join();
                        m_zoneThread = null;
                    }
                }

                //Stop event thread
                if (IsHandling)
                {
                    // Clearing IsHandling means the first tick after a restart is not skipped.
                    IsHandling = false;
                }

                //Stop timer event
                if (m_zoneTimer != null)
                {
                    // The timer is disposed and set to null. Start or Reset makes a new one.
                    m_zoneTimer.Enabled = false;
                    // Disabling stops further ticks before the timer is disposed; Start and Reset
                    // create a new timer because this field is set to null.
                    m_zoneTimer.Dispose();
                    m_zoneTimer = null;
                }

                //Stop zone
                StopZone();
            }
            catch(Exception ex)
            {
                CurrentLogger.Append(String.Format("[ZonePlayer] [Stop] {0}", ex.Message));
            }
        }
        #endregion
    }
}
