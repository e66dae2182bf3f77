using System;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;

namespace DS_Lite_WPF
{
    /// <summary>
    /// The options of the current screen: its background music, a file that the user picks and
    /// a switch that turns it on or off. ShowDialog returns true when the user saves them.
    /// </summary>
    public class OptionWindow : Window
    {
        public string AudioPath { get; private set; }
        public bool IsBackgroundMusicOpened { get; private set; }

        private readonly TextBox m_path = new TextBox();
        private readonly CheckBox m_opened = new CheckBox();

        public OptionWindow(string lang, string audioPath, bool isBackgroundMusicOpened)
        {
            // The language dictionary comes from Language\{lang}.xaml, and a null or empty lang
            // falls back to en-US. FindResource throws if any key used below is missing from it.
            Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri(string.Format(@"Language\{0}.xaml", string.IsNullOrEmpty(lang) ? "en-US" : lang), UriKind.Relative)) as ResourceDictionary);
            Title = FindResource("option_title") as string;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Only AudioPath takes the passed value here; IsBackgroundMusicOpened stays false
            // until OK is pressed.
            AudioPath = audioPath;
            m_path.Text = audioPath;
            // Read-only, so the path changes only through the Browse dialog.
            m_path.IsReadOnly = true;
            m_path.Width = 320;
            m_opened.Content = FindResource("option_music_opened");
            m_opened.IsChecked = isBackgroundMusicOpened;

            Button browse = new Button { Content = FindResource("option_music_browse"), Margin = new Thickness(4, 0, 0, 0) };
            browse.Click += button_browse_Click;
            Button ok = new Button { Content = FindResource("alert_ok"), IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
            ok.Click += button_ok_Click;
            // Cancel has no handler: IsCancel closes the window with DialogResult false and leaves
            // both properties as they are.
            Button cancel = new Button { Content = FindResource("alert_cancel"), IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };

            StackPanel file = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 4) };
            file.Children.Add(m_path);
            file.Children.Add(browse);
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(new Label { Content = FindResource("option_music_title") });
            content.Children.Add(file);
            content.Children.Add(m_opened);
            content.Children.Add(buttons);
            Content = content;
        }

        private void button_browse_Click(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog dialog = new Forms.OpenFileDialog();
            dialog.Filter = string.Format("{0}(mp3,wav,wma)|*.mp3;*.wav;*.wma", FindResource("file_dialog_audio_files"));
            // A cancelled dialog leaves the previous path in the box.
            if (dialog.ShowDialog() == Forms.DialogResult.OK)
            {
                m_path.Text = dialog.FileName;
            }
        }

        /// <summary>
        /// Music can only be on with a file to play.
        /// </summary>
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            AudioPath = m_path.Text;
            // IsChecked is a bool?, so comparing with true treats the indeterminate null state as
            // off.
            IsBackgroundMusicOpened = m_opened.IsChecked == true && !string.IsNullOrEmpty(AudioPath);
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
