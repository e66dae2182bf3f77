/*
 * Handles editing of the selected zone's playlist on the screen page: adding media files and
 * marquees, deleting the selected item, and changing a marquee's colors and font size. Every event
 * handler first checks m_selectedZone, writes through DSLiteDatabaseAPI (whose calls return 0 on
 * success and leave text in ErrorMessage otherwise), and logs failures to CurrentLogger when it is
 * set. Adds and deletes keep m_zoneMeterialList and m_meterialList in step by rebuilding the
 * second as an ordered copy of the first. They then recompute the IsOnlyOne, IsFirst and IsLast
 * flags from list positions and refresh, select and scroll ListBox_meterial by index, so its items
 * must line up with m_meterialList. The file and color dialogs run with border_screen_mask raised
 * to z-index 10 and lowered afterwards.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Bindings;
using SQLite;
using Utility;
using Forms = System.Windows.Forms;
using System.IO;


namespace DS_Lite_WPF
{
    public partial class ScreenPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Adds every file picked in the dialog to the selected zone's playlist. Each file becomes
        /// a MeterialItem that is put in m_zoneMeterialList and written to the database through
        /// AddMeterialInDB one at a time, so a failing file is dropped while the rest still go in.
        /// The view list, selection and position flags are rebuilt once for the whole batch.
        /// Cancelling the dialog skips the adding and goes straight to the flag refresh and the
        /// lowering of the mask, using the existing list.
        /// </summary>
        private void button_add_media_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing can be added without a zone, because the zone supplies the mute flag and
                // its ID is used by the database calls; the alert is shown before the mask is
                // raised.
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                // The mask is raised before the dialog opens and lowered at the end of the try
                // block or in the catch block.
                border_screen_mask.Visibility = Visibility.Visible;
                border_screen_mask.SetValue(Panel.ZIndexProperty, 10);
                
                Forms.OpenFileDialog dialog = new Forms.OpenFileDialog();
                // A single filter entry: the localized label with the extension list shown to the
                // user, then the patterns that restrict the dialog. Only files whose names
                // FileUtility.FileNameToDsType maps to video or image are added below, whatever
                // the dialog lets through.
                dialog.Filter = string.Format("{0}(mpg,mpeg,wm,wmv,jpg,png,gif,tif)|*.mpg;*.mpeg;*.wm;*.wmv;*.jpg;*.png;*.gif;*.tif",
                    this.FindResource("file_dialog_all_files") as string);
                // FilterIndex is one-based, so 1 picks the only filter entry.
                dialog.FilterIndex = 1;
                dialog.Multiselect = true;
                                                
                // Video thumbnails are written under the application's base directory;
                // BaseDirectory normally ends with a separator, so a base of X\ gives X\Thumbnail.
                string meterialThumbnailFolder = string.Format("{0}Thumbnail", AppDomain.CurrentDomain.BaseDirectory);

                // With Multiselect on, FileNames holds every chosen path, and the loop below
                // handles them in that order.
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    // The progress display stays up for the whole batch and is hidden either at
                    // the empty-list return or after the flags are rebuilt.
                    ShowProgress();

                    foreach (string multiFileName in dialog.FileNames)
                    {
                        // FileInfo.Length throws if the file no longer exists; the exception
                        // leaves the loop for the catch block, so files already handled stay in
                        // the zone list and database but the view list is not rebuilt.
                        FileInfo fileInfo = new FileInfo(multiFileName);
                        MeterialItem newMeterial = new MeterialItem();
                        // This ID is the key passed to both the media insert and the playlist
                        // insert in AddMeterialInDB.
                        newMeterial.ID = GuidUtility.NewGuid().ToString();
                        newMeterial.Name = Path.GetFileName(multiFileName);
                        newMeterial.FolderPath = Path.GetDirectoryName(multiFileName);
                        newMeterial.FileSize = fileInfo.Length;
                        // Mute and background-music state are copied from the zone and screen as
                        // they are at add time; later changes to them do not reach this item
                        // through these lines.
                        newMeterial.IsZoneMute = m_selectedZone.IsMute;
                        newMeterial.IsBackgroundMusic = m_currentScreen.IsBackgroundMusicOpened;
                        // The type string picks the branch; any value other than video or image
                        // falls out of the switch, and that file is skipped with no list entry, no
                        // database row and no log line.
                        string fileType = FileUtility.FileNameToDsType(newMeterial.Name);

                        switch(fileType)
                        {
                            case "video"://mp4 or wmv or avi or mpg or mpeg
                                
                                // The same call as above, so Type ends up equal to fileType.
                                newMeterial.Type = FileUtility.FileNameToDsType(newMeterial.Name);                                                           

                                // Thumbnail path is the folder plus the full file name plus .jpg,
                                // e.g. clip.wmv becomes Thumbnail\clip.wmv.jpg. Two files with the
                                // same name from different folders get the same thumbnail path.
                                string jpgFile = string.Format("{0}\\{1}.jpg", meterialThumbnailFolder, newMeterial.Name);
                                // RenderMedia is given the source file and the thumbnail path; its
                                // return value is taken as the clip length in seconds and drives
                                // TotalLength and the Duration text.
                                int duration = VideoUtility.RenderMedia(multiFileName, 1, 0, jpgFile);

                                newMeterial.Thumbnail = jpgFile;

                                newMeterial.TotalLength = duration;
                                // Unlike the image branch, this branch leaves Seconds and Minutes
                                // unset.
                                newMeterial.Duration = TimeUtility.SecondsToTimeString2(newMeterial.TotalLength);
                                                            
                                // The item joins the in-memory zone list before its database rows
                                // are written, and leaves it again when they fail; the other files
                                // are still added, and the list, progress and mask are then
                                // handled below.
                                m_zoneMeterialList.Add(newMeterial);

                                // C# switch sections share one scope, so errorMsg declared here is
                                // also the variable the image case passes to AddMeterialInDB;
                                // moving this declaration into a nested block would break that
                                // case.
                                string errorMsg = null;
                                if (AddMeterialInDB(newMeterial, out errorMsg) != 0)
                                {                                    
                                    if (CurrentLogger != null)
                                    {
                                        CurrentLogger.Append(string.Format("[ScreenPage] [button_add_media_Click] {0}", errorMsg));
                                    }
                                    m_zoneMeterialList.Remove(newMeterial);
                                }

                                break;


                            // Images have no length of their own, so they get a fixed display time
                            // of 5 seconds.
                            case "image": //jpg or png or gif or tif


                                newMeterial.Type = FileUtility.FileNameToDsType(newMeterial.Name);
                                // The image file itself serves as its thumbnail, so nothing is
                                // written to the thumbnail folder for it.
                                newMeterial.Thumbnail = multiFileName;

                                newMeterial.TotalLength = 5;

                                newMeterial.Duration = TimeUtility.SecondsToTimeString2(newMeterial.TotalLength);

                                double seconds = 0;
                                double minutes = 0;

                                // DsConvert fills seconds and minutes from TotalLength through its
                                // ref parameters; both are then stored on the item as strings.
                                TimeUtility.DsConvert(newMeterial.TotalLength, ref seconds, ref minutes);

                                newMeterial.Seconds = seconds.ToString();
                                newMeterial.Minutes = minutes.ToString();

                                // Added before the database write and removed again if the write
                                // fails, in the same way as the video case.
                                m_zoneMeterialList.Add(newMeterial);

                                if (AddMeterialInDB(newMeterial, out errorMsg) != 0)
                                {                
                                    if (CurrentLogger != null)
                                    {
                                        CurrentLogger.Append(string.Format("[ScreenPage] [button_add_media_Click] {0}", errorMsg));
                                    }
                                    m_zoneMeterialList.Remove(newMeterial);
                                }

                                break;
                        }
                    }

                    // m_loadIndex is set to one past the zone list count, e.g. 4 for three items,
                    // as every add and delete handler in this file does after changing the list.
                    m_loadIndex = m_zoneMeterialList.Count + 1;
                    // The view list is cleared and refilled from the zone list in order, so both
                    // hold the same items in the same order and an index into one fits the other.
                    m_meterialList.Clear();

                    for (int i = 0; i < m_zoneMeterialList.Count; ++i)
                    {
                        m_meterialList.Add(m_zoneMeterialList[i]);
                    }

                    // After a successful add this list holds at least one item. An empty list is
                    // reached only when no file was added (none usable, or every insert failed)
                    // and the zone was already empty, and then the first tab is shown instead.
                    if (m_meterialList.Count == 0)
                    {
                        tabControl_edit_content.SelectedIndex = 0;                        
                        HideProgress();
                        return;
                    }

                    // Selects the last row, which is the newest file when at least one was added.
                    ListBox_meterial.SelectedIndex = m_meterialList.Count - 1;                   
                }

                // Reached both after adding and when the dialog was cancelled; the flags are
                // always recomputed from positions in m_meterialList.
                MeterialItem first;

                // A single item is marked IsOnlyOne and neither first nor last. With more items,
                // index 0 is first, the last index is last, and the rest get all three flags
                // false; e.g. three items give First, none, Last, and two give First, Last.
                if (m_meterialList.Count == 1)
                {
                    first = m_meterialList[0];
                    first.IsOnlyOne = true;
                    first.IsFirst = false;
                    first.IsLast = false;
                }
                else
                {
                    for (int i = 0; i < m_meterialList.Count; ++i)
                    {
                        MeterialItem item = m_meterialList[i];

                        if (item != null)
                        {
                            if (i == 0)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = true;
                                item.IsLast = false;
                            }
                            else if (i == m_meterialList.Count - 1)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = true;
                            }
                            else
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = false;
                            }
                        }
                    }
                }

                HideProgress();

                // Items.Refresh rebuilds the list box's view of its items, so the changed
                // membership and flags are redrawn.
                ListBox_meterial.Items.Refresh();

                if (m_meterialList.Count > 0)
                {
                    // Scrolls to the last item; the index comes from m_meterialList.Count and
                    // relies on the list box holding the same items.
                    ListBox_meterial.ScrollIntoView(ListBox_meterial.Items[m_meterialList.Count - 1]);
                }
                                                
                // Lowers the mask in reverse order of raising it: z-index back to 0, then hidden.
                border_screen_mask.SetValue(Panel.ZIndexProperty, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // Any exception is only logged, not shown to the user.
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_add_media_Click] {0}", ex.Message));
                }

                // The mask is lowered here as well, so an exception does not leave it over the
                // page.
                border_screen_mask.SetValue(Panel.ZIndexProperty, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
            }

            // Runs after the try or catch block finishes, but not after the early returns for a
            // missing zone or an empty list.
            this.UpdateLayout();
        }
        
        /// <summary>
        /// Writes one media item in three steps and stops at the first failure: insert the media
        /// row, read the zone's highest playlist sequence, then insert the playlist row one above
        /// it. Returns 0 on success, or -1 with msg set to DSLiteDatabaseAPI.ErrorMessage. The zone
        /// comes from m_selectedZone rather than from a parameter, so the caller must already have
        /// checked that it is set.
        /// </summary>
        private int AddMeterialInDB(MeterialItem meterialItem, out string msg)
        {
            msg = null;
            
            if(DSLiteDatabaseAPI.InsertMedia(meterialItem.ID,
                                              meterialItem.Type,
                                              meterialItem.Name,
                                              meterialItem.FolderPath,
                                              meterialItem.TotalLength.ToString(),
                                              meterialItem.FileSize.ToString(),
                                              meterialItem.IsMute ) != 0)
            {
                msg = DSLiteDatabaseAPI.ErrorMessage;
                return -1;
            }            

            // Starts at 0 and is filled by GetZoneMaxSeq through ref.
            int maxSeq = 0;

            if(DSLiteDatabaseAPI.GetZoneMaxSeq(m_selectedZone.ID,ref maxSeq) != 0)
            {
                msg = DSLiteDatabaseAPI.ErrorMessage;
                return -1;
            }
           
            // ++maxSeq is assigned to meterialItem.Seq and passed as the playlist position, so the
            // new item goes after the current last one; e.g. a highest sequence of 7 gives Seq 8.
            // Seq is set on the item even if this insert then fails.
            if(DSLiteDatabaseAPI.InsertPlaylist(m_selectedZone.ID, 
                                                 meterialItem.Type,
                                                 meterialItem.ID, 
                                                 meterialItem.Seq = ++maxSeq) != 0)
            {
                msg = DSLiteDatabaseAPI.ErrorMessage;
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// Adds a marquee with default text and styling to the selected zone. The item is built and
        /// put in both lists first, then the marquee row, the zone's highest sequence and the
        /// playlist row are handled in that order; the first failure logs, removes the marquee from
        /// both lists and returns. On success the new row is selected and the position flags are
        /// rebuilt as in the media handler.
        /// </summary>
        private void button_add_marquee_Click(object sender, RoutedEventArgs e)
        {           
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                // Progress is hidden on each database failure path and after the list refresh.
                ShowProgress();

                MeterialItem newMeterial = new MeterialItem();
                newMeterial.ID = System.Guid.NewGuid().ToString();
                // The counter is incremented before formatting, so a count of 2 names the new item
                // marquee-3.
                newMeterial.Name = string.Format("marquee-{0}", ++m_marqueeCount);                
                newMeterial.Type = "marquee";
                // The default text is read from a page resource.
                newMeterial.MarqueeText = this.FindResource("screen_marquee_text_default") as string;
                // Default style values stored with the marquee; Speed, Direction and FontSize are
                // numbers and are passed to the database as strings.
                newMeterial.FontFamily = "Century Gothic";
                newMeterial.FontSize = 72;
                newMeterial.Speed = 4;
                newMeterial.Direction = 2;
                newMeterial.IsCommon = true;
                newMeterial.IsBold = false;
                newMeterial.IsItalic = false;
                newMeterial.IsStrikeThrough = false;
                newMeterial.IsUnderline = false;
                newMeterial.Background = "#000000"; // black
                newMeterial.Foreground = "#FFFFFF"; // white

                // The zone's preview size is set from the current grid before GetMarqueeDuration
                // is called; the font-size handler keeps the same order.
                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                m_selectedZone.PreviewHeight = m_currentGrid.Height;

                // GetMarqueeVariables is given the finished item plus the grid and screen widths,
                // so every style field above must be set before this line.
                newMeterial.TotalLength = m_selectedZone.GetMarqueeDuration(GetMarqueeVariables(newMeterial, m_currentGrid.Width, m_currentScreen.Width));

                // Duration is the display text for TotalLength, which is a number of seconds.
                newMeterial.Duration = TimeUtility.SecondsToTimeString2(newMeterial.TotalLength);

                // The marquee joins the zone list before any database write; see the rollback
                // below.
                m_zoneMeterialList.Add(newMeterial);

                m_loadIndex = m_zoneMeterialList.Count + 1;
                m_meterialList.Clear();

                for (int i = 0; i < m_zoneMeterialList.Count; ++i)
                {
                    m_meterialList.Add(m_zoneMeterialList[i]);
                }

                // The in-memory lists already include the marquee at this point. The database rows
                // are written after the view list has been rebuilt, and when one fails the marquee
                // leaves both lists again.
                if (DSLiteDatabaseAPI.InsertMarquee(newMeterial.ID,
                                                    newMeterial.Type,
                                                    newMeterial.Name,
                                                    newMeterial.MarqueeText,
                                                    newMeterial.Foreground,
                                                    newMeterial.Background,
                                                    newMeterial.IsCommon,
                                                    newMeterial.IsBold,
                                                    newMeterial.IsItalic,
                                                    newMeterial.IsStrikeThrough,
                                                    newMeterial.IsUnderline,
                                                    newMeterial.Speed.ToString(),
                                                    newMeterial.Direction.ToString(),
                                                    newMeterial.FontSize.ToString(),
                                                    newMeterial.FontFamily,
                                                    newMeterial.TotalLength.ToString()
                                                    ) != 0)
                {
                    // Each database failure below follows the same steps: log, drop the marquee
                    // from both lists, hide progress and return.
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_add_marquee_Click] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    // Both lists are trimmed because the view list was already rebuilt with the
                    // marquee in it.
                    m_zoneMeterialList.Remove(newMeterial);
                    m_meterialList.Remove(newMeterial);
                    HideProgress();
                    return;
                }

                // Same sequencing as AddMeterialInDB: the highest sequence in the zone plus one
                // becomes the marquee's Seq and its playlist position.
                int maxSeq = 0;

                if (DSLiteDatabaseAPI.GetZoneMaxSeq(m_selectedZone.ID, ref maxSeq) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_add_marquee_Click] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    m_zoneMeterialList.Remove(newMeterial);
                    m_meterialList.Remove(newMeterial);
                    HideProgress();
                    return;
                }

                if (DSLiteDatabaseAPI.InsertPlaylist(m_selectedZone.ID, newMeterial.Type, newMeterial.ID, newMeterial.Seq = ++maxSeq) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_add_marquee_Click] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    m_zoneMeterialList.Remove(newMeterial);
                    m_meterialList.Remove(newMeterial);
                    HideProgress();
                    return;
                }

                if (m_meterialList.Count == 0)
                {
                    tabControl_edit_content.SelectedIndex = 0;                    
                    return;
                }
                                                
                // Selects the new marquee, which is the last item.
                ListBox_meterial.SelectedIndex = m_meterialList.Count - 1;

                MeterialItem first;

                // Flags are recomputed from list positions, exactly as in the media handler.
                if (m_meterialList.Count == 1)
                {
                    first = m_meterialList[0];
                    first.IsOnlyOne = true;
                    first.IsFirst = false;
                    first.IsLast = false;
                }
                else
                {
                    for (int i = 0; i < m_meterialList.Count; ++i)
                    {
                        MeterialItem item = m_meterialList[i];

                        if (item != null)
                        {
                            if (i == 0)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = true;
                                item.IsLast = false;
                            }
                            else if (i == m_meterialList.Count - 1)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = true;
                            }
                            else
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = false;
                            }
                        }
                    }
                }

                HideProgress();

                // Redraws the list with the new item and flags, then scrolls to it.
                ListBox_meterial.Items.Refresh();

                if (m_meterialList.Count > 0)
                {
                    ListBox_meterial.ScrollIntoView(ListBox_meterial.Items[m_meterialList.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged.
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_add_marquee_Click] {0}", ex.Message));
                }
            }

            // Runs after the try or catch block, but not after the guard, the database failure
            // returns or the empty-list return.
            this.UpdateLayout();
        }
        
        /// <summary>
        /// Deletes the selected playlist item after the user confirms. The database rows go first,
        /// through DeleteMeterialInDB, and only when that succeeds is the zone preview stopped, the
        /// item removed from the zone list and the view list rebuilt; a database failure leaves the
        /// lists and screen as they were. With no items left, the zone header and total length are
        /// reset to zero; otherwise the last item is selected and the position flags are
        /// recomputed.
        /// </summary>
        private void button_video_delete_Click(object sender, RoutedEventArgs e)
        {      
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                // Alert serves as the confirmation dialog; the user's answer is read from
                // alertWindow.IsCancel right after it returns.
                Alert(this.FindResource("tip_item_delete") as string);

                if (alertWindow.IsCancel)
                {
                    return;
                }

                string msg = null;

                // DeleteMeterialInDB picks the tables from the item's Type, so this handler
                // removes any kind of item.
                if (DeleteMeterialInDB(m_selectedZone.ID, m_selectedItem, out msg) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_video_delete_Click] {0}", msg));
                    }
                    return;
                }
                
                // The zone preview is reset before the item leaves the list.
                m_selectedZone.ShowLogo();
                m_selectedZone.StopPreviewItem();
                m_selectedZone.StopPreviewPlaylist();

                // Only the zone list is edited directly; the view list is rebuilt from it below.
                m_zoneMeterialList.Remove(m_selectedItem);

                m_loadIndex = m_zoneMeterialList.Count + 1;
                m_meterialList.Clear();
            
                for (int i = 0; i < m_zoneMeterialList.Count; ++i)
                {
                    m_meterialList.Add(m_zoneMeterialList[i]);
                }                                

                // The removed item is no longer the selected one.
                m_selectedItem = null;

                // With the list empty, the first tab is shown, the header gets the zone name with
                // a count of 0, and the total length label is built from zero seconds.
                if (m_meterialList.Count == 0)
                {
                    tabControl_edit_content.SelectedIndex = 0;
                    textBox_playlist_header.Text = string.Format("{0} {1} ({2})",
                                                                 this.FindResource("screen_zone_prefix"),
                                                                 m_selectedZone.ZoneName,
                                                                 0);

                    // The result is split on colons, and parts 0, 1 and 2 are read as hours,
                    // minutes and seconds, each followed by its localized unit and a space; fewer
                    // than three parts would throw and end in the catch block.
                    string[] result = TimeUtility.SecondsToTimeString(0).Split(':');

                    StringBuilder buffer = new StringBuilder();
                    buffer.Append(result[0]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_hour")));
                    buffer.Append(result[1]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_minute")));
                    buffer.Append(result[2]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_second")));

                    label_zone_total_length_value.Content = buffer.ToString();

                    return;
                }

                // Selects the last remaining item.
                ListBox_meterial.SelectedIndex = m_meterialList.Count - 1;
            
                // Same position flags as after an add: IsOnlyOne for a single item, otherwise
                // first and last by index.
                if (m_meterialList.Count == 1)
                {
                    MeterialItem first = m_meterialList[0];
                    first.IsOnlyOne = true;
                    first.IsFirst = false;
                    first.IsLast = false;
                }
                else
                {
                    for (int i = 0; i < m_meterialList.Count; ++i)
                    {
                        MeterialItem item = m_meterialList[i];

                        if (item != null)                        
                        {
                            if          (i == 0)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = true;
                                item.IsLast = false;
                            }
                            else if (i == m_meterialList.Count - 1)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = true;
                            }
                            else
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = false;
                            }
                        }
                    }
                }

                // Redraws the list after the removal and flag changes.
                ListBox_meterial.Items.Refresh();

                if (m_meterialList.Count > 0)
                {
                    ListBox_meterial.ScrollIntoView(ListBox_meterial.Items[m_meterialList.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_video_delete_Click] {0}", ex.Message));
                }
            }
        }
     
        /// <summary>
        /// Same sequence as button_video_delete_Click: confirm, delete the rows through
        /// DeleteMeterialInDB, reset the preview, remove the item and rebuild the view list, or
        /// reset the header and total length when the zone becomes empty; only the log tag differs.
        /// </summary>
        private void button_picture_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                // The confirmation is read from alertWindow.IsCancel once Alert returns.
                Alert(this.FindResource("tip_item_delete") as string);

                if (alertWindow.IsCancel)
                {
                    return;
                }

                string msg = null;

                // The database rows go first; on failure the item stays in both lists and on
                // screen.
                if (DeleteMeterialInDB(m_selectedZone.ID, m_selectedItem, out msg) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_delete_Click] {0}", msg));
                    }

                    return;
                }
                
                // The zone preview is reset before the item leaves the list.
                m_selectedZone.ShowLogo();
                m_selectedZone.StopPreviewItem();
                m_selectedZone.StopPreviewPlaylist();

                // Only the zone list is edited; the view list is refilled from it below.
                m_zoneMeterialList.Remove(m_selectedItem);

                m_loadIndex = m_zoneMeterialList.Count + 1;
                m_meterialList.Clear();
            
                for (int i = 0; i < m_zoneMeterialList.Count; ++i)
                {
                    m_meterialList.Add(m_zoneMeterialList[i]);
                }                                

                m_selectedItem = null;

                // Empty zone: first tab, a header count of 0 and a total length built from zero
                // seconds.
                if (m_meterialList.Count == 0)
                {
                    tabControl_edit_content.SelectedIndex = 0;                   
                    textBox_playlist_header.Text = string.Format("{0} {1} ({2})",
                                                                 this.FindResource("screen_zone_prefix"),
                                                                 m_selectedZone.ZoneName,
                                                                 0);

                    // Parts 0, 1 and 2 of the split are read as hours, minutes and seconds.
                    string[] result = TimeUtility.SecondsToTimeString(0).Split(':');

                    StringBuilder buffer = new StringBuilder();
                    buffer.Append(result[0]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_hour")));
                    buffer.Append(result[1]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_minute")));
                    buffer.Append(result[2]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_second")));

                    label_zone_total_length_value.Content = buffer.ToString();

                    return;
                }

                // Selects the last remaining item, then recomputes the position flags.
                ListBox_meterial.SelectedIndex = m_meterialList.Count - 1;
            
                if (m_meterialList.Count == 1)
                {
                    MeterialItem first = m_meterialList[0];
                    first.IsOnlyOne = true;
                    first.IsFirst = false;
                    first.IsLast = false;
                }
                else
                {
                    for (int i = 0; i < m_meterialList.Count; ++i)
                    {
                        MeterialItem item = m_meterialList[i];

                        if (item != null)                        
                        {
                            if          (i == 0)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = true;
                                item.IsLast = false;
                            }
                            else if (i == m_meterialList.Count - 1)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = true;
                            }
                            else
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = false;
                            }
                        }
                    }
                }

                // Redraws the list after the removal and flag changes.
                ListBox_meterial.Items.Refresh();

                if (m_meterialList.Count > 0)
                {
                    ListBox_meterial.ScrollIntoView(ListBox_meterial.Items[m_meterialList.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_picture_delete_Click] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Same sequence as the other two delete handlers; for an item whose Type is marquee,
        /// DeleteMeterialInDB removes the marquee row rather than a media row.
        /// </summary>
        private void button_marquee_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                Alert(this.FindResource("tip_item_delete") as string);

                if (alertWindow.IsCancel)
                {
                    return;
                }

                string msg = null;

                // The database rows go first; on failure the item stays in both lists and on
                // screen.
                if (DeleteMeterialInDB(m_selectedZone.ID, m_selectedItem, out msg) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [button_marquee_delete_Click] {0}", msg));
                    }

                    return;
                }

                m_selectedZone.ShowLogo();
                m_selectedZone.StopPreviewItem();
                m_selectedZone.StopPreviewPlaylist();

                // Only the zone list is edited; the view list is refilled from it below.
                m_zoneMeterialList.Remove(m_selectedItem);

                m_loadIndex = m_zoneMeterialList.Count + 1;
                m_meterialList.Clear();
            
                for (int i = 0; i < m_zoneMeterialList.Count; ++i)
                {
                    m_meterialList.Add(m_zoneMeterialList[i]);
                }                                

                m_selectedItem = null;

                // Empty zone: first tab, a header count of 0 and a total length built from zero
                // seconds.
                if (m_meterialList.Count == 0)
                {
                    tabControl_edit_content.SelectedIndex = 0;
                    textBox_playlist_header.Text = string.Format("{0} {1} ({2})",
                                                                 this.FindResource("screen_zone_prefix"),
                                                                 m_selectedZone.ZoneName,
                                                                 0);

                    string[] result = TimeUtility.SecondsToTimeString(0).Split(':');

                    StringBuilder buffer = new StringBuilder();
                    buffer.Append(result[0]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_hour")));
                    buffer.Append(result[1]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_minute")));
                    buffer.Append(result[2]);
                    buffer.Append(string.Format("{0} ", this.FindResource("screen_time_unit_second")));

                    label_zone_total_length_value.Content = buffer.ToString();

                    return;
                }

                // Selects the last remaining item, then recomputes the position flags.
                ListBox_meterial.SelectedIndex = m_meterialList.Count - 1;
            
                if (m_meterialList.Count == 1)
                {
                    MeterialItem first = m_meterialList[0];
                    first.IsOnlyOne = true;
                    first.IsFirst = false;
                    first.IsLast = false;
                }
                else
                {
                    for (int i = 0; i < m_meterialList.Count; ++i)
                    {
                        MeterialItem item = m_meterialList[i];

                        if (item != null)                        
                        {
                            if          (i == 0)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = true;
                                item.IsLast = false;
                            }
                            else if (i == m_meterialList.Count - 1)
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = true;
                            }
                            else
                            {
                                item.IsOnlyOne = false;
                                item.IsFirst = false;
                                item.IsLast = false;
                            }
                        }
                    }
                }

                // Redraws the list after the removal and flag changes.
                ListBox_meterial.Items.Refresh();

                if (m_meterialList.Count > 0)
                {
                    ListBox_meterial.ScrollIntoView(ListBox_meterial.Items[m_meterialList.Count - 1]);
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [button_marquee_delete_Click] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Removes an item's database rows: first its playlist entry in the given zone, then its
        /// marquee row when Type is marquee or its media row for any other type. Returns 0 on
        /// success, or -1 with msg set from DSLiteDatabaseAPI.ErrorMessage at the first failure.
        /// The second delete takes its ID from m_selectedItem; every caller in this file passes
        /// m_selectedItem as meterialItem, so the two IDs match.
        /// </summary>
        private int DeleteMeterialInDB(string zoneID, MeterialItem meterialItem,out string msg)
        {          
            msg = null;

            // Only the exact string marquee selects the marquee table; video, image and any other
            // type go to the media branch.
            if (meterialItem.Type == "marquee")
            {
                if (DSLiteDatabaseAPI.DeletePlaylist(zoneID, meterialItem.ID) != 0)
                {
                    msg = DSLiteDatabaseAPI.ErrorMessage;
                    return -1;
                }

                if (DSLiteDatabaseAPI.DeleteMarquee(m_selectedItem.ID) != 0)
                {
                    msg = DSLiteDatabaseAPI.ErrorMessage;
                    return -1;
                }
            }
            else
            {               
                if (DSLiteDatabaseAPI.DeletePlaylist(zoneID, meterialItem.ID) != 0)
                {
                    msg = DSLiteDatabaseAPI.ErrorMessage;
                    return -1;
                }

                if (DSLiteDatabaseAPI.DeleteMedia(m_selectedItem.ID) != 0)
                {
                    msg = DSLiteDatabaseAPI.ErrorMessage;
                    return -1;
                }                
            }

            return 0;
        }

        /// <summary>
        /// Lets the user pick a marquee text color. The chosen color is turned into a string by
        /// ColorUtility, shown on the label, stored on the selected item and written to the
        /// database; only when that write succeeds is the zone's marquee thumbnail redrawn.
        /// Cancelling the dialog just lowers the mask.
        /// </summary>
        private void image_marquee_fore_color_view_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                // The mask is raised only after both guards pass, so the alerts above never leave
                // it showing.
                border_screen_mask.Visibility = Visibility.Visible;
                border_screen_mask.SetValue(Panel.ZIndexProperty, 10);

                Forms.ColorDialog dialog = new Forms.ColorDialog();

                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    // One color string feeds both the label brush and the database value, so they
                    // match.
                    string colorString = ColorUtility.ColorToString(dialog.Color);

                    label_marquee_fore_color_value.Background = ColorUtility.StringToBrush(colorString);

                    // The item is updated before the database write; a failed write returns
                    // without redrawing the thumbnail.
                    m_selectedItem.Foreground = colorString;

                    if (DSLiteDatabaseAPI.UpdateMarqueeForeColor(m_selectedItem.ID, colorString) != 0)
                    {
                        if (CurrentLogger != null)
                        {
                            CurrentLogger.Append(string.Format("[ScreenPage] [image_marquee_fore_color_view_MouseLeftButtonDown] {0}", DSLiteDatabaseAPI.ErrorMessage));
                        }

                        // This failure path lowers the mask itself because it returns before the
                        // common lowering below.
                        border_screen_mask.SetValue(Panel.ZIndexProperty, 0);
                        border_screen_mask.Visibility = Visibility.Hidden;
                                      
                        return;
                    }

                    // Redraws the zone's marquee preview from the item's current settings and the
                    // grid and screen widths.
                    m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));                    
                }

                // Reached after a successful change and after a cancelled dialog.
                border_screen_mask.SetValue(Panel.ZIndexProperty, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
                                               
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [image_marquee_fore_color_view_MouseLeftButtonDown] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Same flow as the text-color handler, applied to the item's Background, the back-color
        /// label and the back-color database update.
        /// </summary>
        private void image_marquee_back_color_view_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                border_screen_mask.Visibility = Visibility.Visible;
                border_screen_mask.SetValue(Panel.ZIndexProperty, 10);

                Forms.ColorDialog dialog = new Forms.ColorDialog();

                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    string colorString = ColorUtility.ColorToString(dialog.Color);

                    // The label shows the picked color before the database write.
                    label_marquee_back_color_value.Background = ColorUtility.StringToBrush(colorString);

                    m_selectedItem.Background = colorString;

                    if (DSLiteDatabaseAPI.UpdateMarqueeBackColor(m_selectedItem.ID, colorString) != 0)
                    {
                        if (CurrentLogger != null)
                        {
                            CurrentLogger.Append(string.Format("[ScreenPage] [image_marquee_back_color_view_MouseLeftButtonDown] {0}", DSLiteDatabaseAPI.ErrorMessage));
                        }

                        // This failure path lowers the mask itself because it returns before the
                        // common lowering below.
                        border_screen_mask.SetValue(Panel.ZIndexProperty, 0);
                        border_screen_mask.Visibility = Visibility.Hidden;
                                               
                        return;
                    }

                    // Redraws the marquee preview with the new background.
                    m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));                    
                }

                border_screen_mask.SetValue(Panel.ZIndexProperty, 0);
                border_screen_mask.Visibility = Visibility.Hidden;
                                               
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [image_marquee_back_color_view_MouseLeftButtonDown] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Applies a font size picked in the combo box to the selected marquee, then recomputes its
        /// length. The font size is saved first; then TotalLength is recalculated (a fixed 5
        /// seconds when Speed is 0, otherwise from the zone's marquee timing), the list is
        /// refreshed to show the new Duration, the length is saved, and the zone thumbnail is
        /// redrawn. Each failed save logs and returns, skipping the later steps.
        /// </summary>
        private void comboBox_marquee_size_SelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                // The sender must be a ComboBox whose items are ComboBoxItems; a null selection or
                // non-numeric content throws and is logged by the catch block.
                ComboBox cb = (ComboBox)sender;
                ComboBoxItem cbi = (ComboBoxItem)cb.SelectedItem;
                
                // Content is converted to an int for the item, e.g. content 48 gives 48, while the
                // database receives the content's string form.
                m_selectedItem.FontSize = Convert.ToInt32(cbi.Content);

                if (DSLiteDatabaseAPI.UpdateMarqueeFontSize(m_selectedItem.ID, cbi.Content.ToString()) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_size_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                // Preview size is set before GetMarqueeDuration is called, as when a marquee is
                // added.
                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                m_selectedZone.PreviewHeight = m_currentGrid.Height;

                // A speed of 0 gets the same fixed 5 seconds as an image instead of a computed
                // duration.
                if (m_selectedItem.Speed == 0)
                {                    
                    m_selectedItem.TotalLength = 5;
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(5);
                }
                else
                {
                    m_selectedItem.TotalLength = m_selectedZone.GetMarqueeDuration(GetMarqueeVariables(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);
                }
                               
                // Refreshes the list so the new Duration shows before it is saved.
                ListBox_meterial.Items.Refresh();

                // The length is saved separately from the font size; if this save fails, the item
                // keeps the new size and length in memory and the thumbnail is not redrawn.
                if (DSLiteDatabaseAPI.UpdateMarqueeLength(m_selectedItem.ID, m_selectedItem.TotalLength.ToString()) != 0)
                {
                    if (CurrentLogger != null)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_size_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }                    
                    return;
                }
                
                // The preview is redrawn only after both saves have succeeded.
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width)); 
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_size_SelectionChanged] {0}", ex.Message));
                }
            }
        }
    }
}
