/*
 * Edits the marquee item and zone settings on the screen page and keeps three things in step: the
 * selected MeterialItem in memory, its stored row through DSLiteDatabaseAPI, and the zone's
 * thumbnail. Each marquee handler checks the selection, stores the new value and saves it. For
 * changes that affect timing, it then recomputes TotalLength from the '&'-joined string that
 * GetMarqueeVariables builds, saves that as well, and redraws from GetMarqueeVariablesHexText.
 * Clicking a material list entry loads it into the matching edit tab, and choosing a screen
 * reloads the canvas and layout for that screen. The handlers share m_selectedZone,
 * m_selectedItem, m_currentGrid and m_currentScreen.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Utility;
using SQLite;


namespace DS_Lite_WPF
{
    public partial class ScreenPage : Page
    {
        /// <summary>
        /// Runs when a font is picked. The font name is the chosen ComboBoxItem's content, and it
        /// is saved before the length is recomputed from the new settings. If SelectedItem is null,
        /// the cast yields null and item.Content throws; the catch below logs it like any other
        /// error.
        /// </summary>
        private void comboBox_marquee_font_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A zone and an item are both needed: the zone supplies PreviewWidth,
                // GetMarqueeDuration and the thumbnail, and the item holds the values being
                // edited.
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

                ComboBox current = (ComboBox)sender;
                ComboBoxItem item = (ComboBoxItem)current.SelectedItem;
                // The in-memory item changes before the save, so when the save below returns
                // non-zero the item keeps the new font while the stored row and the length stay as
                // they were.
                m_selectedItem.FontFamily = item.Content.ToString();

                // A non-zero return from a DSLiteDatabaseAPI update counts as failure.
                // DSLiteDatabaseAPI.ErrorMessage is logged and the remaining steps are skipped.
                if (DSLiteDatabaseAPI.UpdateMarqueeFontFamily(m_selectedItem.ID, item.Content.ToString()) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_font_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                // The font changes the measured text width, so the play length is worked out
                // again as the size handler does, before the thumbnail is redrawn.
                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                // The zone's preview size is taken from the current grid before GetMarqueeDuration
                // is called; every handler here that computes a length sets it in this same order.
                m_selectedZone.PreviewHeight = m_currentGrid.Height;
                // A speed of 0 skips measurement and gives a fixed length of 5. The speed handler
                // stores 0 only when its combo has no selection (index -1 plus 1).
                if (m_selectedItem.Speed == 0)
                {
                    m_selectedItem.TotalLength = 5;
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(5);
                }
                else
                {
                    // The builder receives the grid width as the preview width and the screen
                    // width as the real width, so the font size in the string is scaled to the
                    // preview. The returned number is both stored and formatted by
                    // SecondsToTimeString2, as the fixed 5 is.
                    m_selectedItem.TotalLength = m_selectedZone.GetMarqueeDuration(GetMarqueeVariables(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);
                }
                // Refreshing redraws the material list so the new Duration appears in it.
                ListBox_meterial.Items.Refresh();

                // The length is saved in a second call; if the font save succeeded and this one
                // fails, the stored font is new but the stored length is old.
                if (DSLiteDatabaseAPI.UpdateMarqueeLength(m_selectedItem.ID, m_selectedItem.TotalLength.ToString()) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_font_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                // The thumbnail receives the Base64 form of the settings, not the plain form used
                // for timing.
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                // Errors are only logged, and only when CurrentLogger is set; the user sees no
                // alert for them.
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_font_SelectionChanged] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Handles a new scroll speed. Unlike the font, direction and text handlers, it has no
        /// fixed 5-second branch and ends without calling ShowMarqueeThumbnail.
        /// </summary>
        private void comboBox_marquee_speed_SelectionChanged(object sender, SelectionChangedEventArgs e)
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

                ComboBox current = (ComboBox)sender;
                // Combo index 0 becomes speed 1, so the third entry (index 2) stores Speed 3; the
                // material list handler maps it back by selecting index Speed - 1.
                m_selectedItem.Speed = current.SelectedIndex + 1;

                if (DSLiteDatabaseAPI.UpdateMarqueeSpeed(m_selectedItem.ID, m_selectedItem.Speed.ToString()) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_speed_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                m_selectedZone.PreviewHeight = m_currentGrid.Height;
                // The length is measured with the new speed, because GetMarqueeVariables writes
                // Speed into its tenth field.
                m_selectedItem.TotalLength = m_selectedZone.GetMarqueeDuration(GetMarqueeVariables(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
                m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);
                ListBox_meterial.Items.Refresh();

                if (DSLiteDatabaseAPI.UpdateMarqueeLength(m_selectedItem.ID, m_selectedItem.TotalLength.ToString()) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_speed_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_speed_SelectionChanged] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Handles a new scroll direction, stored as the raw combo index. The material list handler
        /// restores only indexes 0 to 3.
        /// </summary>
        private void comboBox_marquee_direction_SelectionChanged(object sender, SelectionChangedEventArgs e)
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

                ComboBox current = (ComboBox)sender;
                m_selectedItem.Direction = current.SelectedIndex;

                // The index string is what gets saved, the same value just put in Direction.
                if (DSLiteDatabaseAPI.UpdateMarqueeDirection(m_selectedItem.ID, current.SelectedIndex.ToString()) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_direction_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                m_selectedZone.PreviewHeight = m_currentGrid.Height;

                // The same fixed 5-second rule as the font handler applies when Speed is 0.
                if (m_selectedItem.Speed == 0)
                {
                    m_selectedItem.TotalLength = 5.0;
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(5);
                }
                else
                {
                    m_selectedItem.TotalLength = m_selectedZone.GetMarqueeDuration(GetMarqueeVariables(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);
                }

                ListBox_meterial.Items.Refresh();

                if (DSLiteDatabaseAPI.UpdateMarqueeLength(m_selectedItem.ID, m_selectedItem.TotalLength.ToString()) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_direction_SelectionChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                // Redrawn last, after both saves have succeeded.
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_marquee_direction_SelectionChanged] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Fires on every text edit, and also when the material list handler fills the box for a
        /// newly selected item with different text. So each change saves the text, recomputes and
        /// saves the length, and redraws the thumbnail.
        /// </summary>
        private void textBox_marquee_text_TextChanged(object sender, TextChangedEventArgs e)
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

                TextBox current = (TextBox)sender;
                // The raw Text is stored, so an empty box gives an empty MarqueeText, not null.
                m_selectedItem.MarqueeText = current.Text;

                if (DSLiteDatabaseAPI.UpdateMarqueeText(m_selectedItem.ID, current.Text) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [textBox_marquee_text_TextChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                m_selectedZone.PreviewHeight = m_currentGrid.Height;

                // The 5-second rule for Speed 0 applies here as well, so editing the text of such
                // an item never triggers a measurement.
                if (m_selectedItem.Speed == 0)
                {
                    m_selectedItem.TotalLength = 5.0;
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(5);
                }
                else
                {
                    m_selectedItem.TotalLength = m_selectedZone.GetMarqueeDuration(GetMarqueeVariables(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
                    m_selectedItem.Duration = TimeUtility.SecondsToTimeString2(m_selectedItem.TotalLength);
                }

                ListBox_meterial.Items.Refresh();

                if (DSLiteDatabaseAPI.UpdateMarqueeLength(m_selectedItem.ID, m_selectedItem.TotalLength.ToString()) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [textBox_marquee_text_TextChanged] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [textBox_marquee_text_TextChanged] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// The five style radio buttons are exclusive. Each handler sets exactly one of IsCommon,
        /// IsBold, IsItalic, IsStrikeThrough and IsUnderline and clears the rest, so the builders'
        /// four style fields hold at most one 1, and common gives four 0s.
        /// </summary>
        private void radioButton_marquee_common_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                m_selectedItem.IsCommon = true;
                m_selectedItem.IsBold = false;
                m_selectedItem.IsItalic = false;
                m_selectedItem.IsStrikeThrough = false;
                m_selectedItem.IsUnderline = false;
                // The style is saved by item ID and the thumbnail is redrawn; the play length is
                // not recomputed for a style change.
                DSLiteDatabaseAPI.CheckMarqueeIsCommon(m_selectedItem.ID);
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_marquee_common_Checked] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Bold variant of the common handler: IsBold is the only true flag, and it is saved
        /// through CheckMarqueeIsBold.
        /// </summary>
        private void radioButton_marquee_bold_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                m_selectedItem.IsCommon = false;
                m_selectedItem.IsBold = true;
                m_selectedItem.IsItalic = false;
                m_selectedItem.IsStrikeThrough = false;
                m_selectedItem.IsUnderline = false;
                DSLiteDatabaseAPI.CheckMarqueeIsBold(m_selectedItem.ID);
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_marquee_bold_Checked] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Italic variant: IsItalic is the only true flag, and it is saved through
        /// CheckMarqueeIsItalic.
        /// </summary>
        private void radioButton_marquee_italic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                m_selectedItem.IsCommon = false;
                m_selectedItem.IsBold = false;
                m_selectedItem.IsItalic = true;
                m_selectedItem.IsStrikeThrough = false;
                m_selectedItem.IsUnderline = false;
                DSLiteDatabaseAPI.CheckMarqueeIsItalic(m_selectedItem.ID);
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_marquee_italic_Checked] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Strike-through variant: IsStrikeThrough is the only true flag, and it is saved through
        /// CheckMarqueeIsStrikeThrough.
        /// </summary>
        private void radioButton_marquee_strike_through_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                m_selectedItem.IsCommon = false;
                m_selectedItem.IsBold = false;
                m_selectedItem.IsItalic = false;
                m_selectedItem.IsStrikeThrough = true;
                m_selectedItem.IsUnderline = false;
                DSLiteDatabaseAPI.CheckMarqueeIsStrikeThrough(m_selectedItem.ID);
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_marquee_strike_through_Checked] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Underline variant: IsUnderline is the only true flag, and it is saved through
        /// CheckMarqueeIsUnderline.
        /// </summary>
        private void radioButton_marquee_underline_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedItem == null)
                {
                    Alert(this.FindResource("tip_screen_no_item_selected") as string);
                    return;
                }

                m_selectedItem.IsCommon = false;
                m_selectedItem.IsBold = false;
                m_selectedItem.IsItalic = false;
                m_selectedItem.IsStrikeThrough = false;
                m_selectedItem.IsUnderline = true;
                DSLiteDatabaseAPI.CheckMarqueeIsUnderline(m_selectedItem.ID);
                m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_marquee_underline_Checked] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Joins the item's settings into eleven '&amp;'-separated fields in a fixed order:
        /// foreground, background, direction, font family, scaled font size, bold, italic,
        /// strike-through, underline (each 1 or 0), speed and text. For a bold item with direction
        /// 0, font Arial, scaled size 12, speed 3 and text Hi, the tail reads
        /// 0&amp;Arial&amp;12&amp;1&amp;0&amp;0&amp;0&amp;3&amp;Hi. On an exception it logs and
        /// returns null.
        /// </summary>
        private string GetMarqueeVariables(Bindings.MeterialItem meterialItem, double previewWidth, double realWidth)
        {
            try
            {
                // The stored font size is scaled by previewWidth / realWidth and rounded half up,
                // because 0.5 is added before the int cast truncates. Size 48 at 480 over 1920
                // gives 12.0 + 0.5 = 12.5, cast to 12; size 50 gives 12.5 + 0.5 = 13.0, cast to
                // 13.
                int fontSize = (int)(meterialItem.FontSize * previewWidth / realWidth + 0.5);

                StringBuilder sb = new StringBuilder();
                sb.Append(meterialItem.Foreground);
                sb.Append("&");
                sb.Append(meterialItem.Background);
                sb.Append("&");
                sb.Append(meterialItem.Direction.ToString());
                sb.Append("&");
                sb.Append(meterialItem.FontFamily);
                sb.Append("&");
                sb.Append(fontSize.ToString());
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
                // The text goes last and unencoded, so any '&' inside it adds separators after the
                // tenth field; a null MarqueeText appends nothing.
                sb.Append(meterialItem.MarqueeText);

                return sb.ToString();
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [GetMarqueeVariables] {0}", ex.Message));
                }

                return null;
            }
        }

        /// <summary>
        /// Builds the same eleven fields as GetMarqueeVariables, but with the text as Base64 of its
        /// UTF-8 bytes; this is the form ShowMarqueeThumbnail receives. Its log entry carries the
        /// GetMarqueeVariables tag.
        /// </summary>
        private string GetMarqueeVariablesHexText(Bindings.MeterialItem meterialItem, double previewWidth, double realWidth)
        {
            try
            {
                int fontSize = (int)(meterialItem.FontSize * previewWidth / realWidth + 0.5);

                StringBuilder sb = new StringBuilder();
                sb.Append(meterialItem.Foreground);
                sb.Append("&");
                sb.Append(meterialItem.Background);
                sb.Append("&");
                sb.Append(meterialItem.Direction.ToString());
                sb.Append("&");
                sb.Append(meterialItem.FontFamily);
                sb.Append("&");
                sb.Append(fontSize.ToString());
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
                // Base64 uses only letters, digits, '+', '/' and '=', so the text can never add an
                // '&'; for example, Hi becomes SGk=. A null MarqueeText makes GetBytes throw, so
                // the method logs and returns null.
                sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(meterialItem.MarqueeText)));

                return sb.ToString();
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [GetMarqueeVariables] {0}", ex.Message));
                }

                return null;
            }
        }

        /// <summary>
        /// Loads the clicked material entry into the editor when the list captures the mouse. It
        /// closes open previews, resets the zone display, makes the entry the current item,
        /// switches tabControl_edit_content to the tab for its type and fills that tab. While
        /// m_isCtrlKeyPressed is set, it does nothing.
        /// </summary>
        private void ListBox_meterial_GotMouseCapture(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_isCtrlKeyPressed)
                {
                    return;
                }

                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                ListBox current = (ListBox)sender;

                // An empty list shows a tip, while a non-empty list with no selection returns
                // silently.
                if (current.Items.Count == 0)
                {
                    Alert(this.FindResource("tip_screen_no_any_item") as string);
                    return;
                }

                if (current.SelectedIndex < 0)
                {
                    return;
                }
                
                picture_origin_width = 0;
                video_origin_width = 0;

                // Open zone and item previews are closed before the zone is reset and the new item
                // is shown.
                if (m_selectedZone.IsZonePreviewing)
                {
                    CloseZonePreviewing();
                }

                if (m_selectedZone.IsItemPreviewing)
                {
                    CloseItemPreviewing();
                }

                // 显示 Logo
                m_selectedZone.ShowLogo();

                // 移除边框
                m_selectedZone.ClearBorder();

                // 停止预览 Item
                m_selectedZone.StopPreviewItem();

                // 停止预览 Playlist
                m_selectedZone.StopPreviewPlaylist();

                Bindings.MeterialItem item = (Bindings.MeterialItem)current.Items[current.SelectedIndex];
                // m_selectedItem is set before the controls are filled. Setting their Text,
                // SelectedItem, SelectedIndex or IsChecked can raise the marquee handlers above,
                // which then act on this item and write its values back to the database.
                m_selectedItem = item;

                switch (item.Type)
                {
                    case "video":
                        tabControl_edit_content.SelectedIndex = 1;
                        textBox_video_name.Text = item.Name;
                        textBox_video_path.Text = this.FindResource("screen_video_path_title") + "  " + item.FolderPath;

                        // Duration is split on ':', and its first two parts are shown as minutes
                        // and seconds; a Duration without ':' makes items[1] throw, and the catch
                        // logs it.
                        string[] items = item.Duration.Split(':');
                        textBox_video_duration.Text = this.FindResource("screen_video_total_length_title") + "  " + items[0] + this.FindResource("screen_time_unit_minute") + " " + items[1] + this.FindResource("screen_time_unit_second");

                        if (item.IsMute)
                        {
                            // The mute checkbox is an image, swapped between the checked and
                            // unchecked pictures according to IsMute.
                            image_video_mute_checkbox.Source = new BitmapImage(new Uri(@"/DS_Lite_WPF;component/Resources/checkbox-checked-n.png", UriKind.Relative));
                        }
                        else
                        {
                            image_video_mute_checkbox.Source = new BitmapImage(new Uri(@"/DS_Lite_WPF;component/Resources/checkbox-n.png", UriKind.Relative));
                        }

                        image_video_mute_checkbox.UpdateLayout();

                        m_selectedZone.ShowMediaThumbnail(item.Thumbnail, item.Angle);

                        break;
                    case "image":
                        // Tab 2 edits images; the minute and second boxes take the item's stored
                        // Minutes and Seconds strings as they are.
                        tabControl_edit_content.SelectedIndex = 2;
                        textBox_picture_name.Text = item.Name;
                        textBox_picture_path.Text = this.FindResource("screen_picture_path_title") + "  " + item.FolderPath;
                        textBox_minute_value.Text = item.Minutes;
                        textBox_second_value.Text = item.Seconds;
                        m_selectedZone.ShowMediaThumbnail(item.Thumbnail, item.Angle);

                        break;
                    case "marquee":
                        tabControl_edit_content.SelectedIndex = 3;
                        textBox_marquee_name.Text = this.FindResource("screen_marquee_name_title") + "  " + item.Name;
                        textBox_marquee_text.Text = item.MarqueeText;

                        // Selects the size entry whose content converts to the item's FontSize. If
                        // none matches, the combo keeps its previous selection. Content that is
                        // not a number makes Convert.ToInt32 throw, which skips the rest of the
                        // load.
                        foreach (ComboBoxItem sizeItem in comboBox_marquee_size.Items)
                        {
                            int fontSize = Convert.ToInt32(sizeItem.Content);
                            if (fontSize == item.FontSize)
                            {
                                comboBox_marquee_size.SelectedItem = sizeItem;
                                break;
                            }
                        }

                        // Font entries match by exact string comparison with FontFamily, so a name
                        // that differs only in case selects nothing.
                        foreach (ComboBoxItem fontItem in comboBox_marquee_font.Items)
                        {
                            string fontFamily = Convert.ToString(fontItem.Content);
                            if (fontFamily == item.FontFamily)
                            {
                                comboBox_marquee_font.SelectedItem = fontItem;
                                break;
                            }
                        }

                        // Each true flag checks its button, which raises that button's Checked
                        // handler, and the style is saved again. No button is unchecked here.
                        if (item.IsCommon)
                        {
                            radioButton_marquee_common.IsChecked = true;
                        }

                        if (item.IsBold)
                        {
                            radioButton_marquee_bold.IsChecked = true;
                        }

                        if (item.IsItalic)
                        {
                            radioButton_marquee_italic.IsChecked = true;
                        }

                        if (item.IsStrikeThrough)
                        {
                            radioButton_marquee_strike_through.IsChecked = true;
                        }

                        if (item.IsUnderline)
                        {
                            radioButton_marquee_underline.IsChecked = true;
                        }

                        // Selects index Speed - 1, mirroring the speed handler's SelectedIndex +
                        // 1. Speed 0, or a speed beyond the entries, selects nothing and leaves
                        // the previous choice in place.
                        for (int i = 0; i < comboBox_marquee_speed.Items.Count; i++)
                        {
                            if (i == item.Speed - 1)
                            {
                                ComboBoxItem comboBoxItem = comboBox_marquee_speed.Items[i] as ComboBoxItem;
                                comboBox_marquee_speed.SelectedItem = comboBoxItem;
                                break;
                            }
                        }

                        // Only directions 0 to 3 are mapped back; any other value leaves the
                        // direction combo unchanged.
                        for (int i = 0; i < 4; i++)
                        {
                            if (i == item.Direction)
                            {
                                comboBox_marquee_direction.SelectedIndex = i;
                                break;
                            }
                        }

                        // The colour labels show the stored Foreground and Background strings as
                        // brushes via ColorUtility.StringToBrush.
                        label_marquee_fore_color_value.Background = ColorUtility.StringToBrush(item.Foreground);
                        label_marquee_back_color_value.Background = ColorUtility.StringToBrush(item.Background);

                        m_selectedZone.ShowMarqueeThumbnail(GetMarqueeVariablesHexText(m_selectedItem, m_currentGrid.Width, m_currentScreen.Width));

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [ListBox_meterial_GotMouseCapture] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Turns stretching off for the selected zone. It sets the flag, redraws the zone's logo,
        /// thumbnail and marquee, re-lays out the zone, saves the flag and sets the two radio
        /// buttons to match.
        /// </summary>
        private void radioButton_layout_zone_common_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                m_selectedZone.IsStretched = false;
                m_selectedZone.UpdateLogoMyself();
                m_selectedZone.UpdateThumbnailMyself();
                m_selectedZone.UpdateMarqueeMyself();
                m_selectedZone.UpdateLayout();

                if (DSLiteDatabaseAPI.UpdateZoneIsStretched(m_selectedZone.ID, false) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_layout_zone_stretch_Checked] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                // The buttons are set only after a successful save, so a failed save leaves them
                // as they were.
                radioButton_playlist_zone_common.IsChecked = true;
                radioButton_layout_zone_stretch.IsChecked = false;
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_layout_zone_stretch_Checked] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Turns stretching on: the same steps as the common handler with the flag true and the
        /// radio buttons reversed.
        /// </summary>
        private void radioButton_layout_zone_stretch_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_selectedZone == null)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                m_selectedZone.IsStretched = true;
                m_selectedZone.UpdateLogoMyself();
                m_selectedZone.UpdateThumbnailMyself();
                m_selectedZone.UpdateMarqueeMyself();
                m_selectedZone.UpdateLayout();

                if (DSLiteDatabaseAPI.UpdateZoneIsStretched(m_selectedZone.ID, true) != 0)
                {
                    if (null != CurrentLogger)
                    {
                        CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_layout_zone_stretch_Checked] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    }
                    return;
                }

                radioButton_playlist_zone_common.IsChecked = false;
                radioButton_layout_zone_stretch.IsChecked = true;
            }
            catch (Exception ex)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_layout_zone_stretch_Checked] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Switches editing between screens: index 0 is PrimaryScreen and index 1 is ExtendScreen.
        /// The chosen screen gets status edit and becomes m_currentScreen, whose Width the marquee
        /// code uses as the real width for font scaling. Then the canvas and layout are reloaded
        /// and the first zone is selected.
        /// </summary>
        private void comboBox_screen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // 切换屏幕
                ComboBox current = (ComboBox)sender;
                int index = current.SelectedIndex;

                switch (index)
                {
                    case 0:
                        PrimaryScreen.Status = "edit";
                        PrimaryScreen.DisplayText = this.FindResource("start_status_edit") as string;
                        comboBox_screen.DataContext = PrimaryScreen;
                        m_currentScreen = PrimaryScreen;

                        // The other screen moves to found only if it was found or in edit; any
                        // other status is left as it is. Choosing Primary while Extend is in edit
                        // sets Extend to found.
                        if (ExtendScreen.Status == "found" || ExtendScreen.Status == "edit")
                        {
                            ExtendScreen.Status = "found";
                            ExtendScreen.DisplayText = this.FindResource("start_status_found") as string;
                        }

                        break;
                    case 1:
                        ExtendScreen.Status = "edit";
                        ExtendScreen.DisplayText = this.FindResource("start_status_edit") as string;
                        comboBox_screen.DataContext = ExtendScreen;
                        m_currentScreen = ExtendScreen;

                        if (PrimaryScreen.Status == "found" || PrimaryScreen.Status == "edit")
                        {
                            PrimaryScreen.Status = "found";
                            PrimaryScreen.DisplayText = this.FindResource("start_status_found") as string;
                        }

                        break;
                    default:
                        break;
                }

                // Refreshing makes the combo redraw the changed DisplayText of its entries.
                comboBox_screen.Items.Refresh();

                // With playlist tab 1 open, the user scenario is initialized again before the
                // canvas and layout are loaded for the new screen.
                if (tabControl_playlist.SelectedIndex == 1)
                {
                    InitializeUserScenario();
                }
                
                LoadCanvas();
                LoadLayout();

                CheckMute();

                // On playlist tab 0, every splitter in m_splitterList is disabled, every splitter
                // set is disabled and hidden, and every arrow and arrow set is hidden. Null
                // entries in these lists are skipped.
                if (tabControl_playlist.SelectedIndex == 0)
                {
                    for (int index1 = 0; index1 < m_splitterList.Count; index1++)
                    {
                        GridSplitter splitter = m_splitterList[index1];

                        if (null != splitter)
                        {
                            splitter.IsEnabled = false;
                        }
                    }

                    for (int index1 = 0; index1 < m_splitterSetList.Count; index1++)
                    {
                        GridSplitterSet splitterSet = m_splitterSetList[index1];

                        if (null != splitterSet)
                        {
                            splitterSet.SetIsEnabled(false);
                            splitterSet.Hide();
                        }
                    }

                    for (int index1 = 0; index1 < m_arrowList.Count; index1++)
                    {
                        System.Windows.Shapes.Path arrow = m_arrowList[index1];

                        if (null != arrow)
                        {
                            arrow.Visibility = Visibility.Hidden;
                        }
                    }

                    for (int index1 = 0; index1 < m_arrowSetList.Count; index1++)
                    {
                        ArrowSet arrowSet = m_arrowSetList[index1];

                        if (null != arrowSet)
                        {
                            arrowSet.Hide();
                        }
                    }
                }

                RenderImageLayout(true);

                // The first zone becomes the selected zone and is clicked, so m_zoneList must hold
                // at least one zone after loading; an empty list throws, and the catch logs it.
                m_selectedZone = m_zoneList[0];
                m_selectedZone.ClickMyself();

                // During playback, the mask border and playback message go to z-index 10 when the
                // chosen screen is playing out, and to 0 otherwise. Index 0 checks PrimaryScreen
                // and index 1 checks ExtendScreen.
                if (IsPlayback)
                {
                    if (index == 0)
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

                    if (index == 1)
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
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [comboBox_screen_SelectionChanged] {0}", ex.Message));
                }
            }
        }
    }
}
