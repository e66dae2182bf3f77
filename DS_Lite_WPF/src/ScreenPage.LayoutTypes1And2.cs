/*
 * Handles the screen page's events for switching between the primary and extended screens,
 * replacing a video or picture item's file, and choosing a layout template, and holds the code
 * that builds the one-zone and two-zone layouts. Each layout switch first sets LayoutType and
 * SubType on m_currentScreen, then saves it and reshapes the zones through the database API, then
 * rebuilds m_currentGrid from m_zoneList, and finally makes sure a zone is selected. The two-zone
 * layout stores its split as a "first;second" percentage template keyed by layout and subtype
 * ("21" or "22"). A splitter drag writes the new percentages back to both zones and to that
 * template, so the next arrangement reads them. Errors in the handlers are caught and appended to
 * CurrentLogger when it exists.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Utility;

using Path = System.Windows.Shapes.Path;


namespace DS_Lite_WPF
{
    /// <summary>
    /// ScreenPage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenPage : Page
    {
        // ----------------------------------------------------- event -----------------------------------------------------

        private void comboBox_screen_playback_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 puts the primary screen into edit and index 1 puts the extended screen into
            // edit. The other screen is moved back to "found" only if it was "found" or "edit", so
            // any other status it has is left alone.
            try
            {
                ComboBox t_comboBox = (ComboBox)sender;
                int t_index = t_comboBox.SelectedIndex;

                switch (t_index)
                {
                    case 0:
                        PrimaryScreen.Status = "edit";
                        // A screen that is playing out always shows the playing text, whatever its
                        // status.
                        if (PrimaryScreen.IsPlayOut)
                        {
                            PrimaryScreen.DisplayText = FindResource("start_status_playing") as string;
                        }
                        else
                        {
                            PrimaryScreen.DisplayText = FindResource("start_status_edit") as string;
                        }

                        // Binding the combo box to the chosen screen, and setting m_currentScreen,
                        // makes every later layout, zone and database call in this class act on
                        // that screen.
                        comboBox_screen_playback.DataContext = PrimaryScreen;

                        m_currentScreen = PrimaryScreen;

                        // Two screens can't both be in edit: if the primary is now edited, an
                        // extended screen left in "edit" is moved back to "found".
                        if (ExtendScreen.Status == "found" || ExtendScreen.Status == "edit")
                        {
                            ExtendScreen.Status = "found";

                            if (ExtendScreen.IsPlayOut)
                            {
                                ExtendScreen.DisplayText = FindResource("start_status_playing") as string;
                            }
                            else
                            {
                                ExtendScreen.DisplayText = FindResource("start_status_found") as string;
                            }
                        }
                        break;
                    case 1:
                        ExtendScreen.Status = "edit";
                        if (ExtendScreen.IsPlayOut)
                        {
                            ExtendScreen.DisplayText = FindResource("start_status_playing") as string;
                        }
                        else
                        {
                            ExtendScreen.DisplayText = FindResource("start_status_edit") as string;
                        }

                        comboBox_screen_playback.DataContext = ExtendScreen;

                        m_currentScreen = ExtendScreen;

                        // Same demotion as above, with the roles swapped: the primary screen drops
                        // from "edit" back to "found".
                        if (PrimaryScreen.Status == "found" || PrimaryScreen.Status == "edit")
                        {
                            PrimaryScreen.Status = "found";

                            if (PrimaryScreen.IsPlayOut)
                            {
                                PrimaryScreen.DisplayText = FindResource("start_status_playing") as string;
                            }
                            else
                            {
                                PrimaryScreen.DisplayText = FindResource("start_status_found") as string;
                            }
                        }
                        break;
                }

                // The items display the DisplayText just changed on both screens, so the list is
                // redrawn to show the new texts.
                comboBox_screen_playback.Items.Refresh();

                // On the second playlist tab the user scenario is set up again before the canvas
                // and layout of the new screen are loaded.
                if (tabControl_playlist.SelectedIndex == 1)
                {
                    InitializeUserScenario();
                }

                LoadCanvas();
                LoadLayout();
                CheckMute();

                // On the first playlist tab every splitter and arrow of the loaded layout is
                // disabled or hidden, so the layout of the newly chosen screen can't be resized
                // there.
                if (tabControl_playlist.SelectedIndex == 0)
                {
                    for (int i = 0; i < m_splitterList.Count; i++)
                    {
                        GridSplitter t_splitter = m_splitterList[i];
                        if (t_splitter != null)
                        {
                            t_splitter.IsEnabled = false;
                        }
                    }

                    for (int i = 0; i < m_splitterSetList.Count; i++)
                    {
                        GridSplitterSet t_splitterSet = m_splitterSetList[i];
                        if (t_splitterSet != null)
                        {
                            t_splitterSet.SetIsEnabled(false);
                            t_splitterSet.Hide();
                        }
                    }

                    for (int i = 0; i < m_arrowList.Count; i++)
                    {
                        Path t_arrow = m_arrowList[i];
                        if (t_arrow != null)
                        {
                            t_arrow.Visibility = Visibility.Hidden;
                        }
                    }

                    for (int i = 0; i < m_arrowSetList.Count; i++)
                    {
                        ArrowSet t_arrowSet = m_arrowSetList[i];
                        if (t_arrowSet != null)
                        {
                            t_arrowSet.Hide();
                        }
                    }
                }

                RenderImageLayout(true);

                // Selects the first zone of the freshly loaded layout. An empty m_zoneList throws
                // here, and the exception is only logged by the catch below.
                m_selectedZone = m_zoneList[0];
                m_selectedZone.ClickMyself();

                // While playback runs, the body mask and playback message are raised to z-index 10
                // over the screen body only when the chosen screen is playing out; otherwise they
                // go back to 0.
                if (IsPlayback)
                {
                    if (t_index == 0)
                    {
                        if (PrimaryScreen.IsPlayOut)
                        {
                            Panel.SetZIndex(border_screen_body_mask, 10);
                            Panel.SetZIndex(grid_playback_message, 10);
                        }
                        else
                        {
                            Panel.SetZIndex(border_screen_body_mask, 0);
                            Panel.SetZIndex(grid_playback_message, 0);
                        }
                    }

                    if (t_index == 1)
                    {
                        if (ExtendScreen.IsPlayOut)
                        {
                            Panel.SetZIndex(border_screen_body_mask, 10);
                            Panel.SetZIndex(grid_playback_message, 10);
                        }
                        else
                        {
                            Panel.SetZIndex(border_screen_body_mask, 0);
                            Panel.SetZIndex(grid_playback_message, 0);
                        }
                    }
                } 
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_screen_playback_SelectionChanged] {0}", ex.Message));
                }
            }
        }

        private void button_video_change_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both a zone and a material item must be selected, because the new file replaces
                // the selected item and is shown in the selected zone.
                if (m_selectedZone == null)
                {
                    Alert(FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                // The mask is shown at z-index 10 while the file dialog is open. Both the success
                // path and the catch hide it again and reset it to 0.
                border_screen_mask.Visibility = Visibility.Visible;
                Panel.SetZIndex(border_screen_mask, 10);

                System.Windows.Forms.OpenFileDialog t_dlg = new System.Windows.Forms.OpenFileDialog();
                t_dlg.Filter = string.Format("{0}(mpg,mpeg,wm,wmv)|*.mpg;*.mpeg;*.wm;*.wmv", FindResource("file_dialog_video_files") as string);
                t_dlg.FilterIndex = 1;
                t_dlg.Multiselect = false;

                // Thumbnails are written to a "Thumbnail" folder under the application base
                // directory. BaseDirectory normally ends with a separator, so plain concatenation
                // works.
                string t_thumbnail_folder = string.Format("{0}Thumbnail", AppDomain.CurrentDomain.BaseDirectory);

                if (t_dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The old thumbnail is cleared and the list redrawn before the new file is
                    // processed, so the list no longer shows the previous image.
                    m_selectedItem.Thumbnail = null;
                    ListBox_meterial.Items.Refresh();

                    string t_fileName = t_dlg.FileNames[0];
                    FileInfo t_info = new FileInfo(t_fileName);

                    m_selectedItem.Name = System.IO.Path.GetFileName(t_fileName);
                    m_selectedItem.FolderPath = System.IO.Path.GetDirectoryName(t_fileName);
                    m_selectedItem.FileSize = t_info.Length;

                    // The thumbnail file name is the full video file name plus ".jpg"; for example
                    // "clip.wmv" gives "<base>Thumbnail\clip.wmv.jpg".
                    string t_thumbnail_fileName = t_thumbnail_folder + "\\" + m_selectedItem.Name + ".jpg";

                    // RenderMedia writes the thumbnail and returns the length that is stored as
                    // TotalLength and turned into the Duration text below.
                    int t_length = VideoUtility.RenderMedia(t_fileName, 1, 0, t_thumbnail_fileName);
                    m_selectedItem.Thumbnail = t_thumbnail_fileName;
                    m_selectedItem.TotalLength = t_length;
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);

                    // A non-zero result means the update failed; the error is logged and the zone
                    // thumbnail is not updated, while the text boxes, list and mask are handled
                    // below as on success.
                    if (SQLite.DSLiteDatabaseAPI.UpdateMedia(m_selectedItem.ID, m_selectedItem.Name, m_selectedItem.FolderPath, m_selectedItem.TotalLength.ToString(), m_selectedItem.FileSize.ToString(), m_selectedItem.IsMute) != 0)
                    {
                        if (CurrentLogger != null)
                        {
                            CurrentLogger.Append(string.Format("[ScreenPage] [button_video_change_Click] {0}", SQLite.DSLiteDatabaseAPI.ErrorMessage));
                        }
                    }
                    else
                    {
                        m_selectedZone.ShowMediaThumbnail(m_selectedItem.Thumbnail, m_selectedItem.Angle);
                    }
                }

                // These text boxes are filled even when the dialog is cancelled, so they then show
                // the values the selected item already had.
                textBox_video_name.Text = m_selectedItem.Name;
                textBox_video_path.Text = FindResource("screen_video_path_title") + "  " + m_selectedItem.FolderPath;

                // Duration is split on ':' and its first two parts are shown as minutes and
                // seconds. This depends on the format produced by SecondsToTimeString2 having at
                // least two parts.
                string[] toArray = m_selectedItem.Duration.Split(':');

                textBox_video_duration.Text = FindResource("screen_video_total_length_title") + "  " + toArray[0] + FindResource("screen_time_unit_minute") + " " + toArray[1] + FindResource("screen_time_unit_second");

                ListBox_meterial.Items.Refresh();

                Panel.SetZIndex(border_screen_mask, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_video_change_Click] {0}", ex.Message));
                }

                Panel.SetZIndex(border_screen_mask, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Works like the video change, except that the picture file itself becomes the thumbnail
        /// and TotalLength is saved unchanged.
        /// </summary>
        private void button_picture_change_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                border_screen_mask.Visibility = Visibility.Visible;
                Panel.SetZIndex(border_screen_mask, 10);

                System.Windows.Forms.OpenFileDialog t_dlg = new System.Windows.Forms.OpenFileDialog();
                t_dlg.Filter = string.Format("{0}(jpg,png,gif,tif)|*.jpg;*.png;*.gif;*.tif", FindResource("file_dialog_picture_files") as string);
                t_dlg.FilterIndex = 1;
                t_dlg.Multiselect = false;

                string t_thumbnail_folder = string.Format("{0}Thumbnail", AppDomain.CurrentDomain.BaseDirectory);

                if (t_dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    m_selectedItem.Thumbnail = null;
                    ListBox_meterial.Items.Refresh();

                    string t_fileName = t_dlg.FileNames[0];
                    FileInfo t_info = new FileInfo(t_fileName);

                    m_selectedItem.Name = System.IO.Path.GetFileName(t_fileName);
                    m_selectedItem.FolderPath = System.IO.Path.GetDirectoryName(t_fileName);
                    m_selectedItem.FileSize = t_info.Length;
                    // No thumbnail is rendered for a picture: the chosen file path itself is shown
                    // in the list and in the zone.
                    m_selectedItem.Thumbnail = t_fileName;

                    // A non-zero result means the update failed; it is logged and the zone keeps
                    // showing the old picture, while the text boxes, list and mask are handled
                    // below as on success.
                    if (SQLite.DSLiteDatabaseAPI.UpdateMedia(m_selectedItem.ID, m_selectedItem.Name, m_selectedItem.FolderPath, m_selectedItem.TotalLength.ToString(), m_selectedItem.FileSize.ToString(), m_selectedItem.IsMute) != 0)
                    {
                        if (CurrentLogger != null)
                        {
                            CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_change_Click] {0}", SQLite.DSLiteDatabaseAPI.ErrorMessage));
                        }
                    }
                    else
                    {
                        m_selectedZone.ShowMediaThumbnail(m_selectedItem.Thumbnail, m_selectedItem.Angle);
                    }
                }

                textBox_picture_name.Text = m_selectedItem.Name;
                textBox_picture_path.Text = FindResource("screen_picture_path_title") + "  " + m_selectedItem.FolderPath;

                ListBox_meterial.Items.Refresh();

                Panel.SetZIndex(border_screen_mask, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_change_Click] {0}", ex.Message));
                }

                Panel.SetZIndex(border_screen_mask, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
            }
        }

        private void ListBox_template_layout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListBox t_listBox = (ListBox)sender;

                // An empty template list only raises an alert. A SelectedIndex below zero means
                // the selection was cleared, and that is ignored.
                if (t_listBox.Items.Count == 0)
                {
                    Alert(FindResource("tip_screen_no_any_item") as string);
                    return;
                }

                if (t_listBox.SelectedIndex < 0)
                {
                    return;
                }

                // Choosing a template with fewer zones than the current one asks for confirmation
                // first: layout 2 to index 0, or layout 3 to any index below 3. The answer is read
                // from alertWindow.IsCancel after Alert returns.
                if (t_listBox.SelectedIndex == 0 && m_currentScreen.LayoutType == 2)
                {
                    Alert(FindResource("tip_zone_decrease") as string);
                    if (alertWindow.IsCancel)
                    {
                        // Restores the list to the current layout. For layout 2 the index is 0 +
                        // SubType, so subtype 1 or 2 gives index 1 or 2. Assigning SelectedIndex
                        // raises this handler again, and at that index no prompt appears.
                        t_listBox.SelectedIndex = (m_currentScreen.LayoutType - 2) + m_currentScreen.SubType;
                        return;
                    }
                }
                else if (t_listBox.SelectedIndex < 3 && m_currentScreen.LayoutType == 3)
                {
                    Alert(FindResource("tip_zone_decrease") as string);
                    if (alertWindow.IsCancel)
                    {
                        // For layout 3 the index is 2 + SubType, so subtypes 1 to 6 give indexes 3
                        // to 8, the same mapping used by the switch below.
                        t_listBox.SelectedIndex = (m_currentScreen.LayoutType - 1) + m_currentScreen.SubType;
                        return;
                    }
                }

                // Every zone stops its item and playlist previews and shows its logo before the
                // grid is rebuilt.
                for (int i = 0; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer t_zone = m_zoneList[i];
                    if (t_zone != null)
                    {
                        t_zone.ShowLogo();
                        t_zone.StopPreviewItem();
                        t_zone.StopPreviewPlaylist();
                    }
                }

                // Maps list indexes to layouts: 0 is one zone, 1 and 2 are the two-zone subtypes,
                // and 3 to 8 are layout 3 with subtypes 1 to 6, handled in pairs by three
                // builders.
                switch (t_listBox.SelectedIndex)
                {
                    case 0:
                        SwitchToLayoutType1();
                        break;
                    case 1:
                        SwitchToLayoutType2(1);
                        break;
                    case 2:
                        SwitchToLayoutType2(2);
                        break;
                    case 3:
                        SwitchToLayoutType3_1or2(1);
                        break;
                    case 4:
                        SwitchToLayoutType3_1or2(2);
                        break;
                    case 5:
                        SwitchToLayoutType3_3or4(3);
                        break;
                    case 6:
                        SwitchToLayoutType3_3or4(4);
                        break;
                    case 7:
                        SwitchToLayoutType3_5or6(5);
                        break;
                    case 8:
                        SwitchToLayoutType3_5or6(6);
                        break;
                }

                CheckMute();

                if (tabControl_playlist.SelectedIndex == 1)
                {
                    // On the second playlist tab the layout image is redrawn, passing false.
                    RenderImageLayout(false);
                }
                
                if (m_selectedZone != null)
                {
                    m_selectedZone.UpdateZoneMyself();
                }

                // Shows the zone count after the switch in a debug label.
                label_mode_debug.Content = m_zoneList.Count.ToString();
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [ListBox_template_layout_SelectionChanged] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Turns the screen into one zone "A" that covers 0,0 to 100,100 percent, removes every
        /// other zone from the database and from m_zoneList, and puts A alone into an empty grid.
        /// </summary>
        private void SwitchToLayoutType1()
        {
            try
            {
                m_currentScreen.LayoutType = 1;
                m_currentScreen.SubType = 0;

                // The new layout is saved first. If the save returns non-zero, the error is logged
                // and the zones and grid are left unchanged.
                if (SQLite.DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, m_currentScreen.LayoutType.ToString(), m_currentScreen.SubType.ToString()) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [SwitchToLayoutType1] {0}", SQLite.DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                // Zones from index 1 onward are deleted by ID before the list is trimmed to its
                // first entry, so each deletion still sees its zone.
                if (m_zoneList.Count > 1)
                {
                    for (int i = 1; i < m_zoneList.Count; i++)
                    {
                        ZonePreviewer t_zone = m_zoneList[i];
                        if (t_zone != null)
                        {
                            DeleteZone(t_zone.ID);
                        }
                    }

                    ChangeZone(0, "A", 0, 0, 100, 100);
                    m_zoneList.RemoveRange(1, m_zoneList.Count - 1);
                }
                else if (m_zoneList.Count == 1)
                {
                    ChangeZone(0, "A", 0, 0, 100, 100);
                }

                m_currentGrid.Children.Clear();
                m_currentGrid.RowDefinitions.Clear();
                m_currentGrid.ColumnDefinitions.Clear();

                ZonePreviewer t_previewer = m_zoneList[0];
                t_previewer.ZoneName = "A";
                // NaN width and height make the previewer size to its grid cell instead of keeping
                // a fixed size from an earlier layout.
                t_previewer.Width = double.NaN;
                t_previewer.Height = double.NaN;

                m_currentGrid.Children.Add(t_previewer);

                // If the selected zone no longer exists in m_zoneList, the last remaining zone is
                // selected and clicked; in this layout that is zone A.
                bool t_isFound = false;
                for (int i = 0; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer t_zone = m_zoneList[i];
                    if (t_zone != null && m_selectedZone != null)
                    {
                        if (t_zone.ID == m_selectedZone.ID)
                        {
                            t_isFound = true;
                            break;
                        }
                    }
                }

                if (!t_isFound)
                {
                    m_selectedZone = m_zoneList[m_zoneList.Count - 1];
                    m_selectedZone.ClickMyself();
                }

                // Marquee lengths are recalculated only after the screen's data has loaded.
                if (m_currentScreen.IsDataLoaded)
                {
                    UpdateAllZoneMarqueeLength();
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [SwitchToLayoutType1] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Two-zone layout. Subtype 1 places A and B side by side and subtype 2 stacks them. The
        /// zones are reshaped in the database first, then the grid is built from their percentages.
        /// </summary>
        private void SwitchToLayoutType2(int subType)
        {
            try
            {
                m_currentScreen.LayoutType = 2;
                m_currentScreen.SubType = subType;

                // Arrange reads m_currentScreen.LayoutType and SubType to build its template key,
                // so both must be set before this call.
                ArrangeLayoutType2(subType);

                BuildLayoutType2(subType);

                bool t_isFound = false;
                for (int i = 0; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer t_zone = m_zoneList[i];
                    if (t_zone != null && m_selectedZone != null)
                    {
                        if (t_zone.ID == m_selectedZone.ID)
                        {
                            t_isFound = true;
                            break;
                        }
                    }
                }

                // If the previously selected zone was removed, the last zone, B, becomes the
                // selection.
                if (!t_isFound)
                {
                    m_selectedZone = m_zoneList[m_zoneList.Count - 1];
                    m_selectedZone.ClickMyself();
                }

                if (m_currentScreen.IsDataLoaded)
                {
                    UpdateAllZoneMarqueeLength();
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [SwitchToLayoutType2] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Sets the two zones' percentages from the saved template, or from 80/20 when none is
        /// saved, and trims or adds zones until exactly A and B exist.
        /// </summary>
        private void ArrangeLayoutType2(int subType)
        {
            // The template key joins layout and subtype, giving "21" or "22", the same keys the
            // splitter drag handler saves under.
            string t_code = String.Format("{0}{1}", m_currentScreen.LayoutType, m_currentScreen.SubType);
            string t_template = null;

            SQLite.DSLiteDatabaseAPI.GetTemplate(m_currentScreen.ID, t_code, ref t_template);

            int t_first = 80;
            int t_second = 20;

            // The template is "first;second". For example "70;30" with subtype 1 gives A at
            // 0,0,70,100 and B at 70,0,30,100; with subtype 2, A gets 0,0,100,70 and B gets
            // 0,70,100,30.
            if (!String.IsNullOrEmpty(t_template))
            {
                string[] ratio = t_template.Split(';');

                t_first = Convert.ToInt32(ratio[0]);
                t_second = Convert.ToInt32(ratio[1]);
            }

            SQLite.DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, m_currentScreen.LayoutType.ToString(), m_currentScreen.SubType.ToString());

            // With fewer than two zones A is reshaped and B is added. With exactly two, both are
            // reshaped. With more, the extra zones are deleted first and the list is trimmed to
            // two.
            if (m_zoneList.Count < 2)
            {
                switch (subType)
                {
                    case 1:
                        ChangeZone(0, "A", 0, 0, t_first, 100);
                        AddZone("B", t_first, 0, t_second, 100);
                        break;
                    case 2:
                        ChangeZone(0, "A", 0, 0, 100, t_first);
                        AddZone("B", 0, t_first, 100, t_second);
                        break;
                }
            }
            else if (m_zoneList.Count == 2)
            {
                switch (subType)
                {
                    case 1:
                        ChangeZone(0, "A", 0, 0, t_first, 100);
                        ChangeZone(1, "B", t_first, 0, t_second, 100);
                        break;
                    case 2:
                        ChangeZone(0, "A", 0, 0, 100, t_first);
                        ChangeZone(1, "B", 0, t_first, 100, t_second);
                        break;
                }
            }
            else
            {
                // Deleting from index 2 by ID before RemoveRange keeps A and B, which are reused
                // with their existing IDs.
                for (int i = 2; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer t_zone = m_zoneList[i];
                    if (t_zone != null)
                    {
                        DeleteZone(t_zone.ID); 
                    }
                }

                m_zoneList.RemoveRange(2, m_zoneList.Count - 2);

                switch (subType)
                {
                    case 1:
                        ChangeZone(0, "A", 0, 0, t_first, 100);
                        ChangeZone(1, "B", t_first, 0, t_second, 100);
                        break;
                    case 2:
                        ChangeZone(0, "A", 0, 0, 100, t_first);
                        ChangeZone(1, "B", 0, t_first, 100, t_second);
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds m_currentGrid from zones 0 and 1, with a 3-pixel splitter track between two
        /// star-sized tracks whose weights are the zones' percentages.
        /// </summary>
        private void BuildLayoutType2(int subType)
        {
            m_currentGrid.Children.Clear();
            m_currentGrid.RowDefinitions.Clear();
            m_currentGrid.ColumnDefinitions.Clear();

            // The splitter and arrow sets of the previous layout are dropped, so only this
            // layout's one pair is listed afterwards.
            m_splitterSetList.Clear();
            m_arrowSetList.Clear();

            ZonePreviewer t_previewer_A = m_zoneList[0];
            t_previewer_A.ZoneName = "A";
            t_previewer_A.Width = double.NaN;
            t_previewer_A.Height = double.NaN;

            ZonePreviewer t_previewer_B = m_zoneList[1];
            t_previewer_B.ZoneName = "B";
            t_previewer_B.Width = double.NaN;
            t_previewer_B.Height = double.NaN;

            // The single splitter is shared by both subtypes. Its drag handlers save the new split
            // and keep marquees and the selected zone's position up to date.
            GridSplitter t_gridSplitter = new GridSplitter();
            t_gridSplitter.Background = Brushes.Red;
            t_gridSplitter.FocusVisualStyle = null;
            t_gridSplitter.VerticalAlignment = VerticalAlignment.Stretch;
            t_gridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
            t_gridSplitter.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(gridSplitter_Type2_DragCompleted);
            t_gridSplitter.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(gridSplitter_Type2_DragDelta);

            switch (subType)
            {
                case 1:
                    {
                        ColumnDefinition t_columnDefinition1 = new ColumnDefinition();
                        // Star widths divide the space left over after the 3-pixel column by the
                        // zones' percentages; for example Width_PT values of 80 and 20 give an
                        // 80:20 split.
                        t_columnDefinition1.Width = new GridLength(t_previewer_A.Width_PT, GridUnitType.Star);

                        ColumnDefinition t_columnDefinition2 = new ColumnDefinition();
                        t_columnDefinition2.Width = new GridLength(3, GridUnitType.Pixel);

                        ColumnDefinition t_columnDefinition3 = new ColumnDefinition();
                        t_columnDefinition3.Width = new GridLength(t_previewer_B.Width_PT, GridUnitType.Star);

                        m_currentGrid.ColumnDefinitions.Add(t_columnDefinition1);
                        m_currentGrid.ColumnDefinitions.Add(t_columnDefinition2);
                        m_currentGrid.ColumnDefinitions.Add(t_columnDefinition3);

                        Grid.SetRow(t_previewer_A, 0);
                        Grid.SetColumn(t_previewer_A, 0);
                        // A spans columns 0 and 1 and B spans columns 1 and 2, so both zones reach
                        // under the 3-pixel splitter column and meet with no gap.
                        Grid.SetColumnSpan(t_previewer_A, 2);

                        m_currentGrid.Children.Add(t_previewer_A);

                        // Arrows sit in A's own column and in B's own column; in subtype 2 they
                        // sit in A's row and B's row. Each pair is grouped below as an ArrowSet at
                        // z-index 75.
                        Path t_arrow1 = GetArrow("right");

                        Grid.SetRow(t_arrow1, 0);
                        Grid.SetColumn(t_arrow1, 0);

                        m_currentGrid.Children.Add(t_arrow1);

                        Grid.SetRow(t_previewer_B, 0);
                        Grid.SetColumn(t_previewer_B, 1);
                        Grid.SetColumnSpan(t_previewer_B, 2);

                        m_currentGrid.Children.Add(t_previewer_B);

                        Path t_arrow2 = GetArrow("left");

                        Grid.SetRow(t_arrow2, 0);
                        Grid.SetColumn(t_arrow2, 2);

                        m_currentGrid.Children.Add(t_arrow2);

                        GridSplitterSet t_groupSplitter = new GridSplitterSet();
                        t_groupSplitter.Name = "21_center";
                        t_groupSplitter.Splitter = t_gridSplitter;
                        t_groupSplitter.Set(0, 1, 1, 1);

                        // The splitter is added after the previewers and arrows, so at equal
                        // z-index it draws above them and receives the drag.
                        m_currentGrid.Children.Add(t_gridSplitter);
                        m_splitterSetList.Add(t_groupSplitter);

                        ArrowSet t_arrowSet = new ArrowSet();
                        t_arrowSet.Name = "21_center";
                        t_arrowSet.Right = t_arrow1;
                        t_arrowSet.Left = t_arrow2;
                        t_arrowSet.SetZIndex(75);

                        m_arrowSetList.Add(t_arrowSet);
                    }
                    break;
                case 2:
                    {
                        RowDefinition t_rowDefinition1 = new RowDefinition();
                        // Same arrangement as subtype 1, using rows: A's and B's Height_PT values
                        // become the star heights on either side of a 3-pixel row.
                        t_rowDefinition1.Height = new GridLength(t_previewer_A.Height_PT, GridUnitType.Star);

                        RowDefinition t_rowDefinition2 = new RowDefinition();
                        t_rowDefinition2.Height = new GridLength(3, GridUnitType.Pixel);

                        RowDefinition t_rowDefinition3 = new RowDefinition();
                        t_rowDefinition3.Height = new GridLength(t_previewer_B.Height_PT, GridUnitType.Star);

                        m_currentGrid.RowDefinitions.Add(t_rowDefinition1);
                        m_currentGrid.RowDefinitions.Add(t_rowDefinition2);
                        m_currentGrid.RowDefinitions.Add(t_rowDefinition3);

                        Grid.SetRow(t_previewer_A, 0);
                        Grid.SetColumn(t_previewer_A, 0);
                        // A spans rows 0 and 1 and B spans rows 1 and 2, so both zones overlap the
                        // splitter row.
                        Grid.SetRowSpan(t_previewer_A, 2);

                        m_currentGrid.Children.Add(t_previewer_A);

                        Path t_arrow1 = GetArrow("bottom");

                        Grid.SetRow(t_arrow1, 0);
                        Grid.SetColumn(t_arrow1, 0);

                        m_currentGrid.Children.Add(t_arrow1);

                        Grid.SetRow(t_previewer_B, 1);
                        Grid.SetColumn(t_previewer_B, 0);
                        Grid.SetRowSpan(t_previewer_B, 2);

                        m_currentGrid.Children.Add(t_previewer_B);

                        Path t_arrow2 = GetArrow("top");

                        Grid.SetRow(t_arrow2, 2);
                        Grid.SetColumn(t_arrow2, 0);

                        m_currentGrid.Children.Add(t_arrow2);

                        GridSplitterSet t_groupSplitter = new GridSplitterSet();
                        t_groupSplitter.Name = "22_center";
                        t_groupSplitter.Splitter = t_gridSplitter;
                        t_groupSplitter.Set(1, 1, 0, 1);

                        m_currentGrid.Children.Add(t_gridSplitter);
                        m_splitterSetList.Add(t_groupSplitter);

                        ArrowSet t_arrowSet = new ArrowSet();
                        t_arrowSet.Name = "22_center";
                        t_arrowSet.Bottom = t_arrow1;
                        t_arrowSet.Top = t_arrow2;
                        t_arrowSet.SetZIndex(75);

                        m_arrowSetList.Add(t_arrowSet);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on every drag step: every zone updates its marquee, and the selected zone, if any,
        /// updates its position, so both follow the moving splitter live.
        /// </summary>
        private void gridSplitter_Type2_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            for (int i = 0; i < m_zoneList.Count; i++)
            {
                ZonePreviewer t_zone = m_zoneList[i];
                if (t_zone != null)
                {
                    t_zone.UpdateMarqueeMyself(); 
                }
            }

            if (m_selectedZone == null)
            {
                return;
            }

            m_selectedZone.UpdateZonePositionMyself();
        }

        /// <summary>
        /// When a drag ends, the new star sizes are turned into whole percentages. Both zones and
        /// the "21" or "22" template are saved, so a later rearrangement keeps the split.
        /// </summary>
        private void gridSplitter_Type2_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            string t_template = null;

            switch (m_currentScreen.SubType)
            {
                case 1:
                    {
                        var t_column_A = m_currentGrid.ColumnDefinitions[0];
                        var t_column_B = m_currentGrid.ColumnDefinitions[2];

                        var t_first = m_zoneList[0];
                        // A's share is A*100/(A+B), rounded to the nearest integer by
                        // Convert.ToInt32. For example, tracks of 450 and 150 give 75, so B starts
                        // at 75 with width 25 and the template becomes "75;25".
                        t_first.Width_PT = Convert.ToInt32((t_column_A.Width.Value * 100) / (t_column_A.Width.Value + t_column_B.Width.Value));
                        SQLite.DSLiteDatabaseAPI.UpdateZone(t_first.ID, t_first.Left_PT.ToString(), t_first.Top_PT.ToString(), t_first.Width_PT.ToString(), t_first.Height_PT.ToString());

                        var t_second = m_zoneList[1];
                        // B is derived from A, so the two percentages always add up to 100.
                        t_second.Left_PT = t_first.Width_PT;
                        t_second.Width_PT = 100 - t_first.Width_PT;
                        SQLite.DSLiteDatabaseAPI.UpdateZone(t_second.ID, t_second.Left_PT.ToString(), t_second.Top_PT.ToString(), t_second.Width_PT.ToString(), t_second.Height_PT.ToString());

                        t_template = (t_first.Width_PT) + ";" + (t_second.Width_PT);
                        SQLite.DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "21", t_template);
                    }
                    break;
                case 2:
                    {
                        var t_row_A = m_currentGrid.RowDefinitions[0];
                        var t_row_B = m_currentGrid.RowDefinitions[2];

                        var t_first = m_zoneList[0];
                        // Same calculation for stacked zones: A's height share sets B's top, and
                        // B's height is what remains of 100.
                        t_first.Height_PT = Convert.ToInt32((t_row_A.Height.Value * 100) / (t_row_A.Height.Value + t_row_B.Height.Value));
                        SQLite.DSLiteDatabaseAPI.UpdateZone(t_first.ID, t_first.Left_PT.ToString(), t_first.Top_PT.ToString(), t_first.Width_PT.ToString(), t_first.Height_PT.ToString());

                        var t_second = m_zoneList[1];
                        t_second.Top_PT = t_first.Height_PT;
                        t_second.Height_PT = 100 - t_first.Height_PT;
                        SQLite.DSLiteDatabaseAPI.UpdateZone(t_second.ID, t_second.Left_PT.ToString(), t_second.Top_PT.ToString(), t_second.Width_PT.ToString(), t_second.Height_PT.ToString());

                        t_template = (t_first.Height_PT) + ";" + (t_second.Height_PT);
                        SQLite.DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "22", t_template);
                    }
                    break;
            }

            for (int i = 0; i < m_zoneList.Count; i++)
            {
                ZonePreviewer t_zone = m_zoneList[i];
                if (t_zone != null)
                {
                    t_zone.UpdateMarqueeMyself(); 
                }
            }

            // Marquee lengths are recalculated only when a zone is selected, because the method
            // returns early otherwise.
            if (m_selectedZone == null)
            {
                return;
            }

            m_selectedZone.UpdateZonePositionMyself();

            UpdateAllZoneMarqueeLength();
        }

        /// <summary>
        /// Switches to layout 3 with subtype 1 or 2: it sets the type, arranges and builds the
        /// zones, then updates the splitters and arrows for the selected zone's name when a zone is
        /// selected.
        /// </summary>
        private void SwitchToLayoutType3_1or2(int subType)
        {
            try
            {
                m_currentScreen.LayoutType = 3;
                m_currentScreen.SubType = subType;

                // As in layout 2, LayoutType and SubType are set before Arrange runs.
                ArrangeLayoutType3_1or2(subType);

                BuildLayoutType3_1or2(subType);

                if (m_selectedZone != null)
                {
                    UpdateSplitterWithArrow(m_selectedZone.ZoneName);
                }

                if (m_currentScreen.IsDataLoaded)
                {
                    UpdateAllZoneMarqueeLength();
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [SwitchToLayoutType3_1or2] {0}", ex.Message));
                }
            }
        }
    }
}
