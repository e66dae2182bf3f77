/*
 * Extends a WPF ComboBox of ScreenItem entries so each screen's play-out flag can be toggled from
 * a check box. The header check box acts on the selected item; in the drop-down rows, row 0 acts
 * on Items[0] and every other row on Items[1]. Each toggle sets ScreenItem.IsPlayOut and persists
 * it with DSLiteDatabaseAPI.UpdateScreenIsPlayOut. Parts are looked up by name in the control
 * template and in each row's data template, with the check box name suffixed by Lang, so Lang must
 * be set and the template applied before any public method or drop-down event runs. The control's
 * own IsPlayOut chooses between an editable drop-down and a read-only one.
 */
using Bindings;
using SQLite;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace DS_Lite_WPF
{
    /// <summary>
    /// Items are expected to be ScreenItem objects; most loops cast with as and then read members,
    /// so an item of another type throws a NullReferenceException there.
    /// </summary>
    public class ScreenComboBox : ComboBox
    {
        /// <summary>
        /// Loaded on first use by PrepareSwitch, DisableSwitch, EnableSwitch or either drop-down
        /// handler, and kept for the control's lifetime. The texts shown are read with
        /// FindResource, which searches the element and application resource tree.
        /// </summary>
        private ResourceDictionary rd;

        /// <summary>
        /// Chooses the language dictionary ("en" gives en-US, anything else zh-TW) and is the
        /// suffix of the check box name, for example checkBox_screen_switch_en. A null value throws
        /// at the first Lang.Equals call.
        /// </summary>
        public string Lang { get; set; }

        /// <summary>
        /// Set by the caller. When true, the drop-down handlers show the switches greyed and
        /// disabled, so no screen can be toggled.
        /// </summary>
        public bool IsPlayOut { get; set; }

        public ScreenComboBox()
        {
            IsPlayOut = false;
        }

        /// <summary>
        /// Runs base initialization first and then subscribes to the drop-down events. This runs
        /// once per control, so each handler is attached a single time.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            DropDownOpened += ScreenComboBox_DropDownOpened;
            DropDownClosed += ScreenComboBox_DropDownClosed;
        }

        /// <summary>
        /// Wires the header check box and every generated row's check box to their handlers, and
        /// sets the "on air" title in the header and in each row. Call it after the template is
        /// applied, because FindName on an unapplied template returns null and the next dereference
        /// throws.
        /// </summary>
        public void PrepareSwitch()
        {
            // The same lazy load appears in every entry point, so whichever runs first fills rd
            // and the rest skip it.
            if (rd == null)
            {
                if (Lang.Equals("en"))
                {
                    rd = Application.LoadComponent(new Uri(@"Language\en-US.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                else
                {
                    rd = Application.LoadComponent(new Uri(@"Language\zh-TW.xaml", UriKind.Relative)) as ResourceDictionary;
                }
            }

            TextBlock textBlock = this.Template.FindName("textBlock_switch_title", this) as TextBlock;
            // The header title is set to the on-air text whatever the selected item's state is.
            textBlock.Text = this.FindResource("screen_header_onair") as string;

            // A direct cast is used here, so a template without a check box for the current Lang
            // throws an InvalidCastException or, later, a NullReferenceException.
            CheckBox checkBox_screen_switch = (CheckBox)this.Template.FindName("checkBox_screen_switch_" + Lang, this);

            // The header events are added with += alone. Repeated calls to PrepareSwitch add more
            // subscriptions, unlike the per-row remove-then-add below.
            checkBox_screen_switch.Checked += checkBox_Checked;
            checkBox_screen_switch.Unchecked += checkBox_Unchecked;
            checkBox_screen_switch.PreviewMouseLeftButtonDown += checkBox_PreviewMouseLeftButtonDown;

            for (int i = 0; i < this.Items.Count; i++)
            {
                ScreenItem screenItem = this.Items[i] as ScreenItem;
                if (screenItem != null)
                {
                    // ContainerFromIndex returns null for rows whose containers have not been
                    // generated, typically before the drop-down has ever opened. Those rows are
                    // skipped and picked up again in ScreenComboBox_DropDownOpened.
                    ComboBoxItem comboBoxItem = (ComboBoxItem)(this.ItemContainerGenerator.ContainerFromIndex(i));
                    if (comboBoxItem != null)
                    {
                        // Takes the first ContentPresenter found depth-first inside the
                        // ComboBoxItem, and uses it as the name scope for the row's DataTemplate.
                        ContentPresenter targetContentPresenter = FindVisualChild<ContentPresenter>(comboBoxItem);
                        if (targetContentPresenter != null)
                        {
                            DataTemplate dataTemplate = targetContentPresenter.ContentTemplate;
                            CheckBox checkBox_inDropDown = (CheckBox)dataTemplate.FindName("checkBox_screen_switch_" + Lang, targetContentPresenter);
                            // Row 0 gets the master handlers, which write Items[0]. Every other
                            // row gets the extend handlers, which always write Items[1]; with
                            // three rows, for example, both row 1 and row 2 update Items[1].
                            if (i == 0)
                            {
                                // Removing before adding keeps exactly one subscription of this
                                // control per handler, even though this wiring also runs on every
                                // drop-down opening.
                                checkBox_inDropDown.Checked -= checkBoxMaster_Checked;
                                checkBox_inDropDown.Checked += checkBoxMaster_Checked;
                                checkBox_inDropDown.Unchecked -= checkBoxMaster_Unchecked;
                                checkBox_inDropDown.Unchecked += checkBoxMaster_Unchecked;
                            }
                            else
                            {
                                checkBox_inDropDown.Checked -= checkBoxExtend_Checked;
                                checkBox_inDropDown.Checked += checkBoxExtend_Checked;
                                checkBox_inDropDown.Unchecked -= checkBoxExtend_Unchecked;
                                checkBox_inDropDown.Unchecked += checkBoxExtend_Unchecked;
                            }

                            checkBox_inDropDown.PreviewMouseLeftButtonDown += checkBoxInItem_PreviewMouseLeftButtonDown;

                            TextBlock textBlock_inDropDown = (TextBlock)dataTemplate.FindName("textBlock_switch_title", targetContentPresenter);
                            // Rows whose Status is "found" or "edit" get a black title; any other
                            // status gets the system grey text brush. The title text is the same
                            // in both cases.
                            if (screenItem.Status == "found" || screenItem.Status == "edit")
                            {
                                textBlock_inDropDown.Foreground = Brushes.Black;
                                textBlock_inDropDown.Text = this.FindResource("screen_header_onair") as string;
                            }
                            else
                            {
                                textBlock_inDropDown.Foreground = SystemColors.GrayTextBrush;
                                textBlock_inDropDown.Text = this.FindResource("screen_header_onair") as string;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guards the header check box. If no item other than the selected one has IsPlayOut set
        /// and the box is currently checked, the click is marked handled so the CheckBox never
        /// toggles, which keeps at least one screen on air.
        /// </summary>
        void checkBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;

            bool hasPlayOutSelected = false;
            for (int i = 0; i < this.Items.Count; i++)
            {
                ScreenItem item = this.Items[i] as ScreenItem;
                // With SelectedIndex -1 no item is excluded. Example: items [true, false] with
                // item 0 selected give hasPlayOutSelected false, so unchecking is blocked; with
                // [true, true] it is true and the uncheck goes through.
                if (i != this.SelectedIndex && item.IsPlayOut)
                {
                    hasPlayOutSelected = true;
                }
            }
            if (!hasPlayOutSelected)
            {
                if (checkBox.IsChecked == true)
                {
                    // Handling the preview event stops the CheckBox from processing the
                    // mouse-down, so IsChecked stays as it is and neither Checked nor Unchecked is
                    // raised.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Fires when the header box becomes checked, whether by the user or by code that sets
        /// IsChecked. It updates the in-memory item and the database row with the same value; with
        /// no selection it does nothing.
        /// </summary>
        void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.SelectedIndex != -1)
            {
                ScreenItem item = this.Items[this.SelectedIndex] as ScreenItem;

                item.IsPlayOut = true;
                DSLiteDatabaseAPI.UpdateScreenIsPlayOut(item.ID, true);
            }
        }

        /// <summary>
        /// Mirror of checkBox_Checked that clears the flag of the selected item in memory and in
        /// the database.
        /// </summary>
        void checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.SelectedIndex != -1)
            {
                ScreenItem item = this.Items[this.SelectedIndex] as ScreenItem;

                item.IsPlayOut = false;
                DSLiteDatabaseAPI.UpdateScreenIsPlayOut(item.ID, false);
            }
        }

        /// <summary>
        /// Always targets Items[0] whatever the sender is, so it must only be attached to row 0's
        /// check box. An empty list throws ArgumentOutOfRangeException.
        /// </summary>
        void checkBoxMaster_Checked(object sender, RoutedEventArgs e)
        {
            ScreenItem item = this.Items[0] as ScreenItem;

            item.IsPlayOut = true;
            DSLiteDatabaseAPI.UpdateScreenIsPlayOut(item.ID, true);
        }

        /// <summary>
        /// Clears Items[0]'s flag in memory and in the database.
        /// </summary>
        void checkBoxMaster_Unchecked(object sender, RoutedEventArgs e)
        {
            ScreenItem item = this.Items[0] as ScreenItem;

            item.IsPlayOut = false;
            DSLiteDatabaseAPI.UpdateScreenIsPlayOut(item.ID, false);
        }

        /// <summary>
        /// Always targets Items[1]. It needs at least two items; with fewer, the indexer throws.
        /// </summary>
        void checkBoxExtend_Checked(object sender, RoutedEventArgs e)
        {
            ScreenItem item = this.Items[1] as ScreenItem;

            item.IsPlayOut = true;
            DSLiteDatabaseAPI.UpdateScreenIsPlayOut(item.ID, true);
        }

        /// <summary>
        /// Clears Items[1]'s flag in memory and in the database.
        /// </summary>
        void checkBoxExtend_Unchecked(object sender, RoutedEventArgs e)
        {
            ScreenItem item = this.Items[1] as ScreenItem;

            item.IsPlayOut = false;
            DSLiteDatabaseAPI.UpdateScreenIsPlayOut(item.ID, false);
        }

        /// <summary>
        /// Guards the drop-down row check boxes. It counts the on-air items across the whole list,
        /// and when exactly one is on air it refuses to uncheck a checked box.
        /// </summary>
        void checkBoxInItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;

            int count = 0;
            for (int i = 0; i < this.Items.Count; i++)
            {
                ScreenItem item = this.Items[i] as ScreenItem;
                if (item.IsPlayOut)
                {
                    count++;
                }
            }
            // Example: flags [true, false] give count 1, so a click on the checked box is
            // swallowed, while a click on the unchecked box still checks it. With [true, true],
            // count is 2 and either box may be unchecked.
            if (count == 1)
            {
                if (checkBox.IsChecked == true)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Pushes the selected item's flag into the header check box. If the value changes, Checked
        /// or Unchecked fires, and checkBox_Checked or checkBox_Unchecked writes the same value
        /// back to the database.
        /// </summary>
        public void UpdateCurrentScreen()
        {
            if (this.SelectedIndex != -1)
            {
                ScreenItem item = this.Items[this.SelectedIndex] as ScreenItem;
                CheckBox checkBox_screen_switch = this.Template.FindName("checkBox_screen_switch_" + Lang, this) as CheckBox;
                if (checkBox_screen_switch != null)
                {
                    checkBox_screen_switch.IsChecked = item.IsPlayOut;
                }
            }
        }

        /// <summary>
        /// Greys out and disables the header switch and the switches of "found" and "edit" rows.
        /// Rows of other statuses and rows without a generated container are left as they are.
        /// </summary>
        public void DisableSwitch()
        {
            if (rd == null)
            {
                if (Lang.Equals("en"))
                {
                    rd = Application.LoadComponent(new Uri(@"Language\en-US.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                else
                {
                    rd = Application.LoadComponent(new Uri(@"Language\zh-TW.xaml", UriKind.Relative)) as ResourceDictionary;
                }
            }
            // Unlike the checked lookup below it, this result is dereferenced directly, so the
            // template must contain the title TextBlock.
            TextBlock textBlock = this.Template.FindName("textBlock_switch_title", this) as TextBlock;

            textBlock.Foreground = SystemColors.GrayTextBrush;
            ScreenItem item = this.SelectedIndex != -1 ? this.Items[this.SelectedIndex] as ScreenItem : null;
            // The title text is only rewritten when the selected item is on air; otherwise its
            // existing text stays and only its colour changes.
            if (item != null && item.IsPlayOut)
            {
                textBlock.Text = this.FindResource("screen_header_onair") as string;
            }

            CheckBox checkBox_screen_switch = this.Template.FindName("checkBox_screen_switch_" + Lang, this) as CheckBox;
            if (checkBox_screen_switch != null)
            {
                checkBox_screen_switch.IsEnabled = false;
            }

            for (int i = 0; i < this.Items.Count; i++)
            {
                ScreenItem screenItem = this.Items[i] as ScreenItem;
                if (screenItem.Status == "found" || screenItem.Status == "edit")
                {
                    ComboBoxItem comboBoxItem = (ComboBoxItem)(this.ItemContainerGenerator.ContainerFromIndex(i));
                    if (comboBoxItem != null)
                    {
                        ContentPresenter targetContentPresenter = FindVisualChild<ContentPresenter>(comboBoxItem);
                        if (targetContentPresenter != null)
                        {
                            DataTemplate dataTemplate = targetContentPresenter.ContentTemplate;
                            CheckBox checkBox_inDropDown = (CheckBox)dataTemplate.FindName("checkBox_screen_switch_" + Lang, targetContentPresenter);
                            checkBox_inDropDown.IsEnabled = false;

                            // Only rows that are on air get their title recoloured grey; titles of
                            // rows that are off air keep their current brush.
                            if (screenItem.IsPlayOut)
                            {
                                TextBlock textBlock_inDropDown = (TextBlock)dataTemplate.FindName("textBlock_switch_title", targetContentPresenter);
                                textBlock_inDropDown.Foreground = SystemColors.GrayTextBrush;
                                textBlock_inDropDown.Text = this.FindResource("screen_header_onair") as string;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses DisableSwitch: white header title, enabled header and row check boxes, and
        /// black titles for on-air "found"/"edit" rows. It follows the same lookups and skip rules.
        /// </summary>
        public void EnableSwitch()
        {
            if (rd == null)
            {
                if (Lang.Equals("en"))
                {
                    rd = Application.LoadComponent(new Uri(@"Language\en-US.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                else
                {
                    rd = Application.LoadComponent(new Uri(@"Language\zh-TW.xaml", UriKind.Relative)) as ResourceDictionary;
                }
            }
            TextBlock textBlock = this.Template.FindName("textBlock_switch_title", this) as TextBlock;

            textBlock.Foreground = Brushes.White;
            ScreenItem item = this.SelectedIndex != -1 ? this.Items[this.SelectedIndex] as ScreenItem : null;
            if (item != null && item.IsPlayOut)
            {
                textBlock.Text = this.FindResource("screen_header_onair") as string;
            }

            CheckBox checkBox_screen_switch = this.Template.FindName("checkBox_screen_switch_" + Lang, this) as CheckBox;
            if (checkBox_screen_switch != null)
            {
                checkBox_screen_switch.IsEnabled = true;
            }

            for (int i = 0; i < this.Items.Count; i++)
            {
                ScreenItem screenItem = this.Items[i] as ScreenItem;
                if (screenItem.Status == "found" || screenItem.Status == "edit")
                {
                    ComboBoxItem comboBoxItem = (ComboBoxItem)(this.ItemContainerGenerator.ContainerFromIndex(i));
                    if (comboBoxItem != null)
                    {
                        ContentPresenter targetContentPresenter = FindVisualChild<ContentPresenter>(comboBoxItem);
                        if (targetContentPresenter != null)
                        {
                            DataTemplate dataTemplate = targetContentPresenter.ContentTemplate;
                            CheckBox checkBox_inDropDown = (CheckBox)dataTemplate.FindName("checkBox_screen_switch_" + Lang, targetContentPresenter);
                            checkBox_inDropDown.IsEnabled = true;

                            if (screenItem.IsPlayOut)
                            {
                                TextBlock textBlock_inDropDown = (TextBlock)dataTemplate.FindName("textBlock_switch_title", targetContentPresenter);
                                textBlock_inDropDown.Foreground = Brushes.Black;
                                textBlock_inDropDown.Text = this.FindResource("screen_header_onair") as string;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every generated "found"/"edit" row each time the list opens, because row
        /// containers can be created or recycled between openings. The header switch is disabled
        /// while the list is open in both modes.
        /// </summary>
        void ScreenComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (rd == null)
            {
                if (Lang.Equals("en"))
                {
                    rd = Application.LoadComponent(new Uri(@"Language\en-US.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                else
                {
                    rd = Application.LoadComponent(new Uri(@"Language\zh-TW.xaml", UriKind.Relative)) as ResourceDictionary;
                }
            }

            //如果不是正在撥出視訊，動態調整下拉選單
            if (!IsPlayOut)
            {
                // Editable mode: the header is greyed and locked, and the row check boxes become
                // the controls that are used.
                TextBlock textBlock = this.Template.FindName("textBlock_switch_title", this) as TextBlock;
                textBlock.Foreground = SystemColors.GrayTextBrush;

                CheckBox checkBox_screen_switch = this.Template.FindName("checkBox_screen_switch_" + Lang, this) as CheckBox;
                checkBox_screen_switch.IsEnabled = false;

                for (int i = 0; i < this.Items.Count; i++)
                {
                    ScreenItem screenItem = this.Items[i] as ScreenItem;
                    if (screenItem.Status == "found" || screenItem.Status == "edit")
                    {
                        ComboBoxItem comboBoxItem = (ComboBoxItem)(this.ItemContainerGenerator.ContainerFromIndex(i));
                        if (comboBoxItem != null)
                        {
                            ContentPresenter targetContentPresenter = FindVisualChild<ContentPresenter>(comboBoxItem);
                            if (targetContentPresenter != null)
                            {
                                DataTemplate dataTemplate = targetContentPresenter.ContentTemplate;
                                TextBlock textBlock_inDropDown = (TextBlock)dataTemplate.FindName("textBlock_switch_title", targetContentPresenter);
                                textBlock_inDropDown.Foreground = Brushes.Black;
                                textBlock_inDropDown.Text = this.FindResource("screen_header_onair") as string;

                                CheckBox checkBox_inDropDown = (CheckBox)dataTemplate.FindName("checkBox_screen_switch_" + Lang, targetContentPresenter);
                                checkBox_inDropDown.IsEnabled = true;
                                // IsChecked is set before the handlers below are re-attached. On a
                                // first wiring no handler runs. If PrepareSwitch or an earlier
                                // opening already attached them, a changed value fires them and
                                // writes the database.
                                checkBox_inDropDown.IsChecked = screenItem.IsPlayOut;
                                if (i == 0)
                                {
                                    checkBox_inDropDown.Checked -= checkBoxMaster_Checked;
                                    checkBox_inDropDown.Checked += checkBoxMaster_Checked;
                                    checkBox_inDropDown.Unchecked -= checkBoxMaster_Unchecked;
                                    checkBox_inDropDown.Unchecked += checkBoxMaster_Unchecked;
                                }
                                else
                                {
                                    checkBox_inDropDown.Checked -= checkBoxExtend_Checked;
                                    checkBox_inDropDown.Checked += checkBoxExtend_Checked;
                                    checkBox_inDropDown.Unchecked -= checkBoxExtend_Unchecked;
                                    checkBox_inDropDown.Unchecked += checkBoxExtend_Unchecked;
                                }
                                checkBox_inDropDown.PreviewMouseLeftButtonDown -= checkBoxInItem_PreviewMouseLeftButtonDown;
                                checkBox_inDropDown.PreviewMouseLeftButtonDown += checkBoxInItem_PreviewMouseLeftButtonDown;

                                // The row label shows the "found" or "edit" status text from
                                // resources, keyed directly by the item's Status.
                                Label label_screen_display = (Label)dataTemplate.FindName("label_screen_display", targetContentPresenter);
                                if (screenItem.Status == "found")
                                {
                                    label_screen_display.Content = this.FindResource("start_status_found") as string;
                                }
                                else if (screenItem.Status == "edit")
                                {
                                    label_screen_display.Content = this.FindResource("start_status_edit") as string;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Play-out mode: rows show their current state but cannot be toggled, and the
                // per-row preview guard is not re-attached here.
                for (int i = 0; i < this.Items.Count; i++)
                {
                    ScreenItem screenItem = this.Items[i] as ScreenItem;
                    if (screenItem.Status == "found" || screenItem.Status == "edit")
                    {
                        ComboBoxItem comboBoxItem = (ComboBoxItem)(this.ItemContainerGenerator.ContainerFromIndex(i));
                        if (comboBoxItem != null)
                        {
                            ContentPresenter targetContentPresenter = FindVisualChild<ContentPresenter>(comboBoxItem);
                            if (targetContentPresenter != null)
                            {
                                DataTemplate dataTemplate = targetContentPresenter.ContentTemplate;
                                TextBlock textBlock_inDropDown = (TextBlock)dataTemplate.FindName("textBlock_switch_title", targetContentPresenter);
                                textBlock_inDropDown.Foreground = SystemColors.GrayTextBrush;
                                textBlock_inDropDown.Text = this.FindResource("screen_header_onair") as string;

                                CheckBox checkBox_inDropDown = (CheckBox)dataTemplate.FindName("checkBox_screen_switch_" + Lang, targetContentPresenter);
                                checkBox_inDropDown.IsChecked = screenItem.IsPlayOut;
                                checkBox_inDropDown.IsEnabled = true;
                                // Net result of this pair is a disabled check box that still shows
                                // screenItem.IsPlayOut.
                                checkBox_inDropDown.IsEnabled = false;

                                if (i == 0)
                                {
                                    checkBox_inDropDown.Checked -= checkBoxMaster_Checked;
                                    checkBox_inDropDown.Checked += checkBoxMaster_Checked;
                                    checkBox_inDropDown.Unchecked -= checkBoxMaster_Unchecked;
                                    checkBox_inDropDown.Unchecked += checkBoxMaster_Unchecked;
                                }
                                else
                                {
                                    checkBox_inDropDown.Checked -= checkBoxExtend_Checked;
                                    checkBox_inDropDown.Checked += checkBoxExtend_Checked;
                                    checkBox_inDropDown.Unchecked -= checkBoxExtend_Unchecked;
                                    checkBox_inDropDown.Unchecked += checkBoxExtend_Unchecked;
                                }

                                Label label_screen_display = (Label)dataTemplate.FindName("label_screen_display", targetContentPresenter);
                                // Only off-air rows get a label: the selected row is labelled with
                                // the edit text and every other row with the found text. On-air
                                // rows keep whatever label they had.
                                if (!screenItem.IsPlayOut)
                                {
                                    if (i == this.SelectedIndex)
                                    {
                                        label_screen_display.Content = this.FindResource("start_status_edit") as string;
                                    }
                                    else
                                    {
                                        label_screen_display.Content = this.FindResource("start_status_found") as string;
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Restores the header switch from the selected item once the list closes. It stays enabled
        /// with a white title in editable mode, and greyed and disabled in play-out mode. With no
        /// selection nothing changes.
        /// </summary>
        void ScreenComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (rd == null)
            {
                if (Lang.Equals("en"))
                {
                    rd = Application.LoadComponent(new Uri(@"Language\en-US.xaml", UriKind.Relative)) as ResourceDictionary;
                }
                else
                {
                    rd = Application.LoadComponent(new Uri(@"Language\zh-TW.xaml", UriKind.Relative)) as ResourceDictionary;
                }
            }
            if (!IsPlayOut)
            {
                if (this.SelectedIndex != -1)
                {
                    bool isChecked = false;
                    ScreenItem item = this.Items[this.SelectedIndex] as ScreenItem;
                    isChecked = item.IsPlayOut;

                    TextBlock textBlock = this.Template.FindName("textBlock_switch_title", this) as TextBlock;
                    textBlock.Foreground = Brushes.White;
                    textBlock.Text = this.FindResource("screen_header_onair") as string;

                    CheckBox checkBox_screen_switch = this.Template.FindName("checkBox_screen_switch_" + Lang, this) as CheckBox;
                    if (checkBox_screen_switch != null)
                    {
                        // This may raise Checked or Unchecked on the header box, which calls the
                        // header handlers and rewrites the selected item's flag with the value
                        // just read from it.
                        checkBox_screen_switch.IsChecked = isChecked;
                        checkBox_screen_switch.IsEnabled = true;
                    }
                }
            }
            else
            {
                if (this.SelectedIndex != -1)
                {
                    bool isChecked = false;
                    ScreenItem item = this.Items[this.SelectedIndex] as ScreenItem;
                    isChecked = item.IsPlayOut;

                    TextBlock textBlock = this.Template.FindName("textBlock_switch_title", this) as TextBlock;
                    textBlock.Foreground = SystemColors.GrayTextBrush;
                    textBlock.Text = this.FindResource("screen_header_onair") as string;

                    CheckBox checkBox_screen_switch = this.Template.FindName("checkBox_screen_switch_" + Lang, this) as CheckBox;
                    if (checkBox_screen_switch != null)
                    {
                        checkBox_screen_switch.IsChecked = isChecked;
                        checkBox_screen_switch.IsEnabled = true;
                        // As in the drop-down rows, the enable-then-disable pair leaves the header
                        // box disabled while still showing the item's state.
                        checkBox_screen_switch.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree. At each level it tests a child before
        /// descending into it, so the first match in document order is returned, and null when
        /// nothing below obj matches.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                // A child that matches is returned at once and its own children are not searched;
                // otherwise the search recurses into it before moving to the next sibling.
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
            // Reached when obj has no children or no descendant of the requested type, which
            // callers treat as "row not ready" and skip.
            return null;
        }
    }
}
