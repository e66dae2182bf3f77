/*
 * Previews one zone inside a WPF control by showing a logo, a video, a rotated image, a scrolling
 * marquee or a still thumbnail, switching the visibility of its content elements as it goes. Two
 * worker threads run timed previews: MonitorItem plays a single item, and MonitorPlaylist plays
 * the zone's playlist loaded from the database. When they run off the UI thread, both send their
 * screen changes through Dispatcher.Invoke using the Play, ShowLogo and thumbnail delegates. A
 * click resets the other zones through events, stops both workers with a join that keeps the
 * dispatcher running, and then asks the owner to refresh its panels. Save and Recover keep a stack
 * of what was shown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Bindings;
using SQLite;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace DS_Lite_WPF
{
    /// <summary>
    /// ZonePreviewer.xaml 的互動邏輯
    /// </summary>
    public partial class ZonePreviewer : UserControl
    {
        /// <summary>
        /// Creates the XAML elements and then sets up the state that both constructors share.
        /// IsZonePreviewing starts false, so the first PreviewPlaylist call starts a worker.
        /// </summary>
        public ZonePreviewer()
        {
            InitializeComponent();

            // Dispatcher.Invoke takes a Delegate instance, not a method group. These typed
            // delegates wrap the control's own methods so the workers can pass them to Invoke.
            PlayEvent = new PlayEventHandler(Play);
            ShowLogoEvent = new ShowLogoEventEventHandler(ShowLogo);
            ShowMediaThumbnailEvent = new ShowMediaThumbnailEventHandler(ShowMediaThumbnail);
            ShowMarqueeThumbnailEvent = new ShowMarqueeThumbnailEventHandler(ShowMarqueeThumbnail);

            // CheckSelected, ClickMyself, Reset and FocusTitle use these two brushes for the focus
            // rectangle and the title label: red for selected, gray for unselected.
            m_selectedBrush = Brushes.Red;
            m_unselectedBrush = Brushes.Gray;

            IsZonePreviewing = false;
        }

        /// <summary>
        /// Chains to the default constructor so that the named elements already exist when their
        /// stretch modes and the title are set here.
        /// </summary>
        public ZonePreviewer(string guid, string zoneName, bool isMute, bool isStretched) : this() 
        {
            ID = guid;
            ZoneName = zoneName;
            IsMute = isMute;
            IsStretched = isStretched;
            
            // Fill stretches content to the zone's box and may distort it, while Uniform keeps the
            // aspect ratio. The play and thumbnail methods reapply the same choice from
            // IsStretched each time they show content.
            if (isStretched)
            {
                image_saved.Stretch = Stretch.Fill;
                image_logo.Stretch = Stretch.Fill;
                image_zone.Stretch = Stretch.Fill;
                mediaElement_zone.Stretch = Stretch.Fill;
                image_thumbnail.Stretch = Stretch.Fill;
            }
            else
            {
                image_saved.Stretch = Stretch.Uniform;
                image_logo.Stretch = Stretch.Uniform;
                image_zone.Stretch = Stretch.Uniform;
                mediaElement_zone.Stretch = Stretch.Uniform;
                image_thumbnail.Stretch = Stretch.Uniform;
            }

            LogoNow = false;
            MediaNow = false;
            MarqueeNow = false;
            ZoneNow = false;
            
            // The title starts in the unselected look, a gray background with a white 1-pixel
            // border, as CheckSelected paints it.
            label_title.Content = zoneName;
            label_title.Background = m_unselectedBrush;
            label_title.BorderThickness = new Thickness(1.0);
            label_title.BorderBrush = Brushes.White;
        }

        public delegate void UpdateZonePositionDelegate(ZonePreviewer zone);

        public delegate void CloseItemPreviewingDelegate();

        public delegate void CloseZonePreviewingDelegate();

        public delegate void UpdateSplitterWithArrowDelegate(string zoneName);

        public delegate void UpdatePlaylistPanelDelegate(ZonePreviewer zone);

        public delegate void UpdateLayoutPanelDelegate(ZonePreviewer zone);

        /// <summary>
        /// Raised through the dispatcher by the item worker once an item preview has run its length
        /// and the item's thumbnail has been shown.
        /// </summary>
        public event CloseItemPreviewingDelegate CloseItemPreviewing = null;

        /// <summary>
        /// Raised through the dispatcher by the playlist worker when a JustOnce preview has covered
        /// one full pass, after the logo is shown.
        /// </summary>
        public event CloseZonePreviewingDelegate CloseZonePreviewing = null;

        /// <summary>
        /// Raised by ClickMyself, in layout mode only, with this zone's name.
        /// </summary>
        public event UpdateSplitterWithArrowDelegate UpdateSplitterWithArrow = null;

        /// <summary>
        /// UpdatePlaylistPanel and UpdateLayoutPanel are raised at the end of ClickMyself, after
        /// both previews have stopped, with this zone as the argument.
        /// </summary>
        public event UpdatePlaylistPanelDelegate UpdatePlaylistPanel = null;

        public event UpdateLayoutPanelDelegate UpdateLayoutPanel = null;
        
        /// <summary>
        /// Raised only by UpdateZonePositionMyself.
        /// </summary>
        public event UpdateZonePositionDelegate UpdateZonePosition = null;

        public delegate void MoveDelegate(ZonePreviewer zone);

        public event MoveDelegate Move = null;

        public delegate void ResetAllZonesDelegate();

        /// <summary>
        /// Raised first in ClickMyself. The zone then applies its own selected look, so that look
        /// overrides whatever the handler did to this zone.
        /// </summary>
        public event ResetAllZonesDelegate ResetAllZones = null;

        /// <summary>
        /// The workers invoke this through Dispatcher.Invoke with an array holding the item and a
        /// seek position of zero.
        /// </summary>
        public delegate void PlayEventHandler(MeterialItem item, double seekPosition);

        public PlayEventHandler PlayEvent { get; set; }

        public delegate void ShowLogoEventEventHandler();

        public ShowLogoEventEventHandler ShowLogoEvent { get; set; }

        public delegate void ShowMediaThumbnailEventHandler(string filePath, double angle);

        /// <summary>
        /// Unlike PlayEvent and ShowLogoEvent, the two thumbnail delegates are public fields.
        /// MonitorItem uses them to change the screen from its thread.
        /// </summary>
        public ShowMediaThumbnailEventHandler ShowMediaThumbnailEvent = null;

        public delegate void ShowMarqueeThumbnailEventHandler(string variables);

        public ShowMarqueeThumbnailEventHandler ShowMarqueeThumbnailEvent = null;

        public delegate void ResetListBoxDelegate();

        /// <summary>
        /// Raised by a click or by LoadClick in playlist mode, between the two ClickMyself calls.
        /// </summary>
        public event ResetListBoxDelegate ResetListBox = null;

        public string ID { get; set; }

        public string ZoneName { get; set; }
        
        public int Left_PT { get; set; }

        public int Top_PT { get; set; }

        /// <summary>
        /// Width_PT and Height_PT are percentages of PreviewWidth and PreviewHeight.
        /// GetMarqueeDuration turns them into the zone's size in preview pixels.
        /// </summary>
        public int Width_PT { get; set; }

        public int Height_PT { get; set; }

        /// <summary>
        /// When true, every video in this zone plays muted, whatever the item's own setting is.
        /// </summary>
        public bool IsMute { get; set; }

        public bool IsStretched { get; set; }

        /// <summary>
        /// ClickMyself sets this to true and Reset sets it to false. CheckSelected paints the zone
        /// from it.
        /// </summary>
        private bool IsSelected { get; set; }

        private bool LogoNow { get; set; }

        private bool MediaNow { get; set; }

        private bool MarqueeNow { get; set; }
        
        private bool ZoneNow { get; set; }

        /// <summary>
        /// The item that MonitorItem plays. PreviewItem replaces it on every call, even while a
        /// preview is running.
        /// </summary>
        public MeterialItem SelectedItem { get; set; }
        
        /// <summary>
        /// Index into m_validList of the slot that CheckPlaylist is timing. It is reset to 0 on
        /// start, at the end of a JustOnce pass and on stop.
        /// </summary>
        private int CurrentIndex { get; set; }

        /// <summary>
        /// The item that CheckPlaylist last sent to Play. Null means nothing has been played since
        /// start or stop, so the next slot's item is played without comparing IDs.
        /// </summary>
        private MeterialItem CurrentItem { get; set; }
        
        /// <summary>
        /// When set, the playlist stops after one full pass, and the play methods leave the focus
        /// rectangle's stroke as it is.
        /// </summary>
        private bool JustOnce { get; set; }

        /// <summary>
        /// The UI thread writes this and the playlist worker reads it as its loop condition.
        /// Clearing it ends the worker within about one 500 ms poll.
        /// </summary>
        public bool IsZonePreviewing { get; set; }

        /// <summary>
        /// Plays the same role for the item worker, which polls once a second.
        /// </summary>
        public bool IsItemPreviewing { get; set; }

        /// <summary>
        /// The area that the _PT percentages are taken of. Together with RealWidth, it also scales
        /// marquee fonts.
        /// </summary>
        public double PreviewWidth { get; set; }

        public double PreviewHeight { get; set; }

        /// <summary>
        /// The width that marquee font sizes are given for. GetMarqueeVariables scales them by
        /// PreviewWidth / RealWidth, so this must not be zero.
        /// </summary>
        public double RealWidth { get; set; }
        
        /// <summary>
        /// Changes how clicks behave. Layout mode raises UpdateSplitterWithArrow and skips
        /// ResetListBox and the z-index change, and thumbnails then keep the focus stroke.
        /// </summary>
        public bool IsLayoutMode { get; set; }

        /// <summary>
        /// Filled by reference by the database call in UpdateMeterialList, with the playlist rows
        /// for this zone's ID.
        /// </summary>
        private List<PlaylistItem> m_playlist = new List<PlaylistItem>();

        /// <summary>
        /// One material for each non-null playlist row, in playlist order. An entry is null when
        /// the database lookup leaves it null.
        /// </summary>
        private List<MeterialItem> m_meterialList = new List<MeterialItem>();

        /// <summary>
        /// The playable subset that the playlist worker iterates. It is rebuilt only when a preview
        /// starts, so reloading m_meterialList during a preview does not change what plays.
        /// </summary>
        private List<MeterialItem> m_validList = new List<MeterialItem>();

        Brush m_selectedBrush;

        Brush m_unselectedBrush;

        /// <summary>
        /// Last-in, first-out record of shown content, used by Save, AddLogoState and Recover.
        /// </summary>
        private Stack<State> m_stateStack = new Stack<State>();

        /// <summary>
        /// Start and end of the single-item preview. The end is fixed once, when MonitorItem
        /// starts.
        /// </summary>
        DateTime ItemStartTime;

        DateTime ItemEndTime;

        /// <summary>
        /// Start of the current playlist slot. It advances by whole item lengths, not to the
        /// current clock.
        /// </summary>
        DateTime CurrentTime;

        /// <summary>
        /// End of the current slot: CurrentTime plus the item's TotalLength in seconds.
        /// </summary>
        DateTime ExpiredTime;

        /// <summary>
        /// End of one full pass through m_validList, which JustOnce compares against.
        /// </summary>
        DateTime OnceFinalTime;

        /// <summary>
        /// Worker running MonitorPlaylist. StopPreviewPlaylist joins it and drops the reference.
        /// </summary>
        Thread m_zoneThread;

        /// <summary>
        /// Worker running MonitorItem. StopPreviewItem joins it and drops the reference.
        /// </summary>
        Thread m_itemThread;
               
        /// <summary>
        /// Switches the zone to the media element and starts the file. The visibility changes
        /// happen before the file check, so a missing file leaves the media element shown with its
        /// Source unchanged.
        /// </summary>
        private void PlayVideo(string filePath, bool isMute)
        {
            image_logo.Visibility = Visibility.Collapsed;
            // During a JustOnce preview the focus rectangle keeps its current stroke; otherwise it
            // turns gray.
            if (!JustOnce) rectangle_focus.Stroke = m_unselectedBrush;
            marqueePreviewer_zone.Visibility = Visibility.Collapsed;
            image_zone.Visibility = Visibility.Collapsed;
            mediaElement_zone.Visibility = Visibility.Visible;
            image_thumbnail.Visibility = Visibility.Collapsed;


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

            // The zone's IsMute overrides the argument: a muted zone always plays silent, and an
            // unmuted zone follows isMute.
            if (!IsMute)
            {
                mediaElement_zone.IsMuted = isMute;
            }
            else
            {
                mediaElement_zone.IsMuted = true;
            }
            // The file path that Play builds from FolderPath and Name is rooted, so it is not
            // taken as relative.
            mediaElement_zone.Source = new Uri(filePath, UriKind.RelativeOrAbsolute);
            // UpdateLayout runs a layout pass now, so the visibility changes above take effect
            // before this returns.
            mediaElement_zone.Play();
            mediaElement_zone.UpdateLayout();
        }

        /// <summary>
        /// Shows a still image rotated by angle degrees. A missing file leaves image_zone visible
        /// with its old source.
        /// </summary>
        public void PlayImage(string filePath, int angle)
        {
            image_logo.Visibility = Visibility.Collapsed;
            if (!JustOnce) rectangle_focus.Stroke = m_unselectedBrush;
            marqueePreviewer_zone.Visibility = Visibility.Collapsed;
            mediaElement_zone.Visibility = Visibility.Collapsed;
            image_zone.Visibility = Visibility.Visible;
            image_thumbnail.Visibility = Visibility.Collapsed;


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

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad reads the whole image into memory at EndInit, so the file is not held open
            // after this returns.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            // The Uri(string) constructor needs an absolute path and throws UriFormatException for
            // a relative one.
            bitmapImage.UriSource = new Uri(filePath);
            bitmapImage.EndInit();

            TransformedBitmap tb = new TransformedBitmap();
            // TransformedBitmap accepts only right-angle rotations. An angle of 90 turns a
            // 1920x1080 bitmap into 1080x1920 before the stretch is applied.
            RotateTransform transform = new RotateTransform(angle);
            tb.BeginInit();
            tb.Source = bitmapImage;
            tb.Transform = transform;
            tb.EndInit();

            image_zone.Source = tb;
            image_zone.UpdateLayout();
        }

        /// <summary>
        /// Shows the marquee element and starts it with the '&amp;'-joined settings string from
        /// GetMarqueeVariables.
        /// </summary>
        public void PlayMarquee(string variables)
        {
            image_logo.Visibility = Visibility.Collapsed;
            if (!JustOnce) rectangle_focus.Stroke = m_unselectedBrush;
            marqueePreviewer_zone.Visibility = Visibility.Visible;
            mediaElement_zone.Visibility = Visibility.Collapsed;
            image_zone.Visibility = Visibility.Collapsed;
            image_thumbnail.Visibility = Visibility.Collapsed;
            marqueePreviewer_zone.Play(variables);
            marqueePreviewer_zone.UpdateLayout();
        }

        /// <summary>
        /// Dispatches on item.Type. Video and image build the file path from FolderPath and Name
        /// joined with a backslash, marquee builds a settings string, and any other type changes
        /// nothing on screen.
        /// </summary>
        private void Play(MeterialItem item, double seekPosition)
        {
            switch (item.Type)
            {
                case "video":
                    string filePath = item.FolderPath + "\\" + item.Name;
                    // With the zone muted the item's setting is ignored; otherwise the item's
                    // IsMute decides.
                    if (IsMute)
                    {
                        PlayVideo(filePath, true);
                    }
                    else
                    {
                        PlayVideo(filePath, item.IsMute);
                    }
                    break;
                case "image":
                    string filePath2 = item.FolderPath + "\\" + item.Name;
                    PlayImage(filePath2, item.Angle);
                    break;
                case "marquee":
                    PlayMarquee(GetMarqueeVariables(item));
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Builds eleven '&amp;'-separated fields: foreground, background, direction, font family,
        /// font size, bold, italic, strike-through, underline, speed and text, with flags written
        /// as 1 or 0. The text is Base64 of its UTF-8 bytes, and the Base64 alphabet has no
        /// '&amp;', so text containing '&amp;' cannot add fields.
        /// </summary>
        private string GetMarqueeVariables(MeterialItem meterialItem)
        {
            // Scales the font to preview size and rounds half up by adding 0.5 before truncating.
            // FontSize 48 with PreviewWidth 480 and RealWidth 1920 gives 12.0 + 0.5, which is 12;
            // FontSize 50 gives 12.5 + 0.5, which is 13.
            int fontSize = (int)((meterialItem.FontSize * PreviewWidth / RealWidth) + 0.5);
            StringBuilder variables = new StringBuilder();
            variables.Append(meterialItem.Foreground);
            variables.Append("&");
            variables.Append(meterialItem.Background);
            variables.Append("&");
            variables.Append(meterialItem.Direction.ToString());
            variables.Append("&");
            variables.Append(meterialItem.FontFamily);
            variables.Append("&");
            variables.Append(fontSize.ToString());
            variables.Append("&");
            variables.Append(meterialItem.IsBold ? "1" : "0");
            variables.Append("&");
            variables.Append(meterialItem.IsItalic ? "1" : "0");
            variables.Append("&");
            variables.Append(meterialItem.IsStrikeThrough ? "1" : "0");
            variables.Append("&");
            variables.Append(meterialItem.IsUnderline ? "1" : "0");
            variables.Append("&");
            variables.Append(meterialItem.Speed.ToString());
            variables.Append("&");
            variables.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(meterialItem.MarqueeText)));

            return variables.ToString();
        }

        /// <summary>
        /// Converts the zone's percentage size into preview pixels before asking the marquee
        /// element for a duration. PreviewWidth 800 with Width_PT 25 gives a width of 200.
        /// </summary>
        public int GetMarqueeDuration(string variables)
        {
            double actualWidth = PreviewWidth * Width_PT / 100.0;
            double actualHeight = PreviewHeight * Height_PT / 100.0;
            return marqueePreviewer_zone.GetDuration(variables, actualWidth, actualHeight);
        }

        /// <summary>
        /// Shows a rotated still in its own element, loaded the same way as in PlayImage. Unlike
        /// the play methods, it keeps the focus stroke in layout mode rather than during JustOnce.
        /// </summary>
        public void ShowMediaThumbnail(string filePath, double angle)
        {
            image_logo.Visibility = Visibility.Collapsed;
            if (!IsLayoutMode) rectangle_focus.Stroke = m_unselectedBrush;
            marqueePreviewer_zone.Visibility = Visibility.Collapsed;
            mediaElement_zone.Visibility = Visibility.Collapsed;
            image_zone.Visibility = Visibility.Collapsed;
            image_thumbnail.Visibility = Visibility.Visible;

            if (!File.Exists(filePath)) return;

            if (IsStretched)
            {
                image_thumbnail.Stretch = Stretch.Fill;
            }
            else
            {
                image_thumbnail.Stretch = Stretch.Uniform;
            }

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.UriSource = new Uri(filePath);
            bitmapImage.EndInit();

            TransformedBitmap tb = new TransformedBitmap();
            RotateTransform transform = new RotateTransform(angle);
            tb.BeginInit();
            tb.Source = bitmapImage;
            tb.Transform = transform;
            tb.EndInit();

            image_thumbnail.Source = tb;
            image_thumbnail.UpdateLayout();
        }

        /// <summary>
        /// Shows the marquee element in its still thumbnail form rather than running it.
        /// </summary>
        public void ShowMarqueeThumbnail(string variables)
        {
            image_logo.Visibility = Visibility.Collapsed;
            if (!IsLayoutMode) rectangle_focus.Stroke = m_unselectedBrush;
            marqueePreviewer_zone.Visibility = Visibility.Visible;
            mediaElement_zone.Visibility = Visibility.Collapsed;
            image_zone.Visibility = Visibility.Collapsed;
            image_thumbnail.Visibility = Visibility.Collapsed;
            marqueePreviewer_zone.ShowThumbnail(variables);
            marqueePreviewer_zone.UpdateLayout();
        }
               
        /// <summary>
        /// Repaints the focus rectangle and title from IsSelected. Selected is red with no title
        /// border; unselected is gray with a white 1-pixel border.
        /// </summary>
        public void CheckSelected()
        {
            if (IsSelected)
            {
                rectangle_focus.Stroke = m_selectedBrush;
                label_title.Background = m_selectedBrush;
                label_title.BorderThickness = new Thickness(0.0);
            }
            else
            {
                rectangle_focus.Stroke = m_unselectedBrush;
                label_title.Background = m_unselectedBrush;
                label_title.BorderThickness = new Thickness(1.0);
                label_title.BorderBrush = Brushes.White;
            }
        }

        /// <summary>
        /// Shows the logo and empties every other content element, clearing the image sources and
        /// stopping the marquee. The workers call it before each Play, so no earlier content stays
        /// on screen.
        /// </summary>
        public void ShowLogo()
        {
            if (IsStretched)
            {
                image_logo.Stretch = Stretch.Fill;
            }
            else
            {
                image_logo.Stretch = Stretch.Uniform;
            }

            image_logo.Visibility = Visibility.Visible;

            image_zone.Visibility = Visibility.Collapsed;
            image_zone.Source = null;
            image_zone.UpdateLayout();

            mediaElement_zone.Visibility = Visibility.Collapsed;
            // Stop, Close and a null Source together release the current media. Each later
            // PlayVideo sets a fresh Source.
            mediaElement_zone.Stop();
            mediaElement_zone.Close();
            mediaElement_zone.Source = null;
            mediaElement_zone.UpdateLayout();

            marqueePreviewer_zone.Visibility = Visibility.Collapsed;
            marqueePreviewer_zone.Stop();
            marqueePreviewer_zone.UpdateLayout();

            image_thumbnail.Visibility = Visibility.Collapsed;
            image_thumbnail.Source = null;
            image_thumbnail.UpdateLayout();
        }

        /// <summary>
        /// Only shows the mute icon. IsMute and playback volume are unchanged, and HideMute works
        /// the same way.
        /// </summary>
        public void ShowMute()
        {
            image_mute.Visibility = Visibility.Visible;
        }

        public void HideMute()
        {
            image_mute.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A click selects the zone. In playlist mode the ResetListBox subscriber then runs and the
        /// zone is selected again, so the panel-update events fire once more after the list box
        /// reset.
        /// </summary>
        private void zonePlayer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClickMyself();
            if (!IsLayoutMode)
            {
                if (ResetListBox != null)
                {
                    ResetListBox();
                }

                ClickMyself();
            }
        }

        /// <summary>
        /// Runs the same sequence as a mouse click, so code can select the zone as if it were
        /// clicked.
        /// </summary>
        public void LoadClick()
        {
            ClickMyself();
            if (!IsLayoutMode)
            {
                if (ResetListBox != null)
                {
                    ResetListBox();
                }

                ClickMyself();
            }
        }
        
        /// <summary>
        /// Selects this zone: it resets all zones through the owner, marks this one selected, stops
        /// any running item or playlist preview, and then asks the owner to refresh the playlist
        /// and layout panels. The stops block until the workers end, so no worker is still changing
        /// the screen when the panels refresh.
        /// </summary>
        public void ClickMyself()
        {
            if (ResetAllZones != null)
            {
                ResetAllZones();
            }

            if (!IsLayoutMode)
            {
                // A z-index of 35 within the parent panel puts the zone in front of siblings with
                // lower values.
                Panel.SetZIndex(this, 35);
            }
            else
            {
                if (UpdateSplitterWithArrow != null)
                {
                    UpdateSplitterWithArrow(ZoneName);
                }
            }

            IsSelected = true;

            if (!IsLayoutMode)
            {
                CheckSelected();
            }
            else
            {
                if (IsSelected)
                {
                    rectangle_focus.Stroke = m_selectedBrush;
                    label_title.Background = m_selectedBrush;
                    label_title.BorderThickness = new Thickness(0.0);
                }
                else
                {
                    rectangle_focus.Stroke = m_unselectedBrush;
                    label_title.Background = m_unselectedBrush;
                    label_title.BorderThickness = new Thickness(1.0);
                    label_title.BorderBrush = Brushes.White;
                }
            }
            
            // Each stop does nothing when its flag is already false, for example after a preview
            // ended on its own.
            StopPreviewItem();
            
            StopPreviewPlaylist();

            if (UpdatePlaylistPanel != null)
            {
                UpdatePlaylistPanel(this);
            }

            if (UpdateLayoutPanel != null)
            {
                UpdateLayoutPanel(this);
            }
        }

        /// <summary>
        /// Asks the owner to refresh the layout panel without selecting the zone or stopping
        /// previews.
        /// </summary>
        public void UpdateZoneMyself()
        {
            if (UpdateLayoutPanel != null)
            {
                UpdateLayoutPanel(this);
            }
        }

        public void UpdateZonePositionMyself()
        {
            if (UpdateZonePosition != null)
            {
                UpdateZonePosition(this);
            }
        }

        /// <summary>
        /// Reapplies IsStretched to the logo after it has changed. The other elements pick the
        /// value up when they next show content.
        /// </summary>
        public void UpdateLogoMyself()
        {
            if (IsStretched)
            {
                image_logo.Stretch = Stretch.Fill;
            }
            else
            {
                image_logo.Stretch = Stretch.Uniform;
            }
        }

        /// <summary>
        /// Does the same for the thumbnail element, which otherwise keeps its stretch until the
        /// next ShowMediaThumbnail.
        /// </summary>
        public void UpdateThumbnailMyself()
        {
            if (IsStretched)
            {
                image_thumbnail.Stretch = Stretch.Fill;
            }
            else
            {
                image_thumbnail.Stretch = Stretch.Uniform;
            }
        }

        /// <summary>
        /// Has the marquee element recompute its margins and lays it out straight away.
        /// </summary>
        public void UpdateMarqueeMyself()
        {
            marqueePreviewer_zone.UpdateMargin();
            marqueePreviewer_zone.UpdateLayout();
        }

        /// <summary>
        /// Clears the selection and paints the unselected look. It does not stop previews or change
        /// the z-index.
        /// </summary>
        public void Reset()
        {
            IsSelected = false;
            rectangle_focus.Stroke = m_unselectedBrush;
            label_title.Background = m_unselectedBrush;
            label_title.BorderThickness = new Thickness(1.0);
            label_title.BorderBrush = Brushes.White;
        }

        /// <summary>
        /// Grays only the focus rectangle, leaving the title and IsSelected as they are.
        /// </summary>
        public void ClearBorder()
        {
            rectangle_focus.Stroke = m_unselectedBrush;
        }

        /// <summary>
        /// Gives the title the selected look while the focus rectangle stays gray. IsSelected is
        /// not changed.
        /// </summary>
        public void FocusTitle()
        {
            rectangle_focus.Stroke = m_unselectedBrush;
            label_title.Background = m_selectedBrush;
            label_title.BorderThickness = new Thickness(0.0);
        }

        /// <summary>
        /// Starts a timed preview of one item on a new thread unless one is already running. In
        /// that case only SelectedItem changes, and the running loop reads it on its next pass.
        /// </summary>
        public void PreviewItem(MeterialItem item)
        {
            SelectedItem = item;

            if (!IsItemPreviewing)
            {
                IsItemPreviewing = true;

                // Clearing IsPlaying makes the first pass of MonitorItem play the item.
                SelectedItem.IsPlaying = false;

                m_itemThread = new Thread(new ThreadStart(MonitorItem));
                m_itemThread.Start();
            }
        }

        /// <summary>
        /// Worker loop that plays the item once while it is before the end time, polling once a
        /// second, then shows the item's thumbnail, ends the preview and notifies the owner. For a
        /// TotalLength of 10, the item plays at once and the thumbnail replaces it at the first
        /// poll at or after 10 seconds, between 10 and about 11 seconds in.
        /// </summary>
        private void MonitorItem()
        {
            ItemStartTime = DateTime.Now;
            ItemEndTime = ItemStartTime.AddSeconds(SelectedItem.TotalLength);

            while (IsItemPreviewing)
            {
                TimeSpan ts = DateTime.Now.Subtract(ItemEndTime);

                // A negative difference means the end time is still ahead.
                if (ts.TotalSeconds < 0)
                {
                    if (!SelectedItem.IsPlaying)
                    {
                        SelectedItem.IsPlaying = true;

                        object[] args = new object[2];
                        args[0] = SelectedItem;
                        args[1] = 0;

                        // On the worker thread this branch is always taken. The direct call only
                        // covers running the loop on the UI thread itself.
                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(PlayEvent, args);
                        }
                        else
                        {
                            Play(SelectedItem, 0.0);
                        }
                    }
                }
                else
                {
                    // At the end, a marquee shows its still form, and any other type shows its
                    // thumbnail file with the item's rotation.
                    if (SelectedItem.Type == "marquee")
                    {
                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(ShowMarqueeThumbnailEvent, GetMarqueeVariables(SelectedItem));
                        }
                        else
                        {
                            ShowMarqueeThumbnail(GetMarqueeVariables(SelectedItem));
                        }
                    }
                    else
                    {
                        object[] args = new object[2];
                        args[0] = SelectedItem.Thumbnail;
                        args[1] = SelectedItem.Angle;

                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(ShowMediaThumbnailEvent, args);
                        }
                        else
                        {
                            ShowMediaThumbnail(SelectedItem.Thumbnail, SelectedItem.Angle);
                        }
                    }

                    // The flag is cleared before the owner is notified, and then the thread
                    // ends: the owner's stop then has no thread to wait for, as in the zone loop.
                    IsItemPreviewing = false;

                    if (this.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        this.Dispatcher.Invoke(CloseItemPreviewing);
                    }
                    else
                    {
                        CloseItemPreviewing();
                    }

                    return;
                }

                Thread.Sleep(1000);
            }
        }

        public void StopPreviewItem()
        {
            if (IsItemPreviewing)
            {
                IsItemPreviewing = false;

                // The cleared flag ends the worker's loop, and Join waits until it has ended
                // before the reference is dropped. A new PreviewItem therefore never overlaps an
                // old thread. The wait keeps running the dispatcher, where the worker may be
                // waiting in Dispatcher.Invoke.
                JoinWithDispatcher(m_itemThread);
                m_itemThread = null;
            }
        }
            
        /// <summary>
        /// Reloads the zone's materials and, if no playlist preview is running, starts one on a new
        /// worker from index 0 at the current time. Calling it while a preview runs only updates
        /// JustOnce and the material list.
        /// </summary>
        public void PreviewPlaylist(bool justOnce)
        {
            JustOnce = justOnce;
            
            UpdateMeterialList();

            if (!IsZonePreviewing)
            {
                CurrentIndex = 0;
                CurrentTime = DateTime.Now;
                IsZonePreviewing = true;
                // The valid list is built here on the UI thread before the worker starts, so the
                // worker begins with a finished list.
                UpdateValidList();
               
                m_zoneThread = new Thread(new ThreadStart(MonitorPlaylist));
                m_zoneThread.Start();
            }
        }

        /// <summary>
        /// Rebuilds m_meterialList from this zone's playlist rows by ClipID. Marquee rows are
        /// looked up as marquees and every other type as media. Null rows are skipped, but a null
        /// lookup result is still added and filtered out later by UpdateValidList.
        /// </summary>
        private void UpdateMeterialList()
        {
            DSLiteDatabaseAPI.GetPlaylistByZoneID(ID, ref m_playlist);

            m_meterialList.Clear();

            for (int i = 0; i < m_playlist.Count; i++)
            {
                PlaylistItem item = m_playlist[i];

                if (item != null)
                {
                    if (item.Type == "marquee")
                    {
                        MeterialItem meterialItem = null;
                        DSLiteDatabaseAPI.GetMarquee(item.ClipID, "", ref meterialItem);
                        m_meterialList.Add(meterialItem);
                    }
                    else
                    {
                        MeterialItem meterialItem = null;
                        DSLiteDatabaseAPI.GetMedia(item.ClipID, "", ref meterialItem);
                        m_meterialList.Add(meterialItem);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only materials that can be timed and played. A marquee needs a nonzero
        /// TotalLength. A media file must exist, be non-empty, match the recorded nonzero FileSize
        /// and have a nonzero TotalLength, so a file of 524288 bytes recorded as 1048576 is
        /// skipped.
        /// </summary>
        private void UpdateValidList()
        {
            m_validList.Clear();

            for (int i = 0; i < m_meterialList.Count; i++)
            {
                MeterialItem meterialItem = m_meterialList[i];

                if (meterialItem != null)
                {
                    if (meterialItem.Type == "marquee")
                    {
                        if (meterialItem.TotalLength != 0.0)
                        {
                            // Clearing IsPlaying lets Loop play a kept item on its first pass.
                            meterialItem.IsPlaying = false;
                            m_validList.Add(meterialItem);
                        }
                    }
                    else
                    {
                        string filePath = meterialItem.FolderPath + "\\" + meterialItem.Name;
                        FileInfo info = new FileInfo(filePath);

                        if (info.Exists && info.Length != 0 && meterialItem.FileSize != 0 && info.Length == meterialItem.FileSize && meterialItem.TotalLength != 0.0)
                        {
                            meterialItem.IsPlaying = false;
                            m_validList.Add(meterialItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Worker loop that first fixes the end of one full pass, then every 500 ms hands the valid
        /// list to Loop for a single item or to CheckPlaylist for several. With lengths of 10, 5
        /// and 20 seconds, OnceFinalTime is the start plus 35 seconds.
        /// </summary>
        private void MonitorPlaylist()
        {
            if (m_validList.Count == 1)
            {
                MeterialItem item = m_validList[0];
                OnceFinalTime = CurrentTime.AddSeconds(item.TotalLength);
            }
            else
            {
                double count = 0.0;

                for (int i = 0; i < m_validList.Count; i++)
                {
                    MeterialItem item = m_validList[i];
                    count += item.TotalLength;
                }

                OnceFinalTime = CurrentTime.AddSeconds(count);
            }

            while (IsZonePreviewing)
            {
                // An empty list never plays anything and never ends by itself, even with JustOnce.
                // Only StopPreviewPlaylist ends it.
                if (m_validList.Count == 0)
                {
                    Thread.Sleep(500);
                }
                else if (m_validList.Count == 1)
                {
                    Loop();
                    Thread.Sleep(500);
                }
                else
                {
                    CheckPlaylist();
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Times a one-item playlist: the item plays once per slot of TotalLength seconds, and at
        /// each slot end IsPlaying is cleared so the next pass replays it. With JustOnce and a
        /// 10-second item started at T, the first poll after T+10 sets CurrentTime to T+10, which
        /// equals OnceFinalTime, so the preview stops.
        /// </summary>
        private void Loop()
        {
            MeterialItem item = m_validList[0];
            ExpiredTime = CurrentTime.AddSeconds(item.TotalLength);
            TimeSpan ts = DateTime.Now.Subtract(ExpiredTime);

            if (ts.TotalSeconds < 0)
            {
                if (!item.IsPlaying)
                {
                    // ShowLogo first stops and clears the previous content, then Play shows the
                    // item.
                    if (this.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        this.Dispatcher.Invoke(ShowLogoEvent);
                    }
                    else
                    {
                        ShowLogo();
                    }

                    object[] args = new object[2];
                    args[0] = item;
                    args[1] = 0;

                    if (this.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        this.Dispatcher.Invoke(PlayEvent, args);
                    }
                    else
                    {
                        Play(item, 0.0);
                    }

                    item.IsPlaying = true;
                }
            }
            else
            {
                // Moving to ExpiredTime rather than the current clock keeps slots on a fixed
                // schedule, whatever the polling delay.
                CurrentTime = ExpiredTime;
                item.IsPlaying = false;

                if (JustOnce)
                {
                    if (CurrentTime.Subtract(OnceFinalTime).TotalSeconds >= 0)
                    {
                        item.IsPlaying = false;
                        IsZonePreviewing = false;

                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(ShowLogoEvent);
                        }
                        else
                        {
                            ShowLogo();
                        }

                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(CloseZonePreviewing);
                        }
                        else
                        {
                            CloseZonePreviewing();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Times a playlist of two or more items in order, wrapping to the first. The item at
        /// CurrentIndex is played when its slot begins and replaced when the slot ends. With
        /// lengths of 10, 5 and 20 from T, slots end at T+10, T+15 and T+35, and a JustOnce preview
        /// stops at the poll after T+35.
        /// </summary>
        private void CheckPlaylist()
        {
            MeterialItem item = m_validList[CurrentIndex];
            ExpiredTime = CurrentTime.AddSeconds(item.TotalLength);
            TimeSpan ts = DateTime.Now.Subtract(ExpiredTime);

            if (ts.TotalSeconds < 0)
            {
                // After a start or stop nothing is tracked yet, so the slot's item is played
                // without comparing IDs.
                if (CurrentItem == null)
                {
                    if (this.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        this.Dispatcher.Invoke(ShowLogoEvent);
                    }
                    else
                    {
                        ShowLogo();
                    }

                    object[] args = new object[2];
                    args[0] = item;
                    args[1] = 0;

                    if (this.Dispatcher.Thread != Thread.CurrentThread)
                    {
                        this.Dispatcher.Invoke(PlayEvent, args);
                    }
                    else
                    {
                        Play(item, 0.0);
                    }

                    CurrentItem = item;
                }
                else
                {
                    // Items are compared by ID, so consecutive slots holding the same material do
                    // not restart it.
                    if (CurrentItem.ID != item.ID)
                    {
                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(ShowLogoEvent);
                        }
                        else
                        {
                            ShowLogo();
                        }

                        object[] args = new object[2];
                        args[0] = item;
                        args[1] = 0;

                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(PlayEvent, args);
                        }
                        else
                        {
                            Play(item, 0.0);
                        }

                        CurrentItem = item;
                    }
                }
            }
            else
            {
                CurrentTime = ExpiredTime;
                // Each slot end advances exactly one index; with 3 items, index 2 wraps to 0.
                CurrentIndex = (CurrentIndex + 1) % m_validList.Count;

                if (JustOnce)
                {
                    if (CurrentTime.Subtract(OnceFinalTime).TotalSeconds >= 0)
                    {
                        CurrentIndex = 0;
                        CurrentItem = null;
                        IsZonePreviewing = false;

                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(ShowLogoEvent);
                        }
                        else
                        {
                            ShowLogo();
                        }

                        if (this.Dispatcher.Thread != Thread.CurrentThread)
                        {
                            this.Dispatcher.Invoke(CloseZonePreviewing);
                        }
                        else
                        {
                            CloseZonePreviewing();
                        }
                    }
                }
            }
        }
               
        /// <summary>
        /// Waits for a worker on the UI thread without blocking the dispatcher. After each 50 ms
        /// timeout, an empty Background-priority Invoke first processes queued higher-priority
        /// work, such as a worker's pending Invoke, so that worker can finish its call and reach
        /// its loop check.
        /// </summary>
        private void JoinWithDispatcher(Thread thread)
        {
            while (!thread.Join(50))
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { }));
            }
        }

        /// <summary>
        /// Clears the flag, waits for the worker to leave its loop, then resets the index and
        /// CurrentItem so a later start plays from the first item. Resetting after the join means
        /// the worker can no longer overwrite them.
        /// </summary>
        public void StopPreviewPlaylist()
        {
            if (IsZonePreviewing)
            {
                IsZonePreviewing = false;

                JoinWithDispatcher(m_zoneThread);
                m_zoneThread = null;

                CurrentIndex = 0;
                CurrentItem = null;
            }
        }

        /// <summary>
        /// Pushes one State for each of the logo, thumbnail and marquee elements that is visible,
        /// so it can push none, one or several. A running video or an image in image_zone is not
        /// recorded. The thumbnail state keeps a reference to the current image source, and the
        /// marquee state keeps its settings string.
        /// </summary>
        public void Save()
        {
            if (image_logo.Visibility == Visibility.Visible)
            {
                State s = new State(true, false, false, false);
                m_stateStack.Push(s);
            }

            if (image_thumbnail.Visibility == Visibility.Visible)
            {
                State s = new State(false, true, false, false);
                s.Thumbnail.Source = image_thumbnail.Source;
                m_stateStack.Push(s);
            }

            if (marqueePreviewer_zone.Visibility == Visibility.Visible)
            {
                State s = new State(false, false, true, false);
                s.MarqueeVariables = marqueePreviewer_zone.Variables;
                m_stateStack.Push(s);
            }
        }

        /// <summary>
        /// Pops the last State and reapplies each kind of content it marks. Stack.Pop throws
        /// InvalidOperationException when the stack is empty, so each Recover needs an earlier push
        /// from Save or AddLogoState.
        /// </summary>
        public void Recover()
        {
            State s = m_stateStack.Pop();

            if (s.LogoNow)
            {
                ShowLogo();
            }

            if (s.MediaNow)
            {
                // The image source saved by Save is reused as it is, without reloading the file.
                image_thumbnail.Source = s.Thumbnail.Source;
                image_thumbnail.Visibility = Visibility.Visible;
                image_logo.Visibility = Visibility.Collapsed;
                marqueePreviewer_zone.Visibility = Visibility.Collapsed;
            }

            if (s.MarqueeNow)
            {
                marqueePreviewer_zone.ShowThumbnail(s.MarqueeVariables);
                marqueePreviewer_zone.Visibility = Visibility.Visible;
                image_logo.Visibility = Visibility.Collapsed;
                image_thumbnail.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Pushes a logo state whatever is shown, so the next Recover shows the logo.
        /// </summary>
        public void AddLogoState()
        {
            State s = new State(true, false, false, false);
            m_stateStack.Push(s);
        }
    }
}
