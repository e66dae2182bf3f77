/*
 * Drives the playback and layout-preview side of the screen page. Edits to the selected item's
 * length or picture angle are written to the database before the item and list are updated.
 * Play/stop launches or kills one external player process per output screen and toggles the page's
 * locked playing state. External player callbacks set ready flags or swap a player for its twin
 * executable under a lock. Layout preview saves and plays every zone behind raised masks, and
 * stopping it restores what it recorded: mute flags, selected splitter and arrow names, and the
 * selected zone.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SQLite;
using Utility;

namespace DS_Lite_WPF
{
    /// <summary>
    /// ScreenPage.xaml 的互動邏輯
    /// </summary>
    public partial class ScreenPage : Page
    {
        /// <summary>
        /// Builds a 10x10 red triangular marker for one edge of a cell. The dock string selects
        /// both the triangle shape and the alignment that pins it to that edge. Returns null if
        /// building it throws, so callers must check the result before adding it to a panel.
        /// </summary>
        private System.Windows.Shapes.Path GetArrow(string dock)
        {
            System.Windows.Shapes.Path arrow;

            try
            {
                arrow = new System.Windows.Shapes.Path();
                arrow.Fill = Brushes.Red;
                arrow.Width = 10;
                arrow.Height = 10;
                arrow.Margin = new Thickness(2);

                // Each triangle has its base on the named edge and its tip at the centre point
                // (5,5), so it points inward. Only the four lower-case strings are matched.
                switch (dock)
                {
                    case "right":
                        // For "right" the base runs from (10,0) to (10,10) on the right edge, so
                        // the tip at (5,5) points left toward the cell centre.
                        arrow.Data = Geometry.Parse("M 10 0 L 5 5 L 10 10 Z");
                        arrow.HorizontalAlignment = HorizontalAlignment.Right;
                        arrow.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case "left":
                        arrow.Data = Geometry.Parse("M 0 0 L 5 5 L 0 10 Z");
                        arrow.HorizontalAlignment = HorizontalAlignment.Left;
                        arrow.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case "top":
                        arrow.Data = Geometry.Parse("M 0 0 L 5 5 L 10 0 Z");
                        arrow.HorizontalAlignment = HorizontalAlignment.Center;
                        arrow.VerticalAlignment = VerticalAlignment.Top;
                        break;
                    case "bottom":
                        arrow.Data = Geometry.Parse("M 0 10 L 5 5 L 10 10 Z");
                        arrow.HorizontalAlignment = HorizontalAlignment.Center;
                        arrow.VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                    // Any other dock string leaves Data unset and the alignment at its default, so
                    // the path exists but draws nothing.
                    default:
                        break;
                }
            }
            catch ( Exception ex )
            {
                if(CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [GetArrow] {0}", ex.Message));

                // Null is the failure signal, after the message has been logged.
                arrow = null;
            }

            return arrow;
        }

        /// <summary>
        /// Turns the minutes box into a stored content length for the selected item, combining it
        /// with the item's current seconds text. The database is updated first; the in-memory item
        /// and the list are changed only if that write returns 0.
        /// </summary>
        private void textBox_minute_value_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Both a zone and an item within it must be selected, otherwise nothing is
                // computed and only an alert is shown.
                if(m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }
                else
                {
                    if(m_selectedItem == null)
                    {
                        Alert(this.FindResource("tip_screen_no_item_selected") as string);
                        return;
                    }
                }

                TextBox tb = (TextBox)sender;

                // An empty box counts as zero. Setting Text here raises TextChanged again, so the
                // handler re-runs with "0".
                if (String.IsNullOrEmpty(tb.Text))
                    tb.Text = "0";

                // The last character is dropped, on the basis that the newest keystroke made the
                // text non-numeric, e.g. "12a" becomes "12". That assignment also raises
                // TextChanged again.
                if (!FormatUtility.IsNumber(tb.Text))
                {
                    Alert(this.FindResource("tip_screen_not_number") as string);
                    tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                    return;
                }

                // Worked example: minutes "2" with a stored Seconds of "30" gives 2 * 60 + 30 =
                // 150 seconds, sent to the database as the string "150".
                int seconds = (Convert.ToInt32(tb.Text) * 60) + Convert.ToInt32(m_selectedItem.Seconds);
                // A non-zero result means the write failed. The failure is logged and the item
                // keeps its old length, so memory and database stay in step.
                int result = DSLiteDatabaseAPI.UpdateMediaContentLength(m_selectedItem.ID, seconds.ToString());
                
                if(result != 0)
                {
                    if(CurrentLogger != null)
                        CurrentLogger.Append(string.Format("[ScreenPage] [textBox_minute_value_TextChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));

                    return;
                }

                // TotalLength holds the same seconds that were stored, and Duration is the
                // formatted text derived from it for display.
                m_selectedItem.TotalLength = Convert.ToDouble(seconds);
                m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);
                m_selectedItem.Minutes = tb.Text;
                // Refresh re-reads the bound items, so the list shows the new duration.
                ListBox_meterial.Items.Refresh();
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [textBox_minute_value_TextChanged] {0}", ex.Message));
            }
        }

        /// <summary>
        /// The seconds counterpart of the minutes handler. It caps the value below 60 and combines
        /// it with the item's stored Minutes text before writing the length.
        /// </summary>
        private void textBox_second_value_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if(m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }
                else
                {
                    if(m_selectedItem == null)
                    {
                        Alert(this.FindResource("tip_screen_no_item_selected") as string);
                        return;
                    }
                }

                TextBox tb = (TextBox)sender;

                if (String.IsNullOrEmpty(tb.Text))
                    tb.Text = "0";

                if (!FormatUtility.IsNumber(tb.Text))
                {
                    Alert(this.FindResource("tip_screen_not_number") as string);
                    tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                    return;
                }

                int tmpSecond = Convert.ToInt32(tb.Text);

                // Values of 60 or more are shown as "59". Reassigning Text re-raises TextChanged,
                // so the capped value is also processed by a nested call before this one continues
                // with it.
                if (tmpSecond >= 60)
                    tb.Text = "59";

                // Example: Minutes "1" and a typed "75" is capped to "59", giving 1 * 60 + 59 =
                // 119 seconds.
                int seconds = (Convert.ToInt32(m_selectedItem.Minutes) * 60) + Convert.ToInt32(tb.Text);
                int result = DSLiteDatabaseAPI.UpdateMediaContentLength(m_selectedItem.ID, seconds.ToString());

                if (result != 0)
                {
                    if(CurrentLogger != null)
                        CurrentLogger.Append(string.Format("[ScreenPage] [textBox_second_value_TextChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }

                m_selectedItem.TotalLength = Convert.ToDouble(seconds);
                m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);
                // Seconds stores the possibly capped text, which the minutes handler reads for its
                // own sum.
                m_selectedItem.Seconds = tb.Text;
                ListBox_meterial.Items.Refresh();
            }
            catch ( Exception ex )
            {
                if(CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [textBox_second_value_TextChanged] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Rotates the selected item's picture a quarter turn clockwise. The angle is persisted
        /// first and then the zone thumbnail is redrawn with it.
        /// </summary>
        private void button_picture_clockwise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }
                else
                {
                    if(m_selectedItem == null)
                    {
                        Alert(this.FindResource("tip_screen_no_item_selected") as string);
                        return;
                    }
                }

                // The angle stays in 0..270 when it starts there: 270 + 90 = 360, and 360 % 360 =
                // 0.
                int angle = (m_selectedItem.Angle + 90) % 360;
                int result = DSLiteDatabaseAPI.UpdateMediaAngle(m_selectedItem.ID, angle.ToString());

                if(result != 0)
                {
                    if(CurrentLogger != null)
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_clockwise_Click] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }
                // The item takes the new angle only once it is stored.
                m_selectedItem.Angle = angle;

                // Redraws the zone with the already updated angle so the preview matches the
                // stored value.
                m_selectedZone.ShowMediaThumbnail(m_selectedItem.Thumbnail, m_selectedItem.Angle);
                ListBox_meterial.Items.Refresh();
            }
            catch (Exception ex)
            {
                if( CurrentLogger != null )
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_clockwise_Click] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Rotates the selected item a quarter turn counter-clockwise, with the same guard,
        /// persist-then-apply order and redraw as the clockwise handler.
        /// </summary>
        private void button_picture_counter_clockwise_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }
                else
                {
                    if(m_selectedItem == null)
                    {
                        Alert(this.FindResource("tip_screen_no_item_selected") as string);
                        return;
                    }
                }

                // C# % keeps the sign of the left operand, so starting from 0 this gives -90.
                // Repeated presses give -180, -270, then 0, and the stored value can be negative.
                int angle = (m_selectedItem.Angle - 90) % 360;
                int result = DSLiteDatabaseAPI.UpdateMediaAngle(m_selectedItem.ID, angle.ToString());

                if(result != 0)
                {
                    if(CurrentLogger != null)
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_counter_clockwise_Click] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }
                // The item takes the new angle only once it is stored.
                m_selectedItem.Angle = angle;

                m_selectedZone.ShowMediaThumbnail(m_selectedItem.Thumbnail, m_selectedItem.Angle);
                ListBox_meterial.Items.Refresh();
            }
            catch (Exception ex)
            {
                if( CurrentLogger != null )
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_counter_clockwise_Click] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Toggles between starting and stopping playback. The IsPlayback flag chooses the branch,
        /// and each branch flips the icons, titles, option/close buttons and masks to match.
        /// </summary>
        private void image_play_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Playback needs at least one screen marked for output. Otherwise neither branch
                // runs.
                if(!PrimaryScreen.IsPlayOut && !ExtendScreen.IsPlayOut)
                {
                    Alert(this.FindResource("tip_no_screen_for_playback") as string);
                    return;
                }

                // Start branch. The screensaver and monitor power-down are suppressed while
                // players run, and the option and close buttons are greyed out and disabled so the
                // page cannot be left mid-playback.
                if (!IsPlayback)
                {
                    Utility.SystemUtility.DisableScreensaver();
                    Utility.SystemUtility.PreventMonitorPowerdown();

                    image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-g.png", UriKind.Relative));
                    image_screen_option.IsEnabled = false;
                    image_screen_close.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-closeApp-g.png", UriKind.Relative));
                    image_screen_close.IsEnabled = false;
                    // Launches the players before the flag is set. Playback catches and logs its
                    // own failures, so it does not throw back into this method.
                    Playback();
                    IsPlayback = true;
                    label_play_title.Content = this.FindResource("screen_header_stop_playback");
                    image_play.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-stop-n.png", UriKind.Relative));

                    // The edit area is masked only when the screen chosen in the selector is one
                    // that is playing. Index 0 is the primary screen and index 1 the extended one.
                    if (this.comboBox_screen.SelectedIndex == 0)
                    {
                        if (PrimaryScreen.IsPlayOut)
                        {
                            Panel.SetZIndex(this.border_screen_body_mask, 10);
                            Panel.SetZIndex(this.grid_playback_message, 10);
                        }
                    }
                    else if (this.comboBox_screen.SelectedIndex == 1)
                    {
                        if (ExtendScreen.IsPlayOut)
                        {
                            Panel.SetZIndex(this.border_screen_body_mask, 10);
                            Panel.SetZIndex(this.grid_playback_message, 10);
                        }
                    }
                    // Swaps in the playback selector, which shows which screens are playing.
                    ShowPlayingSwitch();
                }
                else
                {
                    // Stop branch. The user is asked to confirm before anything is torn down.
                    Alert(this.FindResource("tip_stop_playing") as string);

                    // The choice is read from alertWindow.IsCancel after Alert returns. Cancelling
                    // leaves playback running and the page unchanged.
                    if (alertWindow.IsCancel)
                        return;

                    Utility.SystemUtility.EnableScreensaver();
                    Utility.SystemUtility.AllowMonitorPowerdown();

                    image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-n.png", UriKind.Relative));
                    image_screen_option.IsEnabled = true;
                    image_screen_close.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-closeApp-n.png", UriKind.Relative));
                    image_screen_close.IsEnabled = true;
                    // Stop kills the player processes. The rest of this branch restores the power
                    // settings, icons, title, masks and the normal selector.
                    Stop();
                    IsPlayback = false;
                    label_play_title.Content = this.FindResource("screen_header_playback");
                    image_play.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-play-n.png", UriKind.Relative));
                    Panel.SetZIndex(this.border_screen_body_mask, 0);
                    Panel.SetZIndex(this.grid_playback_message, 0);
                    HidePlayingSwitch();
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [image_play_MouseLeftButtonDown] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Starts the external player for each screen that is marked for output and has status
        /// "found" or "edit". It launches the executable and then passes window placement, database
        /// path and language to that screen's playback object before running it.
        /// </summary>
        private void Playback()
        {
            try
            {
                this.AppName = System.IO.Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

                // The executable paths come from each playback object's current PlayerName, which
                // Stop and PerformReset switch between the _0 and _1 variants, under the Master
                // and Extend subfolders of the application directory.
                string primaryPlayerPath = String.Format(@"{0}\Master\{1}.exe", AppDomain.CurrentDomain.BaseDirectory, PrimaryPlayback.PlayerName);
                string extendPlayerPath = String.Format(@"{0}\Extend\{1}.exe", AppDomain.CurrentDomain.BaseDirectory, ExtendPlayback.PlayerName);

                // Readiness is cleared before launch, so PerformReady must report again for the
                // new player.
                PrimaryPlayback.IsPlayerReady = false;
                #region Primary

                // Screens with any other status are skipped even if they are marked for output.
                if (PrimaryScreen.IsPlayOut && (PrimaryScreen.Status == "found" || PrimaryScreen.Status == "edit"))
                {
                    if (!File.Exists(primaryPlayerPath))
                    {
                        Alert(this.FindResource("tip_screen_no_player") as string);
                        // A missing primary player ends the whole method, so the extended screen
                        // is not started either.
                        return;
                    }

                    // The Process is kept so Stop and PerformReset can later check HasExited and
                    // kill it.
                    PrimaryProcess = new Process();
                    PrimaryProcess.StartInfo.FileName = primaryPlayerPath;
                    PrimaryProcess.Start();


                    // Example: a screen at Left 1920, Top 0, 1920 wide and 1080 high gives
                    // "1920,0" and "1920x1080", and the title "[Master] (1920,0),1920x1080".
                    string windowLocation = String.Format("{0},{1}", PrimaryScreen.Left.ToString(), PrimaryScreen.Top.ToString());
                    string windowSize = String.Format("{0}x{1}", PrimaryScreen.Width.ToString(), PrimaryScreen.Height.ToString());
                    PrimaryPlayback.AppName = this.AppName;
                    PrimaryPlayback.PlayerTitle = String.Format("[Master] ({0}),{1}", windowLocation, windowSize);
                    PrimaryPlayback.PlayerPosition = $"{windowLocation}";
                    PrimaryPlayback.DBPath = DBPath;
                    PrimaryPlayback.CurrentLang = CurrentLang;
                    // Update is called after the fields above are set and before Run.
                    PrimaryPlayback.Update();
                    PrimaryPlayback.Run();
                }
                #endregion

                #region Extend

                // The extended screen is handled the same way as the primary one, with its own
                // flag, folder and "[Second]" title prefix.
                ExtendPlayback.IsPlayerReady = false;
                if (ExtendScreen.IsPlayOut && (ExtendScreen.Status == "found" || ExtendScreen.Status == "edit"))
                {
                    if (!File.Exists(extendPlayerPath))
                    {
                        Alert(this.FindResource("tip_screen_no_player") as string);
                        // Only the extended player is skipped here. A primary player already
                        // started keeps running.
                        return;
                    }


                    ExtendProcess = new Process();
                    ExtendProcess.StartInfo.FileName = extendPlayerPath;
                    ExtendProcess.Start();


                    string windowLocation = String.Format("{0},{1}", ExtendScreen.Left.ToString(), ExtendScreen.Top.ToString());
                    string windowSize = String.Format("{0}x{1}", ExtendScreen.Width.ToString(), ExtendScreen.Height.ToString());
                    ExtendPlayback.AppName = this.AppName;
                    ExtendPlayback.PlayerTitle = String.Format("[Second] ({0}),{1}", windowLocation, windowSize);
                    ExtendPlayback.PlayerPosition = $"{windowLocation}";
                    ExtendPlayback.DBPath = DBPath;
                    ExtendPlayback.CurrentLang = CurrentLang;
                    ExtendPlayback.Update();
                    ExtendPlayback.Run();
                }
                #endregion
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [Playback] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Puts the playback-mode selector in front of the normal one and fills it from the same
        /// screen items, marking the playing ones, then locks it so the user cannot switch screens.
        /// </summary>
        private void ShowPlayingSwitch()
        {
            // Only the "zh-TW" language maps to "tw". Every other language falls back to "en".
            if (CurrentLang.Equals("zh-TW"))
            {
                comboBox_screen_playback.Lang = "tw";
            }
            else
            {
                comboBox_screen_playback.Lang = "en";
            }

            comboBox_screen_playback.IsPlayOut = true;

            // DisplayText is changed on the shared items, so the new text is shown by any control
            // bound to m_screenItems2. Null entries are skipped.
            foreach (Bindings.ScreenItem item in m_screenItems2)
            {
                if (item == null)
                    continue;

                if (item.IsPlayOut)
                {
                    item.DisplayText = this.FindResource("start_status_playing") as string;
                }
            }

            comboBox_screen_playback.ItemsSource = m_screenItems2;
            comboBox_screen_playback.UpdateLayout();
            // The selection is copied from the normal selector, so both show the same screen.
            comboBox_screen_playback.SelectedIndex = comboBox_screen.SelectedIndex;
            comboBox_screen_playback.IsDropDownOpen = true;
            comboBox_screen_playback.IsDropDownOpen = false;
            // The items and selection are set before PrepareSwitch, UpdateCurrentScreen and
            // DisableSwitch are called on the control.
            comboBox_screen_playback.PrepareSwitch();
            comboBox_screen_playback.UpdateCurrentScreen();
            comboBox_screen_playback.DisableSwitch();
            // Z-index 10 puts it at the same level as the playback mask and message.
            // HidePlayingSwitch drops it back to 0.
            Panel.SetZIndex(comboBox_screen_playback, 10);
        }

        /// <summary>
        /// [外部呼叫] 跳轉至ScreenPage的停止播放，並回復原狀。
        /// </summary>
        public void PerformReturn()
        {
            // Unlike the stop branch of the play button, this runs without asking for
            // confirmation. It also resets the normal selector's play-out flag and re-enables
            // switching.
            try
            {
                Utility.SystemUtility.EnableScreensaver();
                Utility.SystemUtility.AllowMonitorPowerdown();

                image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-n.png", UriKind.Relative));
                image_screen_option.IsEnabled = true;
                image_screen_close.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-closeApp-n.png", UriKind.Relative));
                image_screen_close.IsEnabled = true;

                // Players are killed before the flag and visuals change. Stop logs its own
                // failures, so the page is restored even if killing fails.
                Stop();
                comboBox_screen.IsPlayOut = false;
                comboBox_screen.EnableSwitch();
                IsPlayback = false;
                label_play_title.Content = this.FindResource("screen_header_playback");
                image_play.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-play-n.png", UriKind.Relative));
                Panel.SetZIndex(this.border_screen_body_mask, 0);
                Panel.SetZIndex(this.grid_playback_message, 0);
                HidePlayingSwitch();
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [PerformReturn] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Shuts down both playback objects and kills any player process still running. It also
        /// resets both player names to the _0 variant so the next Playback launches that
        /// executable.
        /// </summary>
        private void Stop()
        {
            try
            {
                // Resetting the index here means a later PerformReset toggles from 0 to 1 again.
                PrimaryIndex = 0;
                PrimaryPlayback.PlayerName = "DorriVioPrimary_" + PrimaryIndex.ToString();
                // Close is called on both playback objects whether or not a player was started for
                // that screen.
                PrimaryPlayback.Close();

                ExtendIndex = 0;
                ExtendPlayback.PlayerName = "DorriVioExtend_" + ExtendIndex.ToString();
                ExtendPlayback.Close();

                // Processes that have already exited are left as they are. Killed ones are
                // released and dropped so the next check sees null.
                if (PrimaryProcess != null && !PrimaryProcess.HasExited)
                {
                    PrimaryProcess.Kill();
                    PrimaryProcess.Dispose();
                    PrimaryProcess = null;
                }

                if (ExtendProcess != null && !ExtendProcess.HasExited)
                {
                    ExtendProcess.Kill();
                    ExtendProcess.Dispose();
                    ExtendProcess = null;
                }
            }
            catch ( Exception ex )
            {
                if( CurrentLogger != null )
                    CurrentLogger.Append(string.Format("[ScreenPage] [Stop] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Hides the playback selector and copies its selection back to the normal selector. That
        /// keeps any screen change made during playback.
        /// </summary>
        private void HidePlayingSwitch()
        {
            // Read before ItemsSource is cleared, because clearing the items also clears the
            // selection.
            int selectedIndex = comboBox_screen_playback.SelectedIndex;
            comboBox_screen_playback.ItemsSource = null;
            comboBox_screen_playback.UpdateLayout();
            // Index 0 selects the primary screen and index 1 the extended one, matching the check
            // in the play handler.
            comboBox_screen.SelectedIndex = selectedIndex;
            comboBox_screen.IsDropDownOpen = true;
            comboBox_screen.IsDropDownOpen = false;
            Panel.SetZIndex(comboBox_screen_playback, 0);
        }

        /// <summary>
        /// Called when a player reports it has initialized. The guid is compared with each screen's
        /// ID independently, so a guid that matches neither screen changes nothing.
        /// </summary>
        public void PerformInitialized(string guid)
        {
            if(PrimaryScreen.ID == guid)
                PrimaryPlayback.IsPlayerInitialized = true;

            if (ExtendScreen.ID == guid)
                ExtendPlayback.IsPlayerInitialized = true;
        }

        /// <summary>
        /// Called when a player reports it is ready. Playback clears these flags before each
        /// launch, and this sets them again for the matching screen.
        /// </summary>
        public void PerformReady(string guid)
        {
            if (PrimaryScreen.ID == guid)
                PrimaryPlayback.IsPlayerReady = true;

            if (ExtendScreen.ID == guid)
                ExtendPlayback.IsPlayerReady = true;
        }

        /// <summary>
        /// Replaces a running player with its alternate executable, passing history to the new one.
        /// The lock serializes resets from concurrent callers so the index toggle and process swap
        /// are not interleaved.
        /// </summary>
        public void PerformReset(string guid, string history)
        {
            lock (ResetLock)
            {
                if (PrimaryScreen.ID == guid)
                {
                    // The index alternates 0 -> 1 -> 0, so each reset launches the executable that
                    // is not currently running.
                    if (PrimaryIndex == 0)
                    {
                        PrimaryIndex = 1;
                    }
                    else
                    {
                        PrimaryIndex = 0;
                    }

                    // The name and index change even when no live process exists. In that case
                    // nothing is launched, and the next Playback uses the toggled name.
                    PrimaryPlayback.PlayerName = "DorriVioPrimary_" + PrimaryIndex.ToString();
                    string primaryPlayerPath = String.Format(@"{0}\Master\{1}.exe", AppDomain.CurrentDomain.BaseDirectory, PrimaryPlayback.PlayerName);

                    // The swap happens only if the current player is still alive. An exited or
                    // never-started process is left untouched.
                    if (PrimaryProcess != null && !PrimaryProcess.HasExited)
                    {
                        // The playback object is closed and then updated for the new player before
                        // Reset passes the history.
                        PrimaryPlayback.Close();

                        // The new process starts before the old one is killed, with a 100 ms pause
                        // between them.
                        Process newProcess = new Process();
                        newProcess.StartInfo.FileName = primaryPlayerPath;
                        newProcess.Start();
                        PrimaryPlayback.Update();
                        PrimaryPlayback.Reset(history);
                        System.Threading.Thread.Sleep(100);

                        // The old process is then killed and released, and the field is pointed at
                        // the new process for later Stop or reset calls.
                        PrimaryProcess.Kill();
                        PrimaryProcess.Dispose();
                        PrimaryProcess = null;
                        PrimaryProcess = newProcess;
                    }
                }

                // Same swap for the extended screen, toggling between its _0 and _1 executables in
                // the Extend folder.
                if (ExtendScreen.ID == guid)
                {

                    if (ExtendIndex == 0)
                    {
                        ExtendIndex = 1;
                    }
                    else
                    {
                        ExtendIndex = 0;
                    }
                    ExtendPlayback.PlayerName = "DorriVioExtend_" + ExtendIndex.ToString();
                    string extendPlayerPath = String.Format(@"{0}\Extend\{1}.exe", AppDomain.CurrentDomain.BaseDirectory, ExtendPlayback.PlayerName);

                    if (ExtendProcess != null && !ExtendProcess.HasExited)
                    {
                        ExtendPlayback.Close();

                        Process newProcess = new Process();
                        newProcess.StartInfo.FileName = extendPlayerPath;
                        newProcess.Start();
                        ExtendPlayback.Update();
                        ExtendPlayback.Reset(history);
                        System.Threading.Thread.Sleep(100);

                        ExtendProcess.Kill();
                        ExtendProcess.Dispose();
                        ExtendProcess = null;
                        ExtendProcess = newProcess;
                    }
                }
                // The page layout is refreshed while the lock is still held.
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Enters layout preview. Each zone is saved, the editing areas are covered by masks at
        /// z-index 100, and the current selection is recorded. Selected splitters and arrows are
        /// hidden, then every zone plays its playlist, optionally muted under looping background
        /// music. StopPreviewLayout relies on the lists filled here.
        /// </summary>
        private void PreviewLayout()
        {
            try
            {
                // Zones are saved before any preview state is applied to them.
                for(int i = 0; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer zone = m_zoneList[i];

                    if (zone != null)
                        zone.Save();
                }

                // Z-index 100 is above the 10 used for playback masks, so the preview masks cover
                // all editing controls.
                Panel.SetZIndex(this.m_currentMask, 100);
                Panel.SetZIndex(this.border_mask_menu, 100);
                Panel.SetZIndex(this.border_mask_edit_toolbar, 100);
                Panel.SetZIndex(this.border_mask_edit_playlist, 100);
                Panel.SetZIndex(this.border_mask_edit_layout_top, 100);
                Panel.SetZIndex(this.border_mask_edit_layout_bottom, 100);
                image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-g.png", UriKind.Relative));
                image_screen_option.IsEnabled = false;
                // If no zone is selected this line throws. The catch logs it and the remaining
                // preview steps are skipped.
                m_selectedZoneID = m_selectedZone.ID;
                m_selectedZone.Reset();

                // Splitters and arrows are only handled when the second tab is shown. Their names
                // are recorded, not the objects, and StopPreviewLayout matches them back by name.
                if(tabControl_playlist.SelectedIndex == 1)
                {
                    for(int i = 0; i < m_splitterSetList.Count; i++)
                    {
                        GridSplitterSet splitterSet = m_splitterSetList[i];

                        if(splitterSet != null)
                        {
                            if(splitterSet.IsSelected)
                            {
                                m_selectedSplitterNameList.Add(splitterSet.Name);
                                splitterSet.Hide();
                            }
                        }
                    }

                    for(int j = 0; j < m_arrowSetList.Count; j++)
                    {
                        ArrowSet arrowSet = m_arrowSetList[j];

                        if(arrowSet != null)
                        {
                            if(arrowSet.IsSelected)
                            {
                                m_selectedArrowNameList.Add(arrowSet.Name);
                                arrowSet.Hide();
                            }
                        }
                    }
                }

                // Every non-null zone gets both the on-page grid width and the real screen width
                // before its playlist starts.
                for(int i = 0; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer zone = m_zoneList[i];

                    if(zone != null)
                    {
                        // Example: a 960-wide preview grid for a 1920-wide screen gives the zone
                        // 960 and 1920 to work with.
                        zone.PreviewWidth = m_currentGrid.Width;
                        zone.RealWidth = m_currentScreen.Width;
                        // With the music on the zones play muted; StopPreviewLayout restores
                        // each zone's own setting from m_muteList.
                        if(m_currentScreen.IsBackgroundMusicOpened)
                        {
                            m_muteList.Add(zone.IsMute);
                            zone.IsMute = true;
                        }
                        zone.PreviewPlaylist(false);
                    }
                }

                // The track repeats forever through a media clock. StopPreviewLayout stops,
                // removes and clears that clock.
                if(m_currentScreen.IsBackgroundMusicOpened)
                {
                    MediaTimeline mediaTimeline = new MediaTimeline(new System.Uri(m_currentScreen.AudioPath));
                    mediaTimeline.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;

                    MediaClock mediaClock = mediaTimeline.CreateClock();
                    mediaElement_background_music.Clock = mediaClock;

                    mediaElement_background_music.Clock.Controller.Begin();
                }

                // The background-music buttons for the 4X3, 3X4, 16X9 and 9X16 layouts are
                // disabled during preview and re-enabled by StopPreviewLayout.
                button_4X3_bg_add_music.IsEnabled = false;
                button_4X3_bg_open_music.IsEnabled = false;
                button_4X3_bg_close_music.IsEnabled = false;
                button_3X4_bg_add_music.IsEnabled = false;
                button_3X4_bg_open_music.IsEnabled = false;
                button_3X4_bg_close_music.IsEnabled = false;
                button_16X9_bg_add_music.IsEnabled = false;
                button_16X9_bg_open_music.IsEnabled = false;
                button_16X9_bg_close_music.IsEnabled = false;
                button_9X16_bg_add_music.IsEnabled = false;
                button_9X16_bg_open_music.IsEnabled = false;
                button_9X16_bg_close_music.IsEnabled = false;
            }
            catch ( Exception ex )
            {
                if(CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [PreviewLayout] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Leaves layout preview by undoing PreviewLayout. It lowers the masks, stops the music
        /// clock, and reshows the recorded splitters and arrows. Each zone's mute flag is restored,
        /// and the previously selected zone is put back in focus. The recorded lists are cleared at
        /// the end.
        /// </summary>
        private void StopPreviewLayout()
        {
            try
            {
                Panel.SetZIndex(this.m_currentMask, 0);
                Panel.SetZIndex(this.border_mask_menu, 0);
                Panel.SetZIndex(this.border_mask_edit_toolbar, 0);
                Panel.SetZIndex(this.border_mask_edit_playlist, 0);
                Panel.SetZIndex(this.border_mask_edit_layout_top, 0);
                Panel.SetZIndex(this.border_mask_edit_layout_bottom, 0);
                image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-n.png", UriKind.Relative));
                image_screen_option.IsEnabled = true;

                // The clock is stopped, then removed, then cleared. The null check covers a
                // preview that did not start its clock.
                if(m_currentScreen.IsBackgroundMusicOpened && mediaElement_background_music.Clock != null)
                {
                    mediaElement_background_music.Clock.Controller.Stop();
                    mediaElement_background_music.Clock.Controller.Remove();
                    mediaElement_background_music.Clock = null;
                }

                // Each recorded name is looked up in the current lists and the first match is
                // restored. Names with no match are ignored.
                if(tabControl_playlist.SelectedIndex == 1)
                {
                    for(int i = 0; i < m_selectedSplitterNameList.Count; i++)
                    {
                        for(int j = 0; j < m_splitterSetList.Count; j++)
                        {
                            GridSplitterSet splitterSet = m_splitterSetList[j];

                            // Restored splitters are also re-enabled. Restored arrows below are
                            // only recoloured and shown.
                            if ( m_selectedSplitterNameList[i] == splitterSet.Name )
                            {
                                splitterSet.Red();
                                splitterSet.SetIsEnabled(true);
                                splitterSet.Show();
                                break;
                            }
                        }
                    }

                    for(int i = 0; i < m_selectedArrowNameList.Count; i++)
                    {
                        for(int j = 0; j < m_arrowSetList.Count; j++)
                        {
                            ArrowSet arrowSet = m_arrowSetList[j];

                            if(m_selectedArrowNameList[i] == arrowSet.Name)
                            {
                                arrowSet.Red();
                                arrowSet.Show();
                                break;
                            }
                        }
                    }
                }

                // Mute flags are restored by zone index i, matching the order they were added in
                // PreviewLayout when every zone was non-null.
                for(int i = 0; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer zone = m_zoneList[i];

                    if(zone != null)
                    {
                        // An empty mute list means the music was off at preview time, so mute
                        // flags are left as they are.
                        if(m_currentScreen.IsBackgroundMusicOpened && m_muteList.Count > 0)
                        {
                            zone.IsMute = m_muteList[i];
                        }

                        zone.ShowLogo();
                        zone.StopPreviewItem();
                        zone.StopPreviewPlaylist();

                        // The zone recorded by PreviewLayout is matched by ID and gets its
                        // selection view back. Every other zone is only recovered.
                        if(zone.ID == m_selectedZoneID)
                        {
                            if(m_selectedItem != null)
                            {
                                // "video" and "image" both show the thumbnail at the stored angle,
                                // and "marquee" shows text computed from the grid and screen
                                // widths. Any other type shows no thumbnail but still gets
                                // FocusTitle.
                                switch(m_selectedItem.Type)
                                {
                                    case "video":
                                        zone.ShowMediaThumbnail(m_selectedItem.Thumbnail, m_selectedItem.Angle);
                                        break;
                                    case "image":
                                        zone.ShowMediaThumbnail(m_selectedItem.Thumbnail, m_selectedItem.Angle);
                                        break;
                                    case "marquee":
                                        zone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
                                        break;
                                }

                                zone.FocusTitle();
                            }
                            else
                            {
                                // With no item selected, the zone is clicked to select itself
                                // before Recover.
                                zone.ClickMyself();
                                zone.Recover();
                            }
                        }
                        else
                        {
                            zone.Recover();
                        }
                    }
                }

                // The recorded names are cleared with the mute list, so a later preview restores
                // only the splitters and arrows selected for it.
                m_muteList.Clear();
                m_selectedSplitterNameList.Clear();
                m_selectedArrowNameList.Clear();

                // These match the twelve buttons disabled in PreviewLayout.
                button_4X3_bg_add_music.IsEnabled = true;
                button_4X3_bg_open_music.IsEnabled = true;
                button_4X3_bg_close_music.IsEnabled = true;
                button_3X4_bg_add_music.IsEnabled = true;
                button_3X4_bg_open_music.IsEnabled = true;
                button_3X4_bg_close_music.IsEnabled = true;
                button_16X9_bg_add_music.IsEnabled = true;
                button_16X9_bg_open_music.IsEnabled = true;
                button_16X9_bg_close_music.IsEnabled = true;
                button_9X16_bg_add_music.IsEnabled = true;
                button_9X16_bg_open_music.IsEnabled = true;
                button_9X16_bg_close_music.IsEnabled = true;
            }
            catch ( Exception ex )
            {
                if(CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[ScreenPage] [StopPreviewLayout] {0}", ex.Message));
            }
        }

        #region toggleButton control events
        /// <summary>
        /// Each aspect-ratio toggle enters preview when checked and leaves it when unchecked. The
        /// label switches between the open and close texts to match.
        /// </summary>
        private void toggleButton_4X3_preview_Checked(object sender, RoutedEventArgs e)
        {
            PreviewLayout();
            toggleButton_4X3_preview.Content = this.FindResource("screen_layout_preview_close");
        }

        /// <summary>
        /// Unchecking calls StopPreviewLayout, which undoes the state recorded by the matching
        /// Checked handler.
        /// </summary>
        private void toggleButton_4X3_preview_Unchecked(object sender, RoutedEventArgs e)
        {
            StopPreviewLayout();
            toggleButton_4X3_preview.Content = this.FindResource("screen_layout_preview");
        }

        private void toggleButton_16X9_preview_Checked(object sender, RoutedEventArgs e)
        {
            PreviewLayout();
            toggleButton_16X9_preview.Content = this.FindResource("screen_layout_preview_close");
        }

        private void toggleButton_16X9_preview_Unchecked(object sender, RoutedEventArgs e)
        {
            StopPreviewLayout();
            toggleButton_16X9_preview.Content = this.FindResource("screen_layout_preview");
        }

        private void toggleButton_3X4_preview_Checked(object sender, RoutedEventArgs e)
        {
            PreviewLayout();
            toggleButton_3X4_preview.Content = this.FindResource("screen_layout_preview_close");
        }

        private void toggleButton_3X4_preview_Unchecked(object sender, RoutedEventArgs e)
        {
            StopPreviewLayout();
            toggleButton_3X4_preview.Content = this.FindResource("screen_layout_preview");
        }
        #endregion
    }
}
