using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Bindings;
using Misc;
using SQLite;
using Utility;

namespace DS_Lite_WPF
{
    /// <summary>
    /// The part of the screen page that holds its state: its fields, its start, the zone
    /// previewers it creates, the handlers of its header and the layout of its controls.
    /// </summary>
    public partial class ScreenPage : Page
    {
        #region State

        /// <summary>
        /// The zones of the three-zone templates, by their place in m_zoneList.
        /// </summary>
        private enum TemplateZoneID
        {
            A = 0,
            B = 1,
            C = 2
        }

        public Logger CurrentLogger { get; set; }
        public string DBPath { get; set; }
        public string CurrentLang { get; set; }
        /// <summary>
        /// Whether the window is at its normal size rather than full screen; the maximize image
        /// follows it.
        /// </summary>
        public bool IsNormal
        {
            get { return m_isNormal; }
            set
            {
                m_isNormal = value;
                // The image shows the state a click moves to: full screen while normal, normal
                // while maximized.
                image_screen_maximize.Source = Picture(m_isNormal ? "btn-fullscreen-n.png" : "btn-normalscreen-n.png");
            }
        }
        public string AppName { get; set; }

        private ScreenItem PrimaryScreen { get; set; }
        private ScreenItem ExtendScreen { get; set; }
        private Playback PrimaryPlayback { get; set; }
        private Playback ExtendPlayback { get; set; }
        private Process PrimaryProcess { get; set; }
        private Process ExtendProcess { get; set; }
        /// <summary>
        /// Which of the two player copies (_0 or _1) plays each screen; a reset switches copies.
        /// </summary>
        private int PrimaryIndex { get; set; }
        private int ExtendIndex { get; set; }
        private bool IsPlayback { get; set; }
        private object ResetLock { get; set; }

        private AlertWindow alertWindow;
        private ScreenItem m_currentScreen;
        private bool m_isNormal;
        private bool m_isCtrlKeyPressed;

        private ObservableCollection<ComboBoxItem> m_screenItems = new ObservableCollection<ComboBoxItem>();
        private ObservableCollection<ScreenItem> m_screenItems2 = new ObservableCollection<ScreenItem>();

        /// <summary>
        /// The monitor pictures of the four screen shapes (4X3, 16X9, 3X4, 9X16) and the current
        /// one's zone grid and mask.
        /// </summary>
        private List<Grid> m_gridList = new List<Grid>();
        private List<Border> m_maskList = new List<Border>();
        private Grid m_currentGrid;
        private Border m_currentMask;

        private List<ZonePreviewer> m_zoneList = new List<ZonePreviewer>();
        private ZonePreviewer m_selectedZone;
        private string m_selectedZoneID;
        private List<GridSplitter> m_splitterList = new List<GridSplitter>();
        private List<Path> m_arrowList = new List<Path>();
        private List<GridSplitterSet> m_splitterSetList = new List<GridSplitterSet>();
        private List<ArrowSet> m_arrowSetList = new List<ArrowSet>();
        private List<string> m_selectedSplitterNameList = new List<string>();
        private List<string> m_selectedArrowNameList = new List<string>();
        private List<bool> m_muteList = new List<bool>();

        /// <summary>
        /// The selected zone's playlist as loaded from the database, and the list the page shows.
        /// </summary>
        private List<MeterialItem> m_zoneMeterialList = new List<MeterialItem>();
        private ObservableCollection<MeterialItem> m_meterialList = new ObservableCollection<MeterialItem>();
        private ObservableCollection<MeterialItem> m_selectedMeterialList = new ObservableCollection<MeterialItem>();
        private MeterialItem m_selectedItem;
        private int m_loadIndex;
        private int m_marqueeCount;

        private List<TemplateLayoutItem> m_tempLayoutList = new List<TemplateLayoutItem>();
        private List<TemplateLayoutItem> m_selectedTempLayoutList = new List<TemplateLayoutItem>();

        private double video_origin_width;
        private double picture_origin_width;

        /// <summary>
        /// The style dictionaries the page keeps across a language change.
        /// </summary>
        private static readonly string[] c_styles = { @"Styles\AutoScrollListBox.xaml", @"Styles\CustomComboBox4Marquee.xaml", @"Styles\CustomComboBox4Screen.xaml" };

        #endregion

        #region Start

        /// <summary>
        /// Builds the page in the language given ("en-US" or "zh-TW"). LoadScreen then hands it
        /// the screens, and Loaded shows the current screen's layout.
        /// </summary>
        public ScreenPage(string lang)
        {
            // Must run first: every named control used below is created here.
            InitializeComponent();

            CurrentLang = lang;
            // The screen boxes read Lang ("en" or "tw") when their lists open, and their templates
            // show the on-air switch of that language.
            comboBox_screen.Lang = lang.Equals("zh-TW") ? "tw" : "en";
            comboBox_screen_playback.Lang = comboBox_screen.Lang;
            ResetLock = new object();
            PrimaryPlayback = new Playback();
            ExtendPlayback = new Playback();
            PrimaryIndex = 0;
            ExtendIndex = 0;

            LoadLanguage(lang);
            foreach (string style in c_styles)
            {
                Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(style, UriKind.Relative) });
            }
            // FindResource throws when the key is missing, so these templates must be reachable
            // from the page by this point.
            ListBox_meterial.ItemTemplate = (DataTemplate)FindResource("MeterialItemTemplate");
            ListBox_template_layout.ItemTemplate = (DataTemplate)FindResource("TemplateLayoutItemTemplate");

            UpdateMUI();
            InitializeOtherComponentMUI();
            InitializeMeterialList();
            ((System.Collections.Specialized.INotifyCollectionChanged)ListBox_meterial.Items).CollectionChanged += ListBox_meterial_ItemsRefreshed;
            InitializeTemplateLayoutList();
            PrepareCanvasList();
            image_screen_option.Source = Picture("btn-option-n.png");
            image_screen_close.Source = Picture("btn-closeApp-n.png");
            image_screen_minimize.Source = Picture("btn-minimize-n.png");
            image_screen_logo.Source = Picture("logo.png");
            image_marquee_fore_color_view.Source = Picture("btn-colorPicker-n.png");
            image_marquee_back_color_view.Source = Picture("btn-colorPicker-n.png");
            image_video_mute_checkbox.Source = Picture("checkbox-n.png");
            textBlock_message.Text = FindResource("screen_header_onair") as string;
        }

        /// <summary>
        /// Shows the current screen: its templates, canvas and zones, with the first zone
        /// selected.
        /// </summary>
        private void ScreenPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again after each navigation back to the page; the screen is loaded once.
            Loaded -= ScreenPage_Loaded;
            try
            {
                // The templates must exist before LoadCanvas and LoadLayout read them; a null
                // screen is skipped.
                AddDefaultTemplates(PrimaryScreen);
                AddDefaultTemplates(ExtendScreen);

                LoadCanvas();
                LoadLayout();
                CheckMute();
                RenderImageLayout(true);
                // m_currentScreen must be set by now; if it is null this line throws into the
                // catch, and since Loaded is already unjoined, the chooser handlers below are
                // never joined.
                m_currentScreen.IsDataLoaded = true;

                // A screen without zones starts with no zone selected.
                if (m_zoneList.Count > 0)
                {
                    m_selectedZone = m_zoneList[0];
                    m_selectedZone.ClickMyself();
                }
                // Joined after the first load, so that LoadScreen's selection loads nothing early.
                comboBox_screen.SelectionChanged += comboBox_screen_SelectionChanged;
                comboBox_screen_playback.SelectionChanged += comboBox_screen_playback_SelectionChanged;
                // The chooser's on-air switch is joined once, its template being applied by now.
                comboBox_screen.PrepareSwitch();
                comboBox_screen.UpdateCurrentScreen();
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [ScreenPage_Loaded] {0}", ex.Message));
            }
        }

        /// <summary>
        /// A screen's zone templates are only updated by the layout handlers, so a screen without
        /// any gets the default split of each template first.
        /// </summary>
        private void AddDefaultTemplates(ScreenItem screen)
        {
            int count = 0;
            // Nothing is added when the read fails (a nonzero result) or when the screen already
            // has templates.
            if (screen == null || DSLiteDatabaseAPI.TemplateExist(screen.ID, ref count) != 0 || count > 0)
            {
                return;
            }
            // Each row holds a template ID and its split in the form the database stores.
            string[,] templates = { { "21", "80;20" }, { "22", "80;20" }, { "31", "33;34;33" }, { "32", "33;34;33" },
                                    { "33", "80:80,20;20" }, { "34", "20;80:80,20" }, { "35", "20;80:80,20" }, { "36", "80:80,20;20" } };
            for (int i = 0; i < templates.GetLength(0); i++)
            {
                // A failed insert is logged and the rest are still tried, so a screen can end up
                // with only some templates.
                if (DSLiteDatabaseAPI.InsertTemplate(screen.ID, templates[i, 0], templates[i, 1]) != 0 && CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [AddDefaultTemplates] {0}", DSLiteDatabaseAPI.ErrorMessage));
                }
            }
        }

        private static BitmapImage Picture(string name)
        {
            // A component pack URI into this assembly's Resources folder; each call makes a new
            // image.
            return new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/" + name, UriKind.Relative));
        }

        #endregion

        #region Zones

        /// <summary>
        /// A previewer for a stored zone, joined to the page's panels.
        /// </summary>
        private ZonePreviewer CreateZonePreviewerByItem(ZoneItem item)
        {
            ZonePreviewer zone = new ZonePreviewer(item.ID, item.ZoneName, item.IsMute, item.IsStretched);
            zone.Left_PT = item.Left;
            zone.Top_PT = item.Top;
            zone.Width_PT = item.Width;
            zone.Height_PT = item.Height;
            // The previewer takes its sizes from the current grid and screen, so LoadCanvas must
            // have set m_currentGrid and m_currentScreen first.
            zone.PreviewWidth = m_currentGrid.Width;
            zone.PreviewHeight = m_currentGrid.Height;
            zone.RealWidth = m_currentScreen.Width;
            zone.IsLayoutMode = tabControl_playlist.SelectedIndex == 1;

            zone.CloseItemPreviewing += CloseItemPreviewing;
            zone.CloseZonePreviewing += CloseZonePreviewing;
            zone.UpdateSplitterWithArrow += UpdateSplitterWithArrow;
            zone.UpdatePlaylistPanel += UpdatePlaylistPanel;
            zone.UpdateLayoutPanel += UpdateLayoutPanel;
            // A moved or resized zone refreshes the same layout panel as a click does.
            zone.UpdateZonePosition += UpdateLayoutPanel;
            zone.ResetAllZones += ResetAllZones;
            // Clears the list's selection; the previewer decides when.
            zone.ResetListBox += () => ListBox_meterial.SelectedIndex = -1;
            return zone;
        }

        /// <summary>
        /// Clears every zone's selection and lowers it below the zone that ClickMyself raises.
        /// </summary>
        private void ResetAllZones()
        {
            foreach (ZonePreviewer zone in m_zoneList)
            {
                zone.Reset();
                // All zones go back to ZIndex 0, so only the one raised afterwards lies above the
                // others.
                Panel.SetZIndex(zone, 0);
            }
        }

        /// <summary>
        /// Shows the clicked zone's playlist, read from the database, with its length and
        /// stretch setting.
        /// </summary>
        private void UpdatePlaylistPanel(ZonePreviewer zone)
        {
            try
            {
                m_selectedZone = zone;
                m_selectedItem = null;
                m_zoneMeterialList.Clear();

                List<PlaylistItem> playlist = new List<PlaylistItem>();
                if (DSLiteDatabaseAPI.GetPlaylistByZoneID(zone.ID, ref playlist) != 0)
                {
                    if (CurrentLogger != null)
                        CurrentLogger.Append(string.Format("[ScreenPage] [UpdatePlaylistPanel] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }
                foreach (PlaylistItem entry in playlist)
                {
                    MeterialItem item = null;
                    if (IsMarqueeItem(entry))
                        DSLiteDatabaseAPI.GetMarquee(entry.ClipID, "", ref item);
                    else
                        DSLiteDatabaseAPI.GetMedia(entry.ClipID, "", ref item);
                    // An entry whose clip cannot be read is skipped, so the list shown can be
                    // shorter than the stored playlist.
                    if (item == null || item.Name == null)
                        continue;
                    item.Seq = entry.Seq;
                    item.IsZoneMute = zone.IsMute;
                    item.IsBackgroundMusic = m_currentScreen.IsBackgroundMusicOpened;
                    m_zoneMeterialList.Add(item);
                }

                // One past the playlist's length: three loaded items give 4. Entries skipped below
                // are not counted.
                m_loadIndex = m_zoneMeterialList.Count + 1;
                m_meterialList.Clear();
                for (int i = 0; i < m_zoneMeterialList.Count; i++)
                {
                    MeterialItem item = m_zoneMeterialList[i];
                    // A single item is only IsOnlyOne, neither first nor last; with three items,
                    // index 0 is first and index 2 is last.
                    item.IsOnlyOne = m_zoneMeterialList.Count == 1;
                    item.IsFirst = !item.IsOnlyOne && i == 0;
                    item.IsLast = !item.IsOnlyOne && i == m_zoneMeterialList.Count - 1;
                    m_meterialList.Add(item);
                }
                ListBox_meterial.SelectedIndex = -1;
                // The refresh recalculates the header count and the total length.
                ListBox_meterial.Items.Refresh();

                label_zone_name.Content = string.Format("{0} {1}", FindResource("screen_zone_prefix"), zone.ZoneName);
                radioButton_playlist_zone_stretch.IsChecked = zone.IsStretched;
                radioButton_playlist_zone_common.IsChecked = !zone.IsStretched;
                tabControl_edit_content.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [UpdatePlaylistPanel] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Each refresh of the list recalculates the selected zone's header count and total
        /// length. It runs after the handler that refreshed, so the lengths it saves after the
        /// refresh are counted.
        /// </summary>
        private void ListBox_meterial_ItemsRefreshed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Deferred so it runs after the handler that called Refresh; the zone is read when it
            // runs, so a zone chosen in between is the one counted.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ZonePreviewer zone = m_selectedZone;
                if (zone == null)
                {
                    return;
                }
                textBox_playlist_header.Text = string.Format("{0} {1} ({2})", FindResource("screen_zone_prefix"), zone.ZoneName, m_meterialList.Count);
                UInt64 total = 0;
                DSLiteDatabaseAPI.GetMaxDuration(zone.ID, ref total);
                // The three indexes below need the string to have three parts split by ':', read
                // as hours, minutes and seconds.
                string[] time = TimeUtility.SecondsToTimeString(total).Split(':');
                label_zone_total_length_value.Content = string.Format("{0}{1} {2}{3} {4}{5}",
                    time[0], FindResource("screen_time_unit_hour"), time[1], FindResource("screen_time_unit_minute"), time[2], FindResource("screen_time_unit_second"));
            }));
        }

        /// <summary>
        /// Shows the zone's place and size, in percent of the screen, on the layout tab.
        /// </summary>
        private void UpdateLayoutPanel(ZonePreviewer zone)
        {
            label_layout_zone_name.Content = string.Format("{0} {1}", FindResource("screen_zone_prefix"), zone.ZoneName);
            textBox_layout_zone_left_value.Text = zone.Left_PT.ToString();
            textBox_layout_zone_top_value.Text = zone.Top_PT.ToString();
            textBox_layout_zone_width_value.Text = zone.Width_PT.ToString();
            textBox_layout_zone_height_value.Text = zone.Height_PT.ToString();
            radioButton_layout_zone_stretch.IsChecked = zone.IsStretched;
            radioButton_layout_zone_common.IsChecked = !zone.IsStretched;
        }

        /// <summary>
        /// On the layout tab, the splitters and arrows that touch the named zone turn red and can
        /// be dragged; the others are hidden.
        /// </summary>
        private void UpdateSplitterWithArrow(string zoneName)
        {
            ZonePreviewer zone = m_zoneList.Find(z => z.ZoneName == zoneName);
            if (zone == null || m_currentGrid == null)
            {
                return;
            }
            bool isLayoutMode = tabControl_playlist.SelectedIndex == 1;
            // TranslatePoint and ActualWidth give stale values until layout has run, so layout is
            // forced after a drag or a template change.
            m_currentGrid.UpdateLayout();
            Rect zoneRect = BoundsInGrid(zone);
            // Four units on each side take in handles that lie just outside the zone's edge; a 100
            // by 50 zone at (10, 10) is tested as 108 by 58 at (6, 6).
            zoneRect.Inflate(4, 4);

            foreach (GridSplitterSet splitterSet in m_splitterSetList)
            {
                splitterSet.IsSelected = splitterSet.Splitter != null && zoneRect.IntersectsWith(BoundsInGrid(splitterSet.Splitter));
                bool show = isLayoutMode && splitterSet.IsSelected;
                if (splitterSet.IsSelected) splitterSet.Red(); else splitterSet.Gray();
                splitterSet.SetIsEnabled(show);
                if (show) splitterSet.Show(); else splitterSet.Hide();
            }

            // The arrow sets are chosen by their place too: those with an arrow at the zone's edge.
            foreach (ArrowSet arrowSet in m_arrowSetList)
            {
                arrowSet.IsSelected = new[] { arrowSet.Top, arrowSet.Bottom, arrowSet.Left, arrowSet.Right }
                    .Any(arrow => arrow != null && zoneRect.IntersectsWith(BoundsInGrid(arrow)));
                if (arrowSet.IsSelected) arrowSet.Red(); else arrowSet.Gray();
                if (isLayoutMode && arrowSet.IsSelected) arrowSet.Show(); else arrowSet.Hide();
            }
        }

        private Rect BoundsInGrid(FrameworkElement element)
        {
            Point topLeft = element.TranslatePoint(new Point(0, 0), m_currentGrid);
            return new Rect(topLeft, new Size(element.ActualWidth, element.ActualHeight));
        }

        /// <summary>
        /// Shows the mute mark on each zone that plays no sound: a muted zone, or every zone
        /// while the screen's background music is on.
        /// </summary>
        private void CheckMute()
        {
            foreach (ZonePreviewer zone in m_zoneList)
            {
                // With m_currentScreen null only the zone's own mute counts.
                if (zone.IsMute || (m_currentScreen != null && m_currentScreen.IsBackgroundMusicOpened))
                    zone.ShowMute();
                else
                    zone.HideMute();
            }
        }

        /// <summary>
        /// Sets the zones for the playlist tab (true: a click shows the zone's playlist) or the
        /// layout tab (false: a click selects the zone's splitters).
        /// </summary>
        private void RenderImageLayout(bool isPlaylistMode)
        {
            foreach (ZonePreviewer zone in m_zoneList)
            {
                zone.IsLayoutMode = !isPlaylistMode;
                // The grid's size depends on the screen's shape, so each render copies it into
                // every zone again.
                zone.PreviewWidth = m_currentGrid.Width;
                zone.PreviewHeight = m_currentGrid.Height;
                zone.UpdateLogoMyself();
            }
            // On the layout tab with no zone selected, the handles keep whatever state they had.
            if (!isPlaylistMode && m_selectedZone != null)
            {
                UpdateSplitterWithArrow(m_selectedZone.ZoneName);
            }
            else if (isPlaylistMode)
            {
                // The playlist tab shows no handles, as the screen switch leaves them.
                foreach (GridSplitterSet splitterSet in m_splitterSetList)
                {
                    splitterSet.SetIsEnabled(false);
                    splitterSet.Hide();
                }
                foreach (ArrowSet arrowSet in m_arrowSetList)
                {
                    arrowSet.Hide();
                }
            }
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// Shows the message in a modal alert; alertWindow.IsOK or IsCancel then tells the answer.
        /// </summary>
        private void Alert(string message)
        {
            alertWindow = new AlertWindow(CurrentLang);
            alertWindow.Owner = Window.GetWindow(this);
            alertWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            alertWindow.SendMessage(message);
            // ShowDialog blocks until the alert closes; the window stays in alertWindow so the
            // caller can read the answer afterwards.
            alertWindow.ShowDialog();
        }

        private void ShowProgress()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            border_screen_mask.Visibility = Visibility.Visible;
            // 100 lifts the mask above the header, menu and body, which sit at ZIndex 1.
            Panel.SetZIndex(border_screen_mask, 100);
        }

        private void HideProgress()
        {
            Mouse.OverrideCursor = null;
            Panel.SetZIndex(border_screen_mask, 0);
            border_screen_mask.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The background music of the current screen: a file the user picks, on or off.
        /// </summary>
        private void ShowOptionWindow()
        {
            if (m_currentScreen == null)
            {
                return;
            }
            OptionWindow window = new OptionWindow(CurrentLang, m_currentScreen.AudioPath, m_currentScreen.IsBackgroundMusicOpened);
            window.Owner = Window.GetWindow(this);
            if (window.ShowDialog() != true)
            {
                return;
            }
            // The flag is written only after the path is written. On either failure nothing is
            // copied to m_currentScreen or the list, and the panel keeps its old values.
            if (DSLiteDatabaseAPI.UpdateScreenAudioPath(m_currentScreen.ID, window.AudioPath) != 0 ||
                DSLiteDatabaseAPI.UpdateScreenIsBackgroundMusicOpened(m_currentScreen.ID, window.IsBackgroundMusicOpened) != 0)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [ShowOptionWindow] {0}", DSLiteDatabaseAPI.ErrorMessage));
                return;
            }
            m_currentScreen.AudioPath = window.AudioPath;
            m_currentScreen.IsBackgroundMusicOpened = window.IsBackgroundMusicOpened;
            // Only the items now shown are updated; a zone loaded later takes the flag from
            // m_currentScreen.
            foreach (MeterialItem item in m_meterialList)
            {
                item.IsBackgroundMusic = window.IsBackgroundMusicOpened;
            }
            CheckMute();
        }

        #endregion

        #region Header, menu and tab handlers

        private void grid_main_header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window window = Window.GetWindow(this);
            // A double click does not start a drag; DragMove is only valid while the left button
            // is down, which this handler ensures.
            if (window != null && e.ClickCount == 1)
                window.DragMove();
        }

        private void image_screen_option_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowOptionWindow();
        }

        private void image_screen_minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Switches the window between its normal size and the full screen.
        /// </summary>
        private void image_screen_maximize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The setter also swaps the image, so the field is flipped through the property.
            IsNormal = !m_isNormal;
            Window.GetWindow(this).WindowState = m_isNormal ? WindowState.Normal : WindowState.Maximized;
        }

        private void image_close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void image_screen_option_MouseEnter(object sender, MouseEventArgs e) { Mouse.OverrideCursor = Cursors.Hand; }
        private void image_screen_option_MouseLeave(object sender, MouseEventArgs e) { Mouse.OverrideCursor = null; }
        private void image_screen_minimize_MouseEnter(object sender, MouseEventArgs e) { Mouse.OverrideCursor = Cursors.Hand; }
        private void image_screen_minimize_MouseLeave(object sender, MouseEventArgs e) { Mouse.OverrideCursor = null; }
        private void image_screen_maximize_MouseEnter(object sender, MouseEventArgs e) { Mouse.OverrideCursor = Cursors.Hand; }
        private void image_screen_maximize_MouseLeave(object sender, MouseEventArgs e) { Mouse.OverrideCursor = null; }
        private void image_close_MouseEnter(object sender, MouseEventArgs e) { Mouse.OverrideCursor = Cursors.Hand; }
        private void image_close_MouseLeave(object sender, MouseEventArgs e) { Mouse.OverrideCursor = null; }
        private void image_play_MouseEnter(object sender, MouseEventArgs e) { Mouse.OverrideCursor = Cursors.Hand; }
        private void image_play_MouseLeave(object sender, MouseEventArgs e) { Mouse.OverrideCursor = null; }

        private void image_marquee_fore_color_view_MouseEnter(object sender, MouseEventArgs e) { image_marquee_fore_color_view.Source = Picture("btn-colorPicker-g.png"); }
        private void image_marquee_fore_color_view_MouseLeave(object sender, MouseEventArgs e) { image_marquee_fore_color_view.Source = Picture("btn-colorPicker-n.png"); }
        private void image_marquee_back_color_view_MouseEnter(object sender, MouseEventArgs e) { image_marquee_back_color_view.Source = Picture("btn-colorPicker-g.png"); }
        private void image_marquee_back_color_view_MouseLeave(object sender, MouseEventArgs e) { image_marquee_back_color_view.Source = Picture("btn-colorPicker-n.png"); }

        private void image_video_mute_checkbox_MouseEnter(object sender, MouseEventArgs e) { ShowVideoMute(true); }
        private void image_video_mute_checkbox_MouseLeave(object sender, MouseEventArgs e) { ShowVideoMute(false); }
        private void label_video_mute_title_MouseEnter(object sender, MouseEventArgs e) { ShowVideoMute(true); }
        private void label_video_mute_title_MouseLeave(object sender, MouseEventArgs e) { ShowVideoMute(false); }
        private void image_video_mute_checkbox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { ToggleVideoMute(); }
        private void label_video_mute_title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { ToggleVideoMute(); }

        private void ShowVideoMute(bool isHover)
        {
            bool isMute = m_selectedItem != null && m_selectedItem.IsMute;
            image_video_mute_checkbox.Source = Picture((isMute ? "checkbox-checked-" : "checkbox-") + (isHover ? "g.png" : "n.png"));
        }

        /// <summary>
        /// Turns the selected video's sound off or on, in the database first.
        /// </summary>
        private void ToggleVideoMute()
        {
            if (m_selectedItem == null)
            {
                Alert(this.FindResource("tip_screen_no_item_selected") as string);
                return;
            }
            // The database is written first; if that fails, the item and its checkbox stay as they
            // were.
            if (DSLiteDatabaseAPI.UpdateMediaIsMute(m_selectedItem.ID, !m_selectedItem.IsMute) != 0)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [ToggleVideoMute] {0}", DSLiteDatabaseAPI.ErrorMessage));
                return;
            }
            m_selectedItem.IsMute = !m_selectedItem.IsMute;
            // The click came from the pointer over the checkbox or its title, so the hover picture
            // is shown.
            ShowVideoMute(true);
        }

        private void button_edit_playlist_Click(object sender, RoutedEventArgs e)
        {
            InitializeUserScenario();
            // The click has checked the button already, so InitializeUserScenario leaves it.
            button_edit_playlist.IsChecked = true;
            RenderImageLayout(true);
            // Reselecting refills the playlist panel for the zone that was selected on the layout
            // tab.
            if (m_selectedZone != null)
                m_selectedZone.ClickMyself();
        }

        private void button_edit_layout_Click(object sender, RoutedEventArgs e)
        {
            tabControl_playlist.SelectedIndex = 1;
            button_edit_layout.IsChecked = true;
            // Disabled while checked, so a second click cannot uncheck the tab that is showing;
            // the playlist button becomes clickable again.
            button_edit_layout.IsEnabled = false;
            button_edit_playlist.IsChecked = false;
            button_edit_playlist.IsEnabled = true;
            RenderImageLayout(false);
            // Selecting the zone again brings the layout panel and its handles in line with the
            // new tab.
            if (m_selectedZone != null)
                m_selectedZone.ClickMyself();
        }

        #endregion

        #region Layout of the controls

        /// <summary>
        /// Places the controls that InitializeComponent creates: the header, the menu, the monitor
        /// tabs on the left and the edit toolbar with the playlist and layout tabs on the right.
        /// </summary>
        private void PlaceControls()
        {
            // Rows: header and menu size to their content, and the body takes the rest.
            grid_screen_main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid_screen_main.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid_screen_main.RowDefinitions.Add(new RowDefinition());
            grid_screen_main.Background = Brushes.White;

            // Header: the logo, then the option, minimize, maximize and close images.
            grid_main_header.Background = Brushes.DimGray;
            foreach (Image image in new[] { image_screen_logo, image_screen_option, image_screen_minimize, image_screen_maximize, image_screen_close })
            {
                image.Width = 24;
                image.Height = 24;
                image.Margin = new Thickness(4);
            }
            Cells(grid_main_header, image_screen_logo, new Label(), image_screen_option, image_screen_minimize, image_screen_maximize, image_screen_close);
            // Column 1 is the empty label; making it the star column pushes the four buttons to
            // the right edge.
            grid_main_header.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

            // Menu: play and the screen chooser; the playing switch lies on the chooser.
            image_play.Width = 32;
            image_play.Height = 32;
            comboBox_screen.MinWidth = 260;
            comboBox_screen_playback.MinWidth = 260;
            Grid screens = new Grid();
            screens.Children.Add(comboBox_screen_playback);
            // Both choosers share one cell; comboBox_screen is added last and so lies on top of
            // the playback chooser.
            screens.Children.Add(comboBox_screen);
            label_mode_debug.Visibility = Visibility.Collapsed;
            // Manual lets the code start and stop the music instead of having it play as soon as
            // it loads.
            mediaElement_background_music.LoadedBehavior = MediaState.Manual;
            Cells(grid_menu, image_play, label_play_title, screens, label_mode_debug, mediaElement_background_music);
            Mask(border_mask_menu, grid_menu);

            // Body: the monitors, and the editing panel on the right.
            Grid body = new Grid();
            body.ColumnDefinitions.Add(new ColumnDefinition());
            // The editing panel keeps a fixed 440 units and the monitors take the remaining width.
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(440) });
            image_screen_body.Visibility = Visibility.Collapsed;
            body.Children.Add(image_screen_body);
            body.Children.Add(tabControl_monitor);
            // The zone sizes keep each shape's ratio: 480 by 360 is 4:3, 560 by 315 is 16:9, 300
            // by 400 is 3:4 and 234 by 416 is 9:16.
            Monitor(tabItem_4X3, canvas_4X3, image_4X3, border_mask_layout_4X3, grid_layout_4X3, image_stand_4X3, grid_4X3_background_music,
                    new[] { button_4X3_bg_add_music, button_4X3_bg_open_music, button_4X3_bg_close_music }, grid_4X3_preview, toggleButton_4X3_preview, 480, 360);
            Monitor(tabItem_16X9, canvas_16X9, image_16X9, border_mask_layout_16X9, grid_layout_16X9, image_stand_16X9, grid_16X9_background_music,
                    new[] { button_16X9_bg_add_music, button_16X9_bg_open_music, button_16X9_bg_close_music }, grid_16X9_preview, toggleButton_16X9_preview, 560, 315);
            Monitor(tabItem_3X4, canvas_3X4, image_3X4, border_mask_layout_3X4, grid_layout_3X4, image_stand_3X4, grid_3X4_background_music,
                    new[] { button_3X4_bg_add_music, button_3X4_bg_open_music, button_3X4_bg_close_music }, grid_3X4_preview, toggleButton_3X4_preview, 300, 400);
            Monitor(tabItem_9X16, canvas_9X16, image_9X16, border_mask_layout_9X16, grid_layout_9X16, image_stand_9X16, grid_9X16_background_music,
                    new[] { button_9X16_bg_add_music, button_9X16_bg_open_music, button_9X16_bg_close_music }, grid_9X16_preview, toggleButton_9X16_preview, 234, 416);

            Grid editor = new Grid();
            editor.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            editor.RowDefinitions.Add(new RowDefinition());
            Grid toolbar = Cells(new Grid(), button_edit_playlist, button_edit_layout);
            Mask(border_mask_edit_toolbar, toolbar);
            editor.Children.Add(toolbar);
            Grid.SetRow(tabControl_playlist, 1);
            editor.Children.Add(tabControl_playlist);
            Grid.SetColumn(editor, 1);
            body.Children.Add(editor);

            // The playlist tab: the header, the list, then the selected item's properties.
            Cells(grid_playlist_header, label_playlist_header, textBox_playlist_header, label_add_content, button_add_media, button_add_marquee);
            // Column 1 holds the header text box, which takes the spare width.
            grid_playlist_header.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            ListBox_meterial.Height = 240;
            ListBox_SelectedItems_meterial.Visibility = Visibility.Collapsed;
            grid_meterial.Children.Add(ListBox_meterial);
            grid_meterial.Children.Add(ListBox_SelectedItems_meterial);

            tabItem_zone.Content = Column(
                Cells(new Grid(), label_zone_name, label_zone_sep1, label_zone_total_length_title, label_zone_total_length_value, label_zone_sep2),
                Cells(grid_zone_preview, toggleButton_zone_preview, label_zone_preview_desc),
                Cells(grid_playlist_zone_stretch, label_playlist_zone_stretch_title, radioButton_playlist_zone_common, radioButton_playlist_zone_stretch));
            tabItem_video.Content = Column(
                Cells(grid_video_name, textBox_video_name, button_video_change),
                Cells(grid_video_path, textBox_video_path),
                Cells(grid_video_duration, textBox_video_duration),
                Cells(grid_video_mute, image_video_mute_checkbox, label_video_mute_title, label_video_mute_desc),
                Cells(grid_video_preview_delete, toggleButton_video_preview, button_video_delete));
            image_video_mute_checkbox.Width = 20;
            image_video_mute_checkbox.Height = 20;
            tabItem_picture.Content = Column(
                Cells(grid_picture_name, textBox_picture_name, button_picture_change),
                Cells(grid_picture_path, textBox_picture_path),
                Cells(grid_picture_duration, label_picture_duration_title, textBox_minute_value, label_picture_duration_minute_unit, textBox_second_value, label_picture_duration_second_unit),
                Cells(grid_picture_rotation, button_picture_counter_clockwise, button_picture_clockwise),
                Cells(grid_picture_preview_delete, toggleButton_picture_preview, button_picture_delete));
            textBox_minute_value.MinWidth = 40;
            textBox_second_value.MinWidth = 40;
            textBox_marquee_text.AcceptsReturn = true;
            textBox_marquee_text.MinWidth = 240;
            comboBox_marquee_size.MinWidth = 60;
            comboBox_marquee_font.MinWidth = 140;
            foreach (Image picker in new[] { image_marquee_fore_color_view, image_marquee_back_color_view })
            {
                picker.Width = 20;
                picker.Height = 20;
            }
            label_marquee_fore_color_value.Width = 24;
            label_marquee_back_color_value.Width = 24;
            tabItem_marquee.Content = Column(
                Cells(grid_marquee_name, textBox_marquee_name, textBox_marquee_text),
                Cells(grid_size_font, label_marquee_size_title, comboBox_marquee_size, label_marquee_font_title, comboBox_marquee_font),
                Cells(grid_marquee_effects, radioButton_marquee_common, radioButton_marquee_bold, radioButton_marquee_italic, radioButton_marquee_strike_through, radioButton_marquee_underline),
                Cells(grid_marquee_speed_color, label_marquee_speed_title, comboBox_marquee_speed, comboBox_marquee_direction),
                Cells(new Grid(), label_marquee_fore_color_title, label_marquee_fore_color_value, image_marquee_fore_color_view,
                      label_marquee_back_color_title, label_marquee_back_color_value, image_marquee_back_color_view),
                Cells(grid_marquee_preview_delete, toggleButton_marquee_preview, button_marquee_delete));
            tabControl_edit_content.Items.Add(tabItem_zone);
            tabControl_edit_content.Items.Add(tabItem_video);
            tabControl_edit_content.Items.Add(tabItem_picture);
            tabControl_edit_content.Items.Add(tabItem_marquee);

            Grid playlist = new Grid();
            playlist.Children.Add(Column(grid_playlist_header, grid_meterial, label_playlist_property, tabControl_edit_content));
            Mask(border_mask_edit_playlist, playlist);
            tabItem_edit_playlist.Content = playlist;

            // The layout tab: the templates, then the selected zone's place and size.
            ListBox_template_layout.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            ScrollViewer.SetHorizontalScrollBarVisibility(ListBox_template_layout, ScrollBarVisibility.Disabled);
            ListBox_SelectedItems_template_layout.Visibility = Visibility.Collapsed;
            tabItem_basic.Content = Column(label_image_basic_title, label_image_basic_desc, ListBox_template_layout, ListBox_SelectedItems_template_layout);
            tabItem_advanced.Content = Column(button_advanced_add_zone, button_advanced_delete_zone);
            tabControl_layout_mode.Items.Add(tabItem_basic);
            tabControl_layout_mode.Items.Add(tabItem_advanced);
            Cells(grid_layout_mode, label_mode_title, tabControl_layout_mode);
            grid_layout_mode.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

            foreach (TextBox box in new[] { textBox_layout_zone_left_value, textBox_layout_zone_top_value, textBox_layout_zone_width_value, textBox_layout_zone_height_value })
            {
                box.MinWidth = 40;
            }
            grid_layout_zone_property.Children.Add(Column(
                label_layout_zone_position_title, textBox_layout_zone_position_desc,
                Cells(grid_layout_zone_left_top, textBox_layout_zone_left_title, textBox_layout_zone_left_value, label_layout_zone_left_unit,
                      textBox_layout_zone_top_title, textBox_layout_zone_top_value, label_layout_zone_top_unit),
                Cells(grid_layout_zone_width_height, textBox_layout_zone_width_title, textBox_layout_zone_width_value, label_layout_zone_width_unit,
                      textBox_layout_zone_height_title, textBox_layout_zone_height_value, label_layout_zone_height_unit),
                Cells(grid_layout_zone_stretch, label_layout_zone_stretch_title, radioButton_layout_zone_common, radioButton_layout_zone_stretch)));
            grid_layout_zone.Children.Add(Column(label_layout_zone_name, grid_layout_zone_property));

            Grid layout = new Grid();
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(grid_layout_zone, 1);
            layout.Children.Add(grid_layout_mode);
            layout.Children.Add(grid_layout_zone);
            Mask(border_mask_edit_layout_top, grid_layout_mode);
            Mask(border_mask_edit_layout_bottom, grid_layout_zone);
            tabItem_edit_layout.Content = layout;
            tabControl_playlist.Items.Add(tabItem_edit_playlist);
            tabControl_playlist.Items.Add(tabItem_edit_layout);

            // The code switches these tabs (the toolbar, the selected item, the screen's shape),
            // so their headers stay hidden.
            foreach (TabItem tab in new[] { tabItem_zone, tabItem_video, tabItem_picture, tabItem_marquee, tabItem_edit_playlist, tabItem_edit_layout,
                                            tabItem_basic, tabItem_advanced, tabItem_4X3, tabItem_16X9, tabItem_3X4, tabItem_9X16 })
            {
                // A collapsed TabItem hides only its header; the selected tab's content still
                // shows.
                tab.Visibility = Visibility.Collapsed;
            }
            tabControl_layout_mode.SelectedIndex = 0;

            foreach (TextBox box in new[] { textBox_playlist_header, textBox_video_name, textBox_video_path, textBox_video_duration, textBox_picture_name,
                                            textBox_picture_path, textBox_marquee_name, textBox_layout_zone_position_desc, textBox_layout_zone_left_title,
                                            textBox_layout_zone_left_value, textBox_layout_zone_top_title, textBox_layout_zone_top_value,
                                            textBox_layout_zone_width_title, textBox_layout_zone_width_value, textBox_layout_zone_height_title,
                                            textBox_layout_zone_height_value })
            {
                // These boxes only display values, so they are read-only and drawn without a
                // border.
                box.IsReadOnly = true;
                box.BorderThickness = new Thickness(0);
            }

            // The page's own masks: the wait mask over everything and the playing message over
            // the body.
            textBlock_message.FontSize = 28;
            textBlock_message.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock_message.VerticalAlignment = VerticalAlignment.Center;
            grid_playback_message.Children.Add(textBlock_message);
            // Alpha 0x80 makes the body mask half-transparent white; the wait mask below is a
            // quarter-opaque black.
            border_screen_body_mask.Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
            border_screen_mask.Background = new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0));
            border_screen_mask.Visibility = Visibility.Hidden;
            Grid.SetRow(grid_menu, 1);
            Grid.SetRow(body, 2);
            Grid.SetRow(border_screen_body_mask, 2);
            Grid.SetRow(grid_playback_message, 2);
            Grid.SetRowSpan(border_screen_mask, 3);
            // At equal ZIndex the later child lies on top; border_screen_mask is added last and
            // spans all three rows.
            foreach (UIElement child in new UIElement[] { border_screen_body_mask, grid_playback_message, grid_main_header, grid_menu, body, border_screen_mask })
            {
                grid_screen_main.Children.Add(child);
            }
            // The body mask and the playing message sit below the body at ZIndex 1 and only show
            // once raised.
            Panel.SetZIndex(border_screen_body_mask, 0);
            Panel.SetZIndex(grid_playback_message, 0);
            Panel.SetZIndex(grid_main_header, 1);
            Panel.SetZIndex(grid_menu, 1);
            Panel.SetZIndex(body, 1);
        }

        /// <summary>
        /// One monitor tab: the monitor with its zone grid and the grid's mask, its stand, then the
        /// background music buttons and the preview switch.
        /// </summary>
        private void Monitor(TabItem tab, Canvas canvas, Image monitor, Border mask, Grid zones, Image stand,
                             Grid music, Button[] musicButtons, Grid preview, ToggleButton previewButton, double width, double height)
        {
            tab.Content = canvas;
            // The monitor image is 20 units larger than the zone grid, leaving a 10-unit frame:
            // the image sits at (10, 10) and the grid at (20, 20).
            monitor.Width = width + 20;
            monitor.Height = height + 20;
            zones.Width = width;
            zones.Height = height;
            zones.Background = Brushes.Black;
            mask.Width = width;
            mask.Height = height;
            mask.Background = Brushes.Transparent;
            stand.Width = 120;
            stand.Height = 30;
            musicButtons[0].Content = "+♪";
            musicButtons[1].Content = "♪";
            musicButtons[2].Content = "×♪";
            Cells(music, musicButtons);
            Cells(preview, previewButton);
            Place(canvas, monitor, 10, 10);
            // The mask is added before the zone grid, so at equal ZIndex the zones lie on it.
            Place(canvas, mask, 20, 20);
            Place(canvas, zones, 20, 20);
            // The 120-wide stand is centred under the grid, just below the monitor's lower edge at
            // height + 30; for the 480-wide grid it starts at 200.
            Place(canvas, stand, 20 + (width - 120) / 2, height + 30);
            Place(canvas, music, 20, height + 70);
            // The preview switch is kept 80 units in from the grid's right edge: 420 for the
            // 480-wide grid.
            Place(canvas, preview, 20 + width - 80, height + 70);
            tabControl_monitor.Items.Add(tab);
        }

        private static void Place(Canvas canvas, UIElement element, double left, double top)
        {
            Canvas.SetLeft(element, left);
            Canvas.SetTop(element, top);
            canvas.Children.Add(element);
        }

        /// <summary>
        /// Lays the elements out in the grid from left to right, one column each.
        /// </summary>
        private static Grid Cells(Grid grid, params UIElement[] elements)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                // Columns are appended to what the grid already has, so each element's column
                // index is its place in this call only when the grid starts without columns.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetColumn(elements[i], i);
                grid.Children.Add(elements[i]);
                if (elements[i] is FrameworkElement element)
                {
                    // Any margin or alignment set earlier is replaced.
                    element.Margin = new Thickness(2);
                    element.VerticalAlignment = VerticalAlignment.Center;
                }
            }
            return grid;
        }

        private static StackPanel Column(params UIElement[] elements)
        {
            StackPanel panel = new StackPanel();
            foreach (UIElement element in elements)
            {
                panel.Children.Add(element);
            }
            return panel;
        }

        /// <summary>
        /// Lays the mask over the panel, under it until a preview raises the mask's ZIndex; it
        /// then takes the panel's clicks.
        /// </summary>
        private static void Mask(Border mask, Panel panel)
        {
            mask.Background = Brushes.Transparent;
            // A grid gets a column span covering every column it has, so Mask must come after
            // Cells has filled that grid; the toolbar, for one, has two columns by then and its
            // mask spans both. A panel that is not a Grid gets a span of 1.
            Grid.SetColumnSpan(mask, Math.Max(1, (panel as Grid)?.ColumnDefinitions.Count ?? 1));
            // First among the children, so that at the same ZIndex the panel's controls lie on it.
            Panel parent = panel.Parent as Panel;
            if (parent != null)
            {
                // The panel's row is copied once, here, so its Grid.SetRow must come before this
                // call; grid_layout_zone is put in row 1 before its mask is laid.
                Grid.SetRow(mask, Grid.GetRow(panel));
                // Index 0 puts the mask under every later sibling at the same ZIndex, so it only
                // takes clicks once its ZIndex is raised above theirs.
                parent.Children.Insert(0, mask);
            }
            else
            {
                panel.Children.Insert(0, mask);
            }
        }

        #endregion
    }
}
