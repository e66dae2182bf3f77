/*
 * Loads one screen's editing session into the page: the screen selector, the playlist or layout
 * mode, localized labels, the marquee option lists, the layout template catalog, the preview grid
 * for the screen's resolution and the screen's zones from the database. LoadScreen makes the
 * screen whose status is "edit" the current screen and then resets the page to playlist editing.
 * LoadCanvas and LoadLayout both work on that shared current screen. LoadCanvas picks from the
 * grid and mask lists that PrepareCanvasList fills, so those lists must be filled first.
 * LoadLayout treats the number of stored zones as the layout type, creates two default zones when
 * none exist, and rebuilds the zone previewers in the shared zone list.
 */
namespace DS_Lite_WPF
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Automation.Provider;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using Bindings;
    using SQLite;

    public partial class ScreenPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Binds the two screens to their playback controls and rebuilds the screen selector.
        /// Whichever screen has status "edit" becomes the current screen and the selected entry. If
        /// neither has that status, the current screen keeps whatever value it held before and the
        /// selector falls back to entry 0. The method ends by putting the page back into
        /// playlist-editing mode.
        /// </summary>
        public void LoadScreen(ScreenItem primary, ScreenItem extend, bool isNormal)
        {
            PrimaryScreen = primary;
            PrimaryPlayback.Screen = primary;
            // Each player name is a fixed prefix plus the screen's index, so a PrimaryIndex of 2
            // gives a name ending in "_2".
            PrimaryPlayback.PlayerName = "DorriVioPrimary_" + PrimaryIndex.ToString();
            ExtendScreen = extend;
            ExtendPlayback.Screen = extend;
            ExtendPlayback.PlayerName = "DorriVioExtend_" + ExtendIndex.ToString();
            m_isNormal = isNormal;

            // The two checks cover both values, so the icon always matches the window state. A
            // normal window shows the fullscreen icon, and any other state shows the normal-screen
            // icon.
            if (m_isNormal)
            {
                image_screen_maximize.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-fullscreen-n.png", UriKind.Relative));
            }
            if (!m_isNormal)
            {
                image_screen_maximize.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-normalscreen-n.png", UriKind.Relative));
            }

            // The selector is rebuilt from scratch on every call, so calling this again does not
            // pile up duplicate entries. The list bound on an earlier call is let go first, as
            // Items cannot be cleared while ItemsSource is in use.
            comboBox_screen.ItemsSource = null;
            comboBox_screen.Items.Clear();
            m_screenItems = new System.Collections.ObjectModel.ObservableCollection<ComboBoxItem>();
            m_screenItems2 = new System.Collections.ObjectModel.ObservableCollection<ScreenItem>();

            // Position of the entry to select: 0 is the primary screen and 1 is the extended
            // screen. It stays 0 unless a screen is in "edit" status.
            int index = 0;
            ComboBoxItem item1 = new ComboBoxItem();
            // Status sets the entry's enabled state and its display text. Every known status also
            // sets Lang to "tw" when CurrentLang is "zh-TW" and to "en" otherwise. An unknown
            // status falls to default and changes nothing, so Lang and DisplayText keep their
            // earlier values.
            switch (PrimaryScreen.Status)
            {
                case "edit":
                    m_currentScreen = PrimaryScreen;
                    PrimaryScreen.IsEnabled = true;
                    PrimaryScreen.DisplayText = this.FindResource("start_status_edit") as string;
                    item1.IsSelected = true;
                    index = 0;
                    if (CurrentLang.Equals("zh-TW"))
                    {
                        PrimaryScreen.Lang = "tw";
                    }
                    else
                    {
                        PrimaryScreen.Lang = "en";
                    }
                    break;
                // A found screen is enabled but not selected, and it does not become the current
                // screen.
                case "found":
                    PrimaryScreen.IsEnabled = true;
                    PrimaryScreen.DisplayText = this.FindResource("start_status_found") as string;
                    if (CurrentLang.Equals("zh-TW"))
                    {
                        PrimaryScreen.Lang = "tw";
                    }
                    else
                    {
                        PrimaryScreen.Lang = "en";
                    }
                    break;
                // An undetected screen is disabled and has playout switched off. Its DisplayText
                // is not reset, so any earlier text stays.
                case "no_detected":
                    item1.IsEnabled = false;
                    PrimaryScreen.IsEnabled = false;
                    PrimaryScreen.IsPlayOut = false;
                    if (CurrentLang.Equals("zh-TW"))
                    {
                        PrimaryScreen.Lang = "tw";
                    }
                    else
                    {
                        PrimaryScreen.Lang = "en";
                    }
                    break;
                default:
                    break;
            }
            item1.DataContext = PrimaryScreen;
            m_screenItems.Add(item1);
            m_screenItems2.Add(PrimaryScreen);

            ComboBoxItem item2 = new ComboBoxItem();
            // This runs after the primary screen's switch. If both screens are in "edit" status,
            // the extended screen wins: it becomes the current screen and index becomes 1.
            switch (ExtendScreen.Status)
            {
                case "edit":
                    m_currentScreen = ExtendScreen;
                    ExtendScreen.IsEnabled = true;
                    ExtendScreen.DisplayText = this.FindResource("start_status_edit") as string;
                    item2.IsSelected = true;
                    index = 1;
                    if (CurrentLang.Equals("zh-TW"))
                    {
                        ExtendScreen.Lang = "tw";
                    }
                    else
                    {
                        ExtendScreen.Lang = "en";
                    }
                    break;
                case "found":
                    ExtendScreen.IsEnabled = true;
                    ExtendScreen.DisplayText = this.FindResource("start_status_found") as string;
                    if (CurrentLang.Equals("zh-TW"))
                    {
                        ExtendScreen.Lang = "tw";
                    }
                    else
                    {
                        ExtendScreen.Lang = "en";
                    }
                    break;
                case "no_detected":
                    item2.IsEnabled = false;
                    ExtendScreen.IsEnabled = false;
                    ExtendScreen.IsPlayOut = false;
                    if (CurrentLang.Equals("zh-TW"))
                    {
                        ExtendScreen.Lang = "tw";
                    }
                    else
                    {
                        ExtendScreen.Lang = "en";
                    }
                    break;
                default:
                    break;
            }
            item2.DataContext = ExtendScreen;
            m_screenItems.Add(item2);
            m_screenItems2.Add(ExtendScreen);

            // m_currentScreen can still hold the screen from an earlier call when neither screen
            // is in "edit" status.
            comboBox_screen.DataContext = m_currentScreen;
            // The bound list holds the primary screen first and the extended screen second, which
            // matches the values that index can take.
            comboBox_screen.ItemsSource = m_screenItems2;
            comboBox_screen.UpdateLayout();
            comboBox_screen.SelectedIndex = index;
            InitializeUserScenario();
        }
        /// <summary>
        /// Puts the page into playlist-editing mode. The edit-playlist button is checked and then
        /// disabled, the first playlist tab is selected, and the edit-layout button is unchecked
        /// and enabled. All splitters and arrows are hidden and disabled, so the layout cannot be
        /// dragged until layout mode is entered again.
        /// </summary>
        private void InitializeUserScenario()
        {
            // Toggling through the automation peer changes the state the same way a user click
            // would, so the button's own checked handling runs. A button already checked (and
            // then disabled) by an earlier call stays as it is.
            var provider = new ToggleButtonAutomationPeer(button_edit_playlist);
            var toggleProvider = provider.GetPattern(PatternInterface.Toggle) as IToggleProvider;
            if (button_edit_playlist.IsChecked != true)
            {
                toggleProvider.Toggle();
            }
            // Tab 0 is the playlist editor. Disabling the checked button leaves the edit-layout
            // button as the only way to change mode.
            tabControl_playlist.SelectedIndex = 0;
            button_edit_playlist.IsEnabled = false;
            button_edit_layout.IsEnabled = true;
            button_edit_layout.IsChecked = false;
            // Null entries are skipped. Visibility.Hidden keeps each splitter's layout space
            // reserved, so the grid does not reflow while the splitters are hidden.
            for (int i = 0; i < m_splitterList.Count; i++)
            {
                System.Windows.Controls.GridSplitter temp_splitter = m_splitterList[i];
                if (temp_splitter != null)
                {
                    temp_splitter.IsEnabled = false;
                    temp_splitter.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            // Splitter sets get the same treatment through their own SetIsEnabled and Hide calls,
            // with null entries skipped.
            for (int i = 0; i < m_splitterSetList.Count; i++)
            {
                var splitterSet = m_splitterSetList[i];
                if (splitterSet != null)
                {
                    splitterSet.SetIsEnabled(false);
                    splitterSet.Hide();
                }
            }
            // Arrow shapes are only hidden here. Arrows have no enabled state to change.
            for (int i = 0; i < m_arrowList.Count; i++)
            {
                System.Windows.Shapes.Path temp_arrow = m_arrowList[i];
                if (temp_arrow != null)
                {
                    temp_arrow.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            for (int i = 0; i < m_arrowSetList.Count; i++)
            {
                var arrowSet = m_arrowSetList[i];
                if (arrowSet != null)
                {
                    arrowSet.Hide();
                }
            }
        }

        /// <summary>
        /// Swaps the page's language dictionary for Language\&lt;lang&gt;.xaml. For example, "en"
        /// loads "Language\en.xaml". Values already copied into controls do not change, so
        /// UpdateMUI has to run afterwards to show the new strings.
        /// </summary>
        private void LoadLanguage(string lang)
        {
            ResourceDictionary dict = null;
            // A missing or malformed file throws inside LoadComponent. The exception is swallowed,
            // and dict stays null.
            try
            {
                dict = System.Windows.Application.LoadComponent(new Uri("Language\\" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception)
            {

            }
            // When loading fails, the method returns before removing anything, so the current
            // language stays in place.
            if (dict == null) { return; }

            // Every merged dictionary except the listed style sheets is treated as a language
            // dictionary and removed, the one loaded before without a Source too. A style
            // dictionary missing from this list would be dropped on a language switch.
            for (int i = 0; i < this.Resources.MergedDictionaries.Count; i++)
            {
                ResourceDictionary resourceDict = this.Resources.MergedDictionaries[i];
                if (resourceDict.Source != null && (resourceDict.Source.ToString() == "Styles\\AutoScrollListBox.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomButton.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomButton2.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomComboBox4Marquee.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomComboBox4Screen.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomRadioButton.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomScrollBar.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomTextBox.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomToggleButton.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomToggleButton2.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\CustomToggleButton3.xaml" ||
                        resourceDict.Source.ToString() == "Styles\\TransparentBorderTabControl.xaml"))
                {
                    continue;
                }
                // After RemoveAt, the next dictionary moves into slot i. The post-decrement makes
                // the loop look at that slot again instead of skipping it.
                this.Resources.MergedDictionaries.RemoveAt(i--);
            }
            // The new dictionary is appended last. WPF searches merged dictionaries from last to
            // first, so its keys take precedence over any equal keys in the style sheets.
            this.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Copies every localized string from the current resources into the controls once. Because
        /// the values are assigned and not referenced, each language switch needs this method
        /// again. FindResource throws when a key is missing from all dictionaries, so the language
        /// file must define every key used here.
        /// </summary>
        private void UpdateMUI()
        {
            label_play_title.Content = this.FindResource("screen_header_playback");

            toggleButton_4X3_preview.Content = this.FindResource("screen_preview");
            toggleButton_3X4_preview.Content = this.FindResource("screen_preview");
            toggleButton_16X9_preview.Content = this.FindResource("screen_preview");
            toggleButton_9X16_preview.Content = this.FindResource("screen_preview");

            button_edit_playlist.Content = this.FindResource("screen_edit_playlist");
            button_edit_layout.Content = this.FindResource("screen_edit_layout");

            label_add_content.Content = this.FindResource("screen_playlist_add");
            button_add_media.Content = this.FindResource("screen_playlist_add_media");
            button_add_marquee.Content = this.FindResource("screen_playlist_add_marquee");

            label_playlist_property.Content = this.FindResource("screen_playlist_property");
            label_zone_total_length_title.Content = this.FindResource("screen_zone_total_length_title");
            label_zone_preview_desc.Content = this.FindResource("screen_zone_preview_desc");
            toggleButton_zone_preview.Content = this.FindResource("screen_preview");
            label_playlist_zone_stretch_title.Content = this.FindResource("screen_zone_stretch_title");
            radioButton_playlist_zone_common.Content = this.FindResource("screen_zone_uniform");
            radioButton_playlist_zone_stretch.Content = this.FindResource("screen_zone_fill");

            button_video_change.Content = this.FindResource("screen_video_change");
            label_video_mute_title.Content = this.FindResource("screen_video_mute_title");
            label_video_mute_desc.Content = this.FindResource("screen_video_mute_desc");
            toggleButton_video_preview.Content = this.FindResource("screen_preview");
            button_video_delete.Content = this.FindResource("screen_delete");

            button_picture_change.Content = this.FindResource("screen_picture_change");
            label_picture_duration_title.Content = this.FindResource("screen_picture_duration_title");
            label_picture_duration_minute_unit.Content = this.FindResource("screen_picture_minute_unit");
            label_picture_duration_second_unit.Content = this.FindResource("screen_picture_second_unit");
            button_picture_clockwise.Content = this.FindResource("screen_picture_clockwise");
            button_picture_counter_clockwise.Content = this.FindResource("screen_picture_counter_clockwise");
            toggleButton_picture_preview.Content = this.FindResource("screen_preview");
            button_picture_delete.Content = this.FindResource("screen_delete");

            label_marquee_size_title.Content = this.FindResource("screen_marquee_font_size_title");
            label_marquee_font_title.Content = this.FindResource("screen_marquee_font_family_title");
            radioButton_marquee_common.Content = this.FindResource("screen_marquee_common_title");
            radioButton_marquee_bold.Content = this.FindResource("screen_marquee_bold_title");
            radioButton_marquee_italic.Content = this.FindResource("screen_marquee_italic_title");
            radioButton_marquee_strike_through.Content = this.FindResource("screen_marquee_strike_through_title");
            radioButton_marquee_underline.Content = this.FindResource("screen_marquee_underline_title");
            label_marquee_speed_title.Content = this.FindResource("screen_marquee_speed_title");
            label_marquee_fore_color_title.Content = this.FindResource("screen_marquee_fore_color_title");
            label_marquee_back_color_title.Content = this.FindResource("screen_marquee_back_color_title");
            toggleButton_marquee_preview.Content = this.FindResource("screen_preview");
            button_marquee_delete.Content = this.FindResource("screen_delete");

            label_mode_title.Content = this.FindResource("screen_layout_mode_title");
            label_image_basic_title.Content = this.FindResource("screen_layout_basic_title");
            label_image_basic_desc.Content = this.FindResource("screen_layout_basic_desc");

            label_layout_zone_position_title.Content = this.FindResource("screen_zone_position_title");
            // TextBox.Text needs a string, so these resources are cast with "as". A resource that
            // is not a string leaves the text null.
            textBox_layout_zone_position_desc.Text = this.FindResource("screen_zone_position_desc") as string;
            textBox_layout_zone_left_title.Text = this.FindResource("screen_zone_left_title") as string;
            label_layout_zone_left_unit.Content = this.FindResource("screen_zone_position_unit");
            textBox_layout_zone_top_title.Text = this.FindResource("screen_zone_top_title") as string;
            label_layout_zone_top_unit.Content = this.FindResource("screen_zone_position_unit");
            textBox_layout_zone_width_title.Text = this.FindResource("screen_zone_width_title") as string;
            label_layout_zone_width_unit.Content = this.FindResource("screen_zone_position_unit");
            textBox_layout_zone_height_title.Text = this.FindResource("screen_zone_height_title") as string;
            label_layout_zone_height_unit.Content = this.FindResource("screen_zone_position_unit");
            label_layout_zone_stretch_title.Content = this.FindResource("screen_zone_stretch_title");
            radioButton_layout_zone_common.Content = this.FindResource("screen_zone_uniform");
            radioButton_layout_zone_stretch.Content = this.FindResource("screen_zone_fill");
            button_advanced_add_zone.Content = this.FindResource("screen_advanced_add_zone");
            button_advanced_delete_zone.Content = this.FindResource("screen_advanced_delete_zone");
        }

        /// <summary>
        /// Fills the marquee font-size, font-family, speed and direction selectors. It also sets
        /// the color swatches to black foreground and white background and resets the play button
        /// to its stopped state. The speed and direction lists read localized strings, so a
        /// language dictionary must already be loaded.
        /// </summary>
        private void InitializeOtherComponentMUI()
        {
            InitializeFontSizeSelection();
            InitializeFontFamilySelection();
            InitializeSpeedSelection();
            InitializeDirectionSelection();
            label_marquee_fore_color_value.Background = Utility.ColorUtility.StringToBrush("#000000");
            label_marquee_back_color_value.Background = Utility.ColorUtility.StringToBrush("#FFFFFF");
            // Playback is marked off, and the header label and play icon are set to match that
            // idle state.
            IsPlayback = false;
            label_play_title.Content = this.FindResource("screen_header_playback");
            image_play.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-play-n.png", UriKind.Relative));
            
        }

        /// <summary>
        /// Fills the font-size selector with a fixed list of 20 sizes from 6 to 200. Each item's
        /// position matches the array, so item 0 is 6 and item 17 is 72.
        /// </summary>
        private void InitializeFontSizeSelection()
        {
            comboBox_marquee_size.Items.Clear();
            List<ComboBoxItem> comboBoxItems = new List<ComboBoxItem>();
            int[] fonts = { 6, 8, 9, 10, 11, 12, 13, 14, 15, 16, 18, 20, 24, 26, 30, 36, 48, 72, 144, 200 };
            for (int i = 0; i < fonts.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Style = this.FindResource("ComboBoxItemMarqueeStyle") as Style;
                // Content is the boxed int itself, not text, so code that reads a selected item
                // gets an int back.
                item.Content = fonts[i];
                comboBoxItems.Add(item);
            }
            comboBox_marquee_size.ItemsSource = comboBoxItems;
            comboBox_marquee_size.UpdateLayout();
        }

        /// <summary>
        /// Offers one selector item for each entry that Utility.FontUtility.GetAllFontFamilies
        /// returns, in the order returned. All items share the marquee combo-box style.
        /// </summary>
        private void InitializeFontFamilySelection()
        {
            comboBox_marquee_font.Items.Clear();
            System.Collections.ArrayList fonts = Utility.FontUtility.GetAllFontFamilies();
            List<ComboBoxItem> comboBoxItems = new List<ComboBoxItem>();
            for (int i = 0; i < fonts.Count; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Style = this.FindResource("ComboBoxItemMarqueeStyle") as Style;
                item.Content = fonts[i];
                comboBoxItems.Add(item);
            }
            comboBox_marquee_font.ItemsSource = comboBoxItems;
            comboBox_marquee_font.UpdateLayout();
        }

        /// <summary>
        /// Builds four localized speed labels. Position i shows the resource
        /// screen_marquee_speed_value_(i+1), so the keys run from 1 to 4.
        /// </summary>
        private void InitializeSpeedSelection()
        {
            comboBox_marquee_speed.Items.Clear();
            List<ComboBoxItem> comboBoxItems = new List<ComboBoxItem>();
            string[] values = new string[] {
                this.FindResource("screen_marquee_speed_value_1") as string,
                this.FindResource("screen_marquee_speed_value_2") as string,
                this.FindResource("screen_marquee_speed_value_3") as string,
                this.FindResource("screen_marquee_speed_value_4") as string};
            for (int i = 0; i < values.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Style = this.FindResource("ComboBoxItemMarqueeStyle") as Style;
                item.Content = values[i];
                comboBoxItems.Add(item);
            }
            comboBox_marquee_speed.ItemsSource = comboBoxItems;
            comboBox_marquee_speed.UpdateLayout();
        }

        /// <summary>
        /// Builds four localized direction labels. Unlike the speed list, position i shows
        /// screen_marquee_direction_value_i, so these keys run from 0 to 3.
        /// </summary>
        private void InitializeDirectionSelection()
        {
            comboBox_marquee_direction.Items.Clear();
            List<ComboBoxItem> comboBoxItems = new List<ComboBoxItem>();
            string[] values = new string[] { 
                this.FindResource("screen_marquee_direction_value_0") as string, 
                this.FindResource("screen_marquee_direction_value_1") as string,
                this.FindResource("screen_marquee_direction_value_2") as string,
                this.FindResource("screen_marquee_direction_value_3") as string };
            for (int i = 0; i < values.Length; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Style = this.FindResource("ComboBoxItemMarqueeStyle") as Style;
                item.Content = values[i];
                comboBoxItems.Add(item);
            }
            comboBox_marquee_direction.ItemsSource = comboBoxItems;
            comboBox_marquee_direction.UpdateLayout();
        }

        /// <summary>
        /// Binds both material list boxes straight to the page's collections. Whatever those
        /// collections hold is what the lists show.
        /// </summary>
        private void InitializeMeterialList()
        {
            ListBox_meterial.ItemsSource = m_meterialList;
            ListBox_SelectedItems_meterial.ItemsSource = m_selectedMeterialList;
        }

        /// <summary>
        /// Appends nine layout templates in a fixed order: T1-1 at index 0, T2-1 and T2-2 at
        /// indices 1 and 2, then T3-1 to T3-6 at indices 3 to 8. LoadLayout selects templates by
        /// these positions, so reordering them breaks that mapping.
        /// </summary>
        private void InitializeTemplateLayoutList()
        {
            TemplateLayoutItem layoutItem1 = new TemplateLayoutItem();
            layoutItem1.Name = "T1-1";
            layoutItem1.ImagePath = "/DS_Lite_WPF;component/Resources/t11-n.png";
            layoutItem1.PressedImagePath = "/DS_Lite_WPF;component/Resources/t11-p.png";
            layoutItem1.HoverImagePath = "/DS_Lite_WPF;component/Resources/t11-h.png";
            m_tempLayoutList.Add(layoutItem1);

            // Image names are built from the group digit and the item number, so i = 1 gives
            // "t22-n.png", "t22-p.png" and "t22-h.png".
            for (int i = 0; i < 2; i++)
            {
                string index = (i + 1).ToString();
                TemplateLayoutItem layoutItem = new TemplateLayoutItem();
                layoutItem.Name = "T2-" + index;
                layoutItem.ImagePath = "/DS_Lite_WPF;component/Resources/t2" + index + "-n.png";
                layoutItem.PressedImagePath = "/DS_Lite_WPF;component/Resources/t2" + index + "-p.png";
                layoutItem.HoverImagePath = "/DS_Lite_WPF;component/Resources/t2" + index + "-h.png";
                m_tempLayoutList.Add(layoutItem);
            }

            for (int i = 0; i < 6; i++)
            {
                string index = (i + 1).ToString();
                TemplateLayoutItem layoutItem = new TemplateLayoutItem();
                layoutItem.Name = "T3-" + index;
                layoutItem.ImagePath = "/DS_Lite_WPF;component/Resources/t3" + index + "-n.png";
                layoutItem.PressedImagePath = "/DS_Lite_WPF;component/Resources/t3" + index + "-p.png";
                layoutItem.HoverImagePath = "/DS_Lite_WPF;component/Resources/t3" + index + "-h.png";
                m_tempLayoutList.Add(layoutItem);
            }

            // The selected-template list box is bound to its own collection, separate from the
            // catalog.
            ListBox_template_layout.ItemsSource = m_tempLayoutList;
            ListBox_SelectedItems_template_layout.ItemsSource = m_selectedTempLayoutList;
        }

        /// <summary>
        /// Fills the grid and mask lists in the same order: 4X3, 16X9, 3X4, 9X16. LoadCanvas reads
        /// both lists at indices 0 to 3 and uses the same index for the monitor tab, so all three
        /// orders must stay the same. This must run before LoadCanvas.
        /// </summary>
        private void PrepareCanvasList()
        {
            m_gridList.Add(grid_layout_4X3);
            m_gridList.Add(grid_layout_16X9);
            m_gridList.Add(grid_layout_3X4);
            m_gridList.Add(grid_layout_9X16);
            m_maskList.Add(border_mask_layout_4X3);
            m_maskList.Add(border_mask_layout_16X9);
            m_maskList.Add(border_mask_layout_3X4);
            m_maskList.Add(border_mask_layout_9X16);
        }

        /// <summary>
        /// Picks the preview grid, mask and monitor tab from the current screen's resolution
        /// string, then empties the grid and the splitter and arrow lists before a layout is drawn.
        /// For example, "3X4" selects index 2 of each list and tab 2. The current screen must not
        /// be null.
        /// </summary>
        private void LoadCanvas()
        {
            switch (m_currentScreen.Resolution)
            {
                case "4X3":
                    m_currentMask = m_maskList[0];
                    m_currentGrid = m_gridList[0];
                    tabControl_monitor.SelectedIndex = 0;
                    break;
                case "16X9":
                    m_currentMask = m_maskList[1];
                    m_currentGrid = m_gridList[1];
                    tabControl_monitor.SelectedIndex = 1;
                    break;
                case "3X4":
                    m_currentMask = m_maskList[2];
                    m_currentGrid = m_gridList[2];
                    tabControl_monitor.SelectedIndex = 2;
                    break;
                case "9X16":
                    m_currentMask = m_maskList[3];
                    m_currentGrid = m_gridList[3];
                    tabControl_monitor.SelectedIndex = 3;
                    break;
                // An unmatched resolution string keeps the grid, mask and tab chosen on the
                // previous call, and that grid is still cleared.
                default:
                    break;
            }

            m_currentGrid.Children.Clear();
            m_splitterList.Clear();
            m_arrowList.Clear();
        }

        /// <summary>
        /// Rebuilds the zone previewers for the current screen from the database. The stored zone
        /// count is written into LayoutType and chooses how the zones are built. The method also
        /// selects the matching template in the catalog. With no current screen, it only shows an
        /// alert.
        /// </summary>
        private void LoadLayout()
        {
            if (m_currentScreen == null)
            {   
                Alert(this.FindResource("tip_screen_no_detected") as string);
                return;
            }

            // Old previewers are dropped first, because every branch below adds previewers to this
            // list.
            if (m_zoneList.Count > 0)
            {
                m_zoneList.Clear();
            }

            List<ZoneItem> itemList = new List<ZoneItem>();
            DSLiteDatabaseAPI.GetZonesByScreenID(m_currentScreen.ID, ref itemList);
            // The layout type equals the number of zones stored for the screen. For example, three
            // zone rows make this a type-3 layout.
            m_currentScreen.LayoutType = itemList.Count;

            switch (m_currentScreen.LayoutType)
            {
                // No zones are stored, so two default zones are created and saved (the A/B split
                // with a logo and a marquee). The screen is then switched to the two-zone template
                // at catalog index 2. Every previewer shows its logo and stops any running
                // preview. Mute is checked, and the image layout is redrawn only while the layout
                // tab (tab 1) is open.
                case 0:
                    LoadLayoutType0();
                    ListBox_template_layout.SelectedIndex = 2;
                    for (int i = 0; i < m_zoneList.Count; i++)
                    {
                        ZonePreviewer zonePreviewer = m_zoneList[i];
                        if (zonePreviewer != null)
                        {
                            zonePreviewer.ShowLogo();
                            zonePreviewer.StopPreviewItem();
                            zonePreviewer.StopPreviewPlaylist();
                        }
                    }
                    SwitchToLayoutType2(2);
                    CheckMute();
                    if (tabControl_playlist.SelectedIndex == 1)
                    {
                        RenderImageLayout(false);
                    }
                    if (m_selectedZone != null)
                    {
                        m_selectedZone.UpdateZoneMyself();
                    }
                    // After the defaults are built, the debug label shows how many previewers the
                    // list holds.
                    label_mode_debug.Content = m_zoneList.Count.ToString();
                    break;
                // One zone gives the single-zone template T1-1 at catalog index 0.
                case 1:
                    LoadLayoutType1(itemList[0]);
                    ListBox_template_layout.SelectedIndex = 0;
                    break;
                // For two zones, subtype 1 selects T2-1 at index 1, and any other subtype selects
                // T2-2 at index 2.
                case 2:
                    LoadLayoutType2(ref itemList);
                    if (m_currentScreen.SubType == 1)
                    {
                        ListBox_template_layout.SelectedIndex = 1;
                    }
                    else
                    {
                        ListBox_template_layout.SelectedIndex = 2;
                    }
                    break;
                // For three zones, subtypes 1 to 6 select catalog indices 3 to 8. For example,
                // subtype 4 selects index 6, which is T3-4.
                case 3:
                    LoadLayoutType3(ref itemList);
                    switch (m_currentScreen.SubType)
                    {
                        case 1:
                            ListBox_template_layout.SelectedIndex = 3;
                            break;
                        case 2:
                            ListBox_template_layout.SelectedIndex = 4;
                            break;
                        case 3:
                            ListBox_template_layout.SelectedIndex = 5;
                            break;
                        case 4:
                            ListBox_template_layout.SelectedIndex = 6;
                            break;
                        case 5:
                            ListBox_template_layout.SelectedIndex = 7;
                            break;
                        case 6:
                            ListBox_template_layout.SelectedIndex = 8;
                            break;
                        // An unknown three-zone subtype leaves the catalog selection unchanged.
                        default:
                            break;
                    }
                    break;
                // Four or more zones match no case. The zone list stays empty, and nothing is
                // drawn.
                default:
                    break;
            }
        }

        /// <summary>
        /// Creates two default zones for a screen that has none and saves each one. Each zone gets
        /// a zone row, a layout row linking it to the screen, and an update of the screen's layout
        /// fields to "1" and "0". Each zone also gets a previewer in the grid and a default
        /// playlist entry. Zone A runs from 0 to 80 vertically and zone B from 80 to 100, so
        /// together they cover the full 0 to 100 range across the full width of 100.
        /// </summary>
        private void LoadLayoutType0()
        {
            string msg = null;
            // Rows and columns are removed too, so the new previewers are not placed into cells
            // left over from an earlier layout.
            m_currentGrid.Children.Clear();
            m_currentGrid.RowDefinitions.Clear();
            m_currentGrid.ColumnDefinitions.Clear();

            ZoneItem item0 = new ZoneItem();
            item0.ID = Utility.GuidUtility.NewGuid();
            item0.ZoneName = "A";
            item0.Left = 0;
            item0.Top = 0;
            item0.Width = 100;
            item0.Height = 80;
            item0.IsMute = false;
            item0.IsStretched = false;
            // Return codes from these database calls are not checked, so the previewer is created
            // even if a row was not written.
            DSLiteDatabaseAPI.InsertZone(   item0.ID,
                                            item0.ZoneName, 
                                            item0.Left.ToString(), 
                                            item0.Top.ToString(), 
                                            item0.Width.ToString(), 
                                            item0.Height.ToString(), 
                                            item0.IsMute, 
                                            item0.IsStretched);
            DSLiteDatabaseAPI.InsertLayout(m_currentScreen.ID, item0.ID);
            DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, "1", "0");
            ZonePreviewer zonePreviewer_A = CreateZonePreviewerByItem(item0);
            // NaN is WPF's Auto size, so the previewer takes its size from the grid and not from a
            // fixed value.
            zonePreviewer_A.Width = double.NaN;
            zonePreviewer_A.Height = double.NaN;
            m_zoneList.Add(zonePreviewer_A);
            m_currentGrid.Children.Add(zonePreviewer_A);
            // Zone A gets the sample logo image. The result code and msg are ignored, so a missing
            // file or a database error leaves zone A with no playlist entry.
            AddDefaultImage(zonePreviewer_A, out msg);
            
            ZoneItem item1 = new ZoneItem();
            item1.ID = Utility.GuidUtility.NewGuid();
            item1.ZoneName = "B";
            item1.Left = 0;
            item1.Top = 80;
            item1.Width = 100;
            item1.Height = 20;
            item1.IsMute = false;
            item1.IsStretched = false;
            DSLiteDatabaseAPI.InsertZone(   item1.ID, 
                                            item1.ZoneName, 
                                            item1.Left.ToString(), 
                                            item1.Top.ToString(), 
                                            item1.Width.ToString(), 
                                            item1.Height.ToString(), 
                                            item1.IsMute, 
                                            item1.IsStretched);
            DSLiteDatabaseAPI.InsertLayout(m_currentScreen.ID, item1.ID);
            DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, "1", "0");
            ZonePreviewer zonePreviewer_B = CreateZonePreviewerByItem(item1);
            zonePreviewer_B.Width = double.NaN;
            zonePreviewer_B.Height = double.NaN;
            m_zoneList.Add(zonePreviewer_B);
            m_currentGrid.Children.Add(zonePreviewer_B);
            // Zone B gets a default marquee. As with zone A, a failure is ignored here.
            AddDefaultMarquee(zonePreviewer_B, out msg);
        }

        /// <summary>
        /// Adds the sample logo from the application's Sample folder as an image with a TotalLength
        /// of 5. It then appends the image to the zone's playlist after the zone's highest sequence
        /// number. The method returns 0 when this succeeds, and also when the file does not exist,
        /// in which case nothing is written. It returns -1 with the database error in msg when a
        /// step fails. Rows written by earlier steps are not removed on a later failure.
        /// </summary>
        private int AddDefaultImage(ZonePreviewer zonePreviewer, out string msg)
        {
            msg = null;
            string defaultLogoPath = string.Format(@"{0}\Sample\Gorilla_Logo.png", AppDomain.CurrentDomain.BaseDirectory);
            if (System.IO.File.Exists(defaultLogoPath))
            {
                FileInfo fileInfo = new FileInfo(defaultLogoPath);
                MeterialItem item = new MeterialItem();
                item.ID = Utility.GuidUtility.NewGuid().ToString();
                item.Name = "Gorilla_Logo.png";
                item.FolderPath = System.IO.Path.GetDirectoryName(defaultLogoPath);
                item.FileSize = fileInfo.Length;
                item.Type = "image";
                item.TotalLength = 5;
                if (DSLiteDatabaseAPI.InsertMedia(item.ID, 
                                                    item.Type, 
                                                    item.Name, 
                                                    item.FolderPath, 
                                                    item.TotalLength.ToString(), 
                                                    item.FileSize.ToString(), 
                                                    item.IsMute) != 0)
                {
                    msg = DSLiteDatabaseAPI.ErrorMessage;
                    return -1;
                }
                int maxSeq = 0;
                if (DSLiteDatabaseAPI.GetZoneMaxSeq(zonePreviewer.ID, ref maxSeq) != 0)
                {
                    msg = DSLiteDatabaseAPI.ErrorMessage;
                    return -1;
                }
                // The new entry goes one past the current maximum. If the zone's highest sequence
                // is 3, the logo is inserted at 4.
                if (DSLiteDatabaseAPI.InsertPlaylist(zonePreviewer.ID, item.Type, item.ID, ++maxSeq) != 0)
                {
                    msg = DSLiteDatabaseAPI.ErrorMessage;
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Creates a default marquee (72-point Century Gothic, speed 4, direction 2, white text on
        /// black) and stores it. It then appends the marquee to the zone's playlist. The return
        /// codes and the meaning of msg are the same as in AddDefaultImage.
        /// </summary>
        private int AddDefaultMarquee(ZonePreviewer zonePreviewer, out string msg)
        {
            msg = null;
            MeterialItem item = new MeterialItem();
            item.ID = Guid.NewGuid().ToString();
            // The counter is increased before the name is built and is not rolled back on failure.
            // A count of 2 gives "marquee-3".
            item.Name = "marquee-" + (++m_marqueeCount);
            item.Type = "marquee";
            item.MarqueeText = this.FindResource("screen_marquee_text_default") as string;
            item.FontFamily = "Century Gothic";
            item.FontSize = 72;
            item.Speed = 4;
            item.Direction = 2;
            item.IsCommon = true;
            item.IsBold = false;
            item.IsItalic = false;
            item.IsStrikeThrough = false;
            item.IsUnderline = false;
            item.Background = "#000000";
            item.Foreground = "#FFFFFF";

            // The previewer's size is set from the grid first, because the duration below is
            // worked out from the grid width and the screen width. The stored length therefore
            // depends on the preview scale of the current grid.
            zonePreviewer.PreviewWidth = m_currentGrid.Width;
            zonePreviewer.PreviewHeight = m_currentGrid.Height;
            item.TotalLength = zonePreviewer.GetMarqueeDuration(GetMarqueeVariables(item, m_currentGrid.Width, m_currentScreen.Width));

            if (DSLiteDatabaseAPI.InsertMarquee(item.ID,
                                                item.Type,
                                                item.Name,
                                                item.MarqueeText,
                                                item.Foreground,
                                                item.Background,
                                                item.IsCommon,
                                                item.IsBold,
                                                item.IsItalic,
                                                item.IsStrikeThrough,
                                                item.IsUnderline,
                                                item.Speed.ToString(),
                                                item.Direction.ToString(),
                                                item.FontSize.ToString(),
                                                item.FontFamily,
                                                item.TotalLength.ToString()) != 0)
            {
                msg = DSLiteDatabaseAPI.ErrorMessage;
                return -1;
            }
            // As with the logo, the sequence number is read only after the marquee row exists. The
            // entry is then placed one past the zone's current maximum.
            int maxSeq = 0;
            if (DSLiteDatabaseAPI.GetZoneMaxSeq(zonePreviewer.ID, ref maxSeq) != 0)
            {
                msg = DSLiteDatabaseAPI.ErrorMessage;
                return -1;
            }
            if (DSLiteDatabaseAPI.InsertPlaylist(zonePreviewer.ID, item.Type, item.ID, ++maxSeq) != 0)
            {
                msg = DSLiteDatabaseAPI.ErrorMessage;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Shows a single stored zone as a previewer filling the current grid. The grid is cleared
        /// first, and the screen's layout fields are written as "1" and "0" on every load.
        /// </summary>
        private void LoadLayoutType1(ZoneItem item)
        {
            m_currentGrid.Children.Clear();
            m_currentGrid.RowDefinitions.Clear();
            m_currentGrid.ColumnDefinitions.Clear();
            DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, "1", "0");
            ZonePreviewer zonePreviewer_A = CreateZonePreviewerByItem(item);
            // NaN means Auto, so the single zone stretches to fill the grid.
            zonePreviewer_A.Width = double.NaN;
            zonePreviewer_A.Height = double.NaN;
            m_zoneList.Add(zonePreviewer_A);
            m_currentGrid.Children.Add(zonePreviewer_A);
        }

        /// <summary>
        /// Creates a previewer for each of the two stored zones, in database order, then arranges
        /// them by subtype. A null entry ends the method right away. In that case only the
        /// previewers before it remain in the zone list, and BuildLayoutType2 is never called.
        /// </summary>
        private void LoadLayoutType2(ref List<ZoneItem> items)
        {
            for (int i = 0; i < items.Count; i ++)
            {
                ZoneItem item = items[i];
                if (item == null)
                {
                    return;
                }
                m_zoneList.Add(CreateZonePreviewerByItem(item));
            }
            // The previewers are not added to the grid here. Placing them is left to
            // BuildLayoutType2.
            BuildLayoutType2(m_currentScreen.SubType);
        }

        /// <summary>
        /// Creates a previewer for each stored zone, in database order, and then calls one of three
        /// builders, each handling a pair of subtypes. A null entry returns early without building,
        /// and only the previewers before it remain in the list.
        /// </summary>
        private void LoadLayoutType3(ref List<ZoneItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                ZoneItem item = items[i];
                if (item == null)
                {
                    return;
                }
                m_zoneList.Add(CreateZonePreviewerByItem(item));
            }
            // Subtypes are grouped in pairs: 1 or 2, 3 or 4, and 5 or 6. Each builder receives the
            // exact subtype to tell the two apart.
            if (m_currentScreen.SubType == 1 || m_currentScreen.SubType == 2)
            {
                BuildLayoutType3_1or2(m_currentScreen.SubType);
            }
            else if (m_currentScreen.SubType == 3 || m_currentScreen.SubType == 4)
            {
                BuildLayoutType3_3or4(m_currentScreen.SubType);
            }
            else if (m_currentScreen.SubType == 5 || m_currentScreen.SubType == 6)
            {
                // Any subtype outside 1 to 6 calls no builder, so the previewers stay in the list
                // without being arranged.
                BuildLayoutType3_5or6(m_currentScreen.SubType);
            }
        }
    }
}
