/*
 * Shows a message with localized OK and Cancel buttons and records which one was pressed in IsOK
 * and IsCancel. The constructor merges a language resource dictionary and only then reads the
 * button captions from it, and callers set the text with SendMessage. A button press only
 * collapses the window, so the caller reads the flags and ends the dialog with Close.
 */
using System;
using System.Windows;

namespace DS_Lite_WPF
{
    /// <summary>
    /// AlertWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AlertWindow : Window
    {
        public AlertWindow(string lang)
        {
            InitializeComponent();
            CurrentLang = lang;

            // A null or empty language falls back to en-US.
            if (string.IsNullOrEmpty(lang))
            {
                LoadLanguage("en-US");
            }
            else
            {
                LoadLanguage(lang);
            }
            UpdateMUI();
        }

        #region 類別屬性
        public bool IsOK { get; set; }
        public bool IsCancel { get; set; }
        public string CurrentLang { get; set; }
        #endregion

        #region 多國語系
        private void LoadLanguage(string lang)
        {
            ResourceDictionary dict = null;
            try
            {
                // A missing or unloadable language file is ignored: dict stays null and the
                // dictionaries already merged are kept as they are.
                dict = Application.LoadComponent(new Uri(string.Format(@"Language\{0}.xaml", lang), UriKind.Relative)) as ResourceDictionary;
            }
            catch (Exception)
            {
            }

            if (dict != null)
            {
                for (int i = 0; i < this.Resources.MergedDictionaries.Count; i++)
                {
                    ResourceDictionary dictionary = this.Resources.MergedDictionaries[i];
                    // Every merged dictionary except these style dictionaries is dropped, so only
                    // the styles and the newly loaded language remain.
                    if (dictionary.Source.ToString() != @"Styles\AutoScrollListBox.xaml" &&
                        dictionary.Source.ToString() != @"Styles\CustomButton.xaml" &&
                        dictionary.Source.ToString() != @"Styles\CustomComboBox4Marquee.xaml" &&
                        dictionary.Source.ToString() != @"Styles\CustomComboBox4Screen.xaml" &&
                        dictionary.Source.ToString() != @"Styles\TransparentBorderTabControl.xaml" &&
                        dictionary.Source.ToString() != @"Styles\CustomTextBox.xaml" &&
                        dictionary.Source.ToString() != @"Styles\CustomToggleButton.xaml" &&
                        dictionary.Source.ToString() != @"Styles\CustomScrollBar.xaml")
                    {
                        // Decrementing i after the removal makes the next pass look at the entry
                        // that slid into slot i.
                        this.Resources.MergedDictionaries.RemoveAt(i--);
                    }
                }

                this.Resources.MergedDictionaries.Add(dict);
            }
        }

        private void UpdateMUI()
        {
            // FindResource throws when a key is absent, so the language dictionary in use must
            // define alert_ok and alert_cancel.
            button_message_ok.Content = this.FindResource("alert_ok");
            button_message_cancel.Content = this.FindResource("alert_cancel");
        }
        #endregion

        public void SendMessage(string message)
        {
            textBlock_message.Text = message;
            // UpdateLayout measures the new text at once rather than on the next layout pass.
            textBlock_message.UpdateLayout();
        }

        private void button_message_cancel_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = true;
            IsOK = false;
            this.Visibility = Visibility.Collapsed;
        }

        private void button_message_ok_Click(object sender, RoutedEventArgs e)
        {
            IsCancel = false;
            IsOK = true;
            this.Visibility = Visibility.Collapsed;
        }

        public void Close()
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true; on a window not shown as a dialog WPF throws instead.
            this.DialogResult = true;
        }
    }
}
