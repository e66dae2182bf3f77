/*
 * Switches the screen page between edit mode and preview mode for picture and marquee items, keeps
 * the picture and video name boxes sized to their text, and handles drag reordering of the
 * material list. Each preview toggle first checks that a zone and an item are selected. It then
 * starts or stops the preview and calls the matching Disable or Enable method, which raise or
 * lower the two mask borders and dim or restore the editing controls. When a drag ends,
 * ListBox_meterial_ItemsReordered either restores the old selection or calls RefreshSeq, which
 * moves the item in m_meterialList, renumbers the affected range in the database and resets the
 * first/last flags. The name-width handlers share cached natural widths in picture_origin_width
 * and video_origin_width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;

using SQLite;
using System.Diagnostics;
using Bindings;
using Utility;

namespace DS_Lite_WPF
{
    /// <summary>
    /// ScreenPage.xaml 的互動邏輯
    /// </summary>
    public partial class ScreenPage : Page
    {
        /// <summary>
        /// Locks out editing during picture preview: it raises both masks, disables the option
        /// image, add buttons, duration controls and delete button, and gives the labels the same
        /// gray brush. EnablePictureComponents undoes each change one for one, so a control added
        /// here needs its counterpart there.
        /// </summary>
        private void DisablePictureComponents()
        {
            // Z-index 100 lifts the mask borders above panel siblings with lower values, so they
            // sit on top of the menu and edit toolbar; the Enable methods drop them back to 0.
            Panel.SetZIndex(border_mask_menu, 100);
            Panel.SetZIndex(border_mask_edit_toolbar, 100);
            // Screen option button
            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-g.png", UriKind.Relative));
            image_screen_option.IsEnabled = false;
            // Add content
            label_add_content.Foreground = ColorUtility.StringToBrush("#898989");
            button_add_media.IsEnabled = false;
            button_add_marquee.IsEnabled = false;
            // Picture duration
            button_picture_change.IsEnabled = false;
            textBox_minute_value.IsEnabled = false;
            // Disabled text boxes get a black foreground here and white again on enable; the pairs
            // must stay in step.
            textBox_minute_value.Foreground = Brushes.Black;
            textBox_second_value.IsEnabled = false;
            textBox_second_value.Foreground = Brushes.Black;
            label_picture_duration_title.Foreground = ColorUtility.StringToBrush("#898989");
            button_picture_clockwise.IsEnabled = false;
            label_picture_duration_minute_unit.Foreground = ColorUtility.StringToBrush("#898989");
            button_picture_counter_clockwise.IsEnabled = false;
            label_picture_duration_second_unit.Foreground = ColorUtility.StringToBrush("#898989");
            // Picture delete
            button_picture_delete.IsEnabled = false;
        }

        /// <summary>
        /// Leaves picture preview by stopping playback first and then re-enabling editing. The
        /// toggle's checked state has already flipped when this runs, so on the early returns only
        /// the toggle state changes; the caption, the preview and the controls are left as they
        /// were.
        /// </summary>
        private void toggleButton_picture_preview_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_selectedZone == null)
            {
                // FindResource looks up the message text by key; the as cast yields null if the
                // resource is not a string.
                Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                return;
            }
            if (m_selectedItem == null)
            {
                Alert(this.FindResource("tip_screen_no_item_selected") as string);
                return;
            }

            // Enable all buttons
            toggleButton_picture_preview.Content = this.FindResource("screen_picture_preview");
            // Preview is stopped before the controls are re-enabled, the reverse of the
            // start-then-disable order used when a preview is opened.
            StopPreviewItem();
            EnablePictureComponents();
        }

        private void EnablePictureComponents()
        {
            // new int() is 0, the default z-index, which returns the masks to the normal stacking
            // order.
            Panel.SetZIndex(border_mask_menu, new int());
            Panel.SetZIndex(border_mask_edit_toolbar, new int());
            // Screen option button
            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-n.png", UriKind.Relative));
            image_screen_option.IsEnabled = true;
            // Add content
            label_add_content.Foreground = Brushes.White;
            button_add_media.IsEnabled = true;
            button_add_marquee.IsEnabled = true;
            // Picture duration
            button_picture_change.IsEnabled = true;
            textBox_minute_value.IsEnabled = true;
            textBox_minute_value.Foreground = Brushes.White;
            textBox_second_value.IsEnabled = true;
            textBox_second_value.Foreground = Brushes.White;
            label_picture_duration_title.Foreground = Brushes.White;
            button_picture_clockwise.IsEnabled = true;
            label_picture_duration_minute_unit.Foreground = Brushes.White;
            button_picture_counter_clockwise.IsEnabled = true;
            label_picture_duration_second_unit.Foreground = Brushes.White;
            // Picture delete
            button_picture_delete.IsEnabled = true;
        }

        /// <summary>
        /// Enters marquee preview once a zone and an item are selected: it relabels the toggle with
        /// the close caption, starts the preview and then locks the marquee editor.
        /// </summary>
        private void toggleButton_marquee_preview_Checked(object sender, RoutedEventArgs e)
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

            toggleButton_marquee_preview.Content = this.FindResource("screen_marquee_preview_close");
            // The preview starts before the controls are disabled; the Unchecked handler reverses
            // this as stop, then enable.
            PreviewItem();
            DisableMarqueeComponents();
        }

        /// <summary>
        /// Marquee counterpart of DisablePictureComponents: the same masks, option image and add
        /// buttons, plus the text, size, font, style radio buttons, speed, direction, both color
        /// pickers and the delete button. The color pickers are images, so besides IsEnabled their
        /// source is swapped to the other picker bitmap, which EnableMarqueeComponents swaps back.
        /// </summary>
        private void DisableMarqueeComponents()
        {
            Panel.SetZIndex(border_mask_menu, 100);
            Panel.SetZIndex(border_mask_edit_toolbar, 100);
            // Screen option button
            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-g.png", UriKind.Relative));
            image_screen_option.IsEnabled = false;
            // Add content
            label_add_content.Foreground = ColorUtility.StringToBrush("#898989");
            button_add_media.IsEnabled = false;
            button_add_marquee.IsEnabled = false;
            // Edit message
            textBox_marquee_text.IsEnabled = false;
            textBox_marquee_text.Foreground = Brushes.Black;
            // Edit size
            label_marquee_size_title.Foreground = ColorUtility.StringToBrush("#898989");
            comboBox_marquee_size.IsEnabled = false;
            comboBox_marquee_size.Foreground = Brushes.Black;
            // Edit font
            label_marquee_font_title.Foreground = ColorUtility.StringToBrush("#898989");
            comboBox_marquee_font.IsEnabled = false;
            comboBox_marquee_font.Foreground = Brushes.Black;
            // Edit feature
            radioButton_marquee_common.IsEnabled = false;
            radioButton_marquee_common.Foreground = ColorUtility.StringToBrush("#898989");
            radioButton_marquee_bold.IsEnabled = false;
            radioButton_marquee_bold.Foreground = ColorUtility.StringToBrush("#898989");
            radioButton_marquee_italic.IsEnabled = false;
            radioButton_marquee_italic.Foreground = ColorUtility.StringToBrush("#898989");
            radioButton_marquee_strike_through.IsEnabled = false;
            radioButton_marquee_strike_through.Foreground = ColorUtility.StringToBrush("#898989");
            radioButton_marquee_underline.IsEnabled = false;
            radioButton_marquee_underline.Foreground = ColorUtility.StringToBrush("#898989");
            // Speed & Direction
            label_marquee_speed_title.Foreground = ColorUtility.StringToBrush("#898989");
            comboBox_marquee_speed.IsEnabled = false;
            comboBox_marquee_speed.Foreground = Brushes.Black;
            comboBox_marquee_direction.IsEnabled = false;
            comboBox_marquee_direction.Foreground = Brushes.Black;
            // Fore color
            label_marquee_fore_color_title.Foreground = ColorUtility.StringToBrush("#898989");
            image_marquee_fore_color_view.IsEnabled = false;
            image_marquee_fore_color_view.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-colorPicker-g.png", UriKind.Relative));
            // Back color
            label_marquee_back_color_title.Foreground = ColorUtility.StringToBrush("#898989");
            image_marquee_back_color_view.IsEnabled = false;
            image_marquee_back_color_view.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-colorPicker-g.png", UriKind.Relative));
            // Marquee delete
            button_marquee_delete.IsEnabled = false;
        }

        /// <summary>
        /// Leaves marquee preview with the same zone and item guards as the Checked handler; as
        /// there, the toggle state has already changed when a guard returns early.
        /// </summary>
        private void toggleButton_marquee_preview_Unchecked(object sender, RoutedEventArgs e)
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

            // Enable all buttons
            toggleButton_marquee_preview.Content = this.FindResource("screen_marquee_preview");
            StopPreviewItem();
            EnableMarqueeComponents();
        }

        /// <summary>
        /// Reverses every change made by DisableMarqueeComponents, one setting per control, so the
        /// two methods must be edited together.
        /// </summary>
        private void EnableMarqueeComponents()
        {
            Panel.SetZIndex(border_mask_menu, new int());
            Panel.SetZIndex(border_mask_edit_toolbar, new int());
            // Screen option
            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-n.png", UriKind.Relative));
            image_screen_option.IsEnabled = true;
            // Add content
            label_add_content.Foreground = Brushes.White;
            button_add_media.IsEnabled = true;
            button_add_marquee.IsEnabled = true;
            // Edit message
            textBox_marquee_text.IsEnabled = true;
            textBox_marquee_text.Foreground = Brushes.White;
            // Edit size
            label_marquee_size_title.Foreground = Brushes.White;
            comboBox_marquee_size.IsEnabled = true;
            comboBox_marquee_size.Foreground = Brushes.White;
            // Edit font
            label_marquee_font_title.Foreground = Brushes.White;
            comboBox_marquee_font.IsEnabled = true;
            comboBox_marquee_font.Foreground = Brushes.White;
            // Edit feature
            radioButton_marquee_common.IsEnabled = true;
            radioButton_marquee_common.Foreground = Brushes.White;
            radioButton_marquee_bold.IsEnabled = true;
            radioButton_marquee_bold.Foreground = Brushes.White;
            radioButton_marquee_italic.IsEnabled = true;
            radioButton_marquee_italic.Foreground = Brushes.White;
            radioButton_marquee_strike_through.IsEnabled = true;
            radioButton_marquee_strike_through.Foreground = Brushes.White;
            radioButton_marquee_underline.IsEnabled = true;
            radioButton_marquee_underline.Foreground = Brushes.White;
            // Speed & Direction
            label_marquee_speed_title.Foreground = Brushes.White;
            comboBox_marquee_speed.IsEnabled = true;
            comboBox_marquee_speed.Foreground = Brushes.White;
            comboBox_marquee_direction.IsEnabled = true;
            comboBox_marquee_direction.Foreground = Brushes.White;
            // Fore color
            label_marquee_fore_color_title.Foreground = Brushes.White;
            image_marquee_fore_color_view.IsEnabled = true;
            image_marquee_fore_color_view.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-colorPicker-n.png", UriKind.Relative));
            // Back color
            label_marquee_back_color_title.Foreground = Brushes.White;
            image_marquee_back_color_view.IsEnabled = true;
            image_marquee_back_color_view.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-colorPicker-n.png", UriKind.Relative));
            // Marquee delete
            button_marquee_delete.IsEnabled = true;
        }

        /// <summary>
        /// The four aspect-ratio background-music buttons all open the same option window; nothing
        /// here passes on which ratio was clicked.
        /// </summary>
        private void button_4X3_bg_music_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionWindow();
        }

        private void button_16X9_bg_music_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionWindow();
        }

        private void button_3X4_bg_music_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionWindow();
        }

        private void button_9X16_bg_music_Click(object sender, RoutedEventArgs e)
        {
            ShowOptionWindow();
        }

        /// <summary>
        /// Keeps the picture name box as wide as its text plus 8 units of padding, but never wider
        /// than the grid space left beside the change button. The natural width is measured only
        /// while picture_origin_width is still 0, and the cached value is used for later resizes.
        /// </summary>
        private void grid_picture_name_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (picture_origin_width == 0.0f)
            {
                // The same measurement is made twice: once for the box width and once to fill the
                // cache.
                textBox_picture_name.Width = MeasureTextWidth(textBox_picture_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
                picture_origin_width = MeasureTextWidth(textBox_picture_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
            }

            // Example: a cached width of 200, a button of 40 and a grid of 220 give 240 > 220, so
            // the box is set to 220 - 40 = 180; with a grid of 300 it keeps 200.
            if (picture_origin_width + button_picture_change.ActualWidth > grid_picture_name.ActualWidth)
            {
                textBox_picture_name.Width = grid_picture_name.ActualWidth - button_picture_change.ActualWidth;
            }
            else
            {
                textBox_picture_name.Width = picture_origin_width;
            }
        }

        /// <summary>
        /// Same sizing as grid_picture_name_SizeChanged, run when the text changes. It returns
        /// while ActualWidth is 0, before the box has been laid out. Because the cache is filled
        /// only while it is 0, a later text change here reuses the first cached width.
        /// </summary>
        private void textBox_picture_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox_picture_name.ActualWidth == 0.0f)
            {
                return;
            }

            if (picture_origin_width == 0.0f)
            {
                textBox_picture_name.Width = MeasureTextWidth(textBox_picture_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
                picture_origin_width = MeasureTextWidth(textBox_picture_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
            }

            if (picture_origin_width + button_picture_change.ActualWidth > grid_picture_name.ActualWidth)
            {
                textBox_picture_name.Width = grid_picture_name.ActualWidth - button_picture_change.ActualWidth;
            }
            else
            {
                textBox_picture_name.Width = picture_origin_width;
            }
        }

        /// <summary>
        /// Video counterpart of the picture name sizing, with video_origin_width as its cache and
        /// button_video_change as the neighbour whose width is subtracted.
        /// </summary>
        private void grid_video_name_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (video_origin_width == 0.0f)
            {
                textBox_video_name.Width = MeasureTextWidth(textBox_video_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
                video_origin_width = MeasureTextWidth(textBox_video_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
            }

            if (video_origin_width + button_video_change.ActualWidth > grid_video_name.ActualWidth)
            {
                textBox_video_name.Width = grid_video_name.ActualWidth - button_video_change.ActualWidth;
            }
            else
            {
                textBox_video_name.Width = video_origin_width;
            }
        }

        /// <summary>
        /// Text-change twin of grid_video_name_SizeChanged; it skips a box with no layout width yet
        /// and fills video_origin_width only while it is 0.
        /// </summary>
        private void textBox_video_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (textBox_video_name.ActualWidth == 0.0f)
            {
                return;
            }

            if (video_origin_width == 0.0f)
            {
                textBox_video_name.Width = MeasureTextWidth(textBox_video_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
                video_origin_width = MeasureTextWidth(textBox_video_name.Text, 15, "./resources/msjhbd.ttf#微軟正黑體").Width + 8;
            }

            if (video_origin_width + button_video_change.ActualWidth > grid_video_name.ActualWidth)
            {
                textBox_video_name.Width = grid_video_name.ActualWidth - button_video_change.ActualWidth;
            }
            else
            {
                textBox_video_name.Width = video_origin_width;
            }
        }

        /// <summary>
        /// Measures one line of text in the given font and size and returns its width and height as
        /// a LineRectangle. WidthIncludingTrailingWhitespace counts trailing spaces, so a name
        /// ending in spaces still gets room for them. Invariant culture and left-to-right flow keep
        /// the result independent of the user's locale.
        /// </summary>
        private LineRectangle MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            FormattedText ft = new FormattedText(
                text,
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily),
                fontSize,
                Brushes.Black);

            return new LineRectangle(ft.WidthIncludingTrailingWhitespace, ft.Height);
        }

        /// <summary>
        /// Clicking the logo opens a target read from Doc\readme.txt next to the executable. The
        /// file is scanned line by line until a line contains the opening tag marker; both tags are
        /// stripped and the remaining text is passed to Process.Start. A missing Doc folder or
        /// readme ends the click silently.
        /// </summary>
        private void image_screen_logo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string doc_path = string.Format("{0}\\Doc", AppDomain.CurrentDomain.BaseDirectory);
                if (Directory.Exists(doc_path) == false)
                {
                    return;
                }

                string line = null;
                string readme_url = string.Format("{0}\\readme.txt", doc_path);
                if (File.Exists(readme_url) == true)
                {
                    // Read all of content
                    StreamReader sr = new StreamReader(readme_url);
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.IndexOf("<dorrivio>") >= 0)
                        {
                            line = line.Replace("<dorrivio>", "");
                            line = line.Replace("</dorrivio>", "");
                            break;
                        }
                    }
                    sr.Close();

                    // If no line contains the marker, line is null after the loop and
                    // Process.Start throws, which the catch below logs.
                    Process.Start(line);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, with a class and method prefix, and only when a logger
                // is set; the user sees nothing.
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [image_screen_logo_MouseLeftButtonDown] {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Runs when a drag in the material list ends. It first hides the dragging mask and focus
        /// rectangles on the dragged item. It then reads the drop target's label_mouse_over text
        /// and commits the move only when that text starts with "inside"; otherwise it puts the
        /// selection back on the original item and refreshes the list.
        /// </summary>
        private void ListBox_meterial_ItemsReordered(object sender, RoutedEventArgs e)
        {
            // clear
            if (ListBox_meterial.OriginalItemIndex != -1)
            {
                // Get the ListBoxItem being reordered
                ListBoxItem lbi = (ListBoxItem)ListBox_meterial.ItemContainerGenerator.ContainerFromIndex(ListBox_meterial.OriginalItemIndex);

                // Find the DataTemplate that is inside of the ContentPresenter that is inside the ListBoxItem we are reordering
                ContentPresenter cp = FindVisualChild<ContentPresenter>(lbi);
                // cp or its template can be null when the container has no generated visuals yet;
                // the hide step is then skipped.
                if (cp != null)
                {
                    DataTemplate dt = cp.ContentTemplate;
                    if (dt != null)
                    {
                        // Load the Rectangle and Label element inside the DataTemplate
                        Rectangle draggingmask = (Rectangle)dt.FindName("DraggingMask", cp);
                        // FindName resolves names within the template instance applied to cp, so
                        // these rectangles belong to the dragged item and not to the shared
                        // template.
                        draggingmask.Visibility = System.Windows.Visibility.Hidden;
                        Rectangle draggingfocus = (Rectangle)dt.FindName("DraggingFocus", cp);
                        draggingfocus.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            

            // SelectedIndex holds the drop position here; -1 means there is no target, which the
            // restore in the outer else handles.
            if (ListBox_meterial.SelectedIndex != -1)
            {
                // Get the ListBoxItem being reordered
                ListBoxItem lbi = (ListBoxItem)ListBox_meterial.ItemContainerGenerator.ContainerFromIndex(ListBox_meterial.SelectedIndex);

                // Find the DataTemplate that is inside of the ContentPresenter that is inside the ListBoxItem we are reordering
                ContentPresenter cp = FindVisualChild<ContentPresenter>(lbi);
                if (cp != null)
                {
                    DataTemplate dt = cp.ContentTemplate;
                    if (dt != null)
                    {
                        // Load the Rectangle and Label element inside the DataTemplate
                        Label label_mouse_over = (Label)dt.FindName("label_mouse_over", cp);

                        if (label_mouse_over.Content != null && label_mouse_over.Content.ToString().StartsWith("inside"))
                        {
                            // Dropping below the original slot subtracts one from the target,
                            // because taking out the dragged item shifts later items up. Example:
                            // dragging index 1 onto index 4 calls RefreshSeq(1, 3), and dragging
                            // index 4 onto index 1 calls RefreshSeq(4, 1).
                            if (ListBox_meterial.SelectedIndex > ListBox_meterial.OriginalItemIndex)
                            {
                                // Update database seq
                                RefreshSeq(ListBox_meterial.OriginalItemIndex, ListBox_meterial.SelectedIndex - 1);
                            }
                            else
                            {
                                // Update database seq
                                RefreshSeq(ListBox_meterial.OriginalItemIndex, ListBox_meterial.SelectedIndex);
                            }
                        }
                        else
                        {
                            // Restore
                            ListBox_meterial.SelectedIndex = ListBox_meterial.OriginalItemIndex;
                            // Clearing OriginalItemIndex marks that no drag is in progress;
                            // Items.Refresh rebuilds the item views so the template state matches
                            // the data again.
                            ListBox_meterial.OriginalItemIndex = -1;
                            ListBox_meterial.Items.Refresh();
                        }
                        
                    }
                }

            }
            else
            {
                // Restore
                ListBox_meterial.SelectedIndex = ListBox_meterial.OriginalItemIndex;
                ListBox_meterial.Items.Refresh();
            }
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree under obj for the first element of type
        /// childItem. Each child is tested before its own subtree is searched, and the first hit
        /// anywhere ends the search; null means there is no match.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves one material from originalItemIndex to newItemIndex and renumbers only the items
        /// between the two positions. Numbering starts at the smaller Seq of the two items, so the
        /// range keeps its place in the overall order. Each renumbered item is written to the
        /// database for the selected zone, and then the flags are recomputed. Both indexes must be
        /// valid and m_selectedZone must be non-null.
        /// </summary>
        private void RefreshSeq(int originalItemIndex, int newItemIndex)
        {
            // Change sequence
            MeterialItem m = m_meterialList[originalItemIndex];
            MeterialItem sm = m_meterialList[newItemIndex];
            int refreshSeq = -1;
            // Example: items A,B,C,D with Seq 1,2,3,4 and a move from 0 to 2 give refreshSeq 1;
            // after the move the order is B,C,A, and they get 1,2,3 while D keeps 4. A move from 3
            // to 1 gives refreshSeq 2, and D,B,C become 2,3,4.
            if (sm.Seq >= m.Seq)
            {
                refreshSeq = m.Seq;
            }
            else
            {
                refreshSeq = sm.Seq;
            }

            // Move to another index
            m_meterialList.Move(originalItemIndex, newItemIndex);
            // Selecting the new index keeps the moved item highlighted after the refresh.
            ListBox_meterial.SelectedIndex = newItemIndex;

            // Update sequence
            if (newItemIndex >= originalItemIndex)
            {
                // Update m_meterialList seq
                for (int i = originalItemIndex; i <= newItemIndex; i++)
                {
                    MeterialItem item = m_meterialList[i];
                    if (item != null)
                    {
                        // Post-increment assigns the current number and then advances it, so
                        // consecutive items in the range get consecutive Seq values.
                        item.Seq = refreshSeq++;
                        DSLiteDatabaseAPI.UpdatePlaylistSeq(m_selectedZone.ID, item.ID, item.Seq);
                    }
                }
                
            }
            else
            {
                // Update m_meterialList seq
                for (int i = newItemIndex; i <= originalItemIndex; i++)
                {
                    MeterialItem item = m_meterialList[i];
                    if (item != null)
                    {
                        item.Seq = refreshSeq++;
                        DSLiteDatabaseAPI.UpdatePlaylistSeq(m_selectedZone.ID, item.ID, item.Seq);
                    }
                }
            }

            // Refresh flags 
            if (m_meterialList.Count != 1)
            {
                // Flags are rebuilt for every item, not just the moved range, because a move can
                // change which item is first or last.
                for (int i = 0; i < m_meterialList.Count; i++)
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
            else
            {
                // A single-item list gets IsOnlyOne, with both end flags cleared instead of
                // IsFirst and IsLast.
                MeterialItem m2 = m_meterialList[0];
                m2.IsOnlyOne = true;
                m2.IsFirst = false;
                m2.IsLast = false;
            }

            // Refresh screen
            ListBox_meterial.Items.Refresh();
        }

        /// <summary>
        /// Marking KeyDown handled stops handlers further along the bubbling route, such as those
        /// on parent elements, from acting on key presses from the material list unless they were
        /// registered for handled events.
        /// </summary>
        private void ListBox_meterial_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Same handling for key presses in the template layout list.
        /// </summary>
        private void ListBox_template_layout_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void image_screen_logo_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor replaces the cursor for the whole application, not just over the
            // logo, so MouseLeave must reset it to null to hand control back to each element's own
            // Cursor.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void image_screen_logo_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }
    }
}
