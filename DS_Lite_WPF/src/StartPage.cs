using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Bindings;
using Misc;
using SQLite;
using Utility;
using Forms = System.Windows.Forms;

namespace DS_Lite_WPF
{
    /// <summary>
    /// The first page: it checks the licence, finds the primary and the extended monitor, keeps
    /// each as a screen in the database and opens the one the user picks in a ScreenPage.
    /// </summary>
    public class StartPage : Page
    {
        public Logger CurrentLogger { get; set; }
        public string DBPath { get; set; }
        public string Server { get; set; }
        public ScreenPage CurrentScreenPage { get; set; }
        public bool IsNormal { get; set; }
        public LicenseItem License { get; private set; }

        private readonly string m_lang;
        private readonly TextBlock m_message = new TextBlock();
        private readonly ListBox m_screenList = new ListBox();
        private readonly Button m_open = new Button();
        private ScreenItem m_primary;
        private ScreenItem m_extend;

        public StartPage(string lang)
        {
            m_lang = lang;
            IsNormal = true;
            Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri(string.Format(@"Language\{0}.xaml", lang), UriKind.Relative)) as ResourceDictionary);
            Title = "Easy Signage";

            m_message.Margin = new Thickness(0, 0, 0, 12);
            m_message.TextWrapping = TextWrapping.Wrap;
            m_screenList.DisplayMemberPath = "DisplayText";
            m_screenList.MinHeight = 80;
            m_screenList.MouseDoubleClick += (sender, e) => OpenScreen();
            m_open.Content = FindResource("start_open");
            m_open.IsEnabled = false;
            m_open.HorizontalAlignment = HorizontalAlignment.Right;
            m_open.Margin = new Thickness(0, 12, 0, 0);
            m_open.Click += (sender, e) => OpenScreen();

            StackPanel content = new StackPanel { Margin = new Thickness(24), MaxWidth = 560 };
            content.Children.Add(new TextBlock { Text = FindResource("start_title") as string, FontSize = 24, Margin = new Thickness(0, 0, 0, 12) });
            content.Children.Add(m_message);
            content.Children.Add(m_screenList);
            content.Children.Add(m_open);
            Content = content;
        }

        /// <summary>
        /// Asks the licence server named by Server. Only a granted licence that has not expired
        /// lets the monitors be found and opened; otherwise the page says so and stays closed.
        /// </summary>
        public void LoadLicense()
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            License = LicenseUtility.RequestLicense(Server, Environment.MachineName, "Easy Signage", version);
            if (!License.Success || License.Expired)
            {
                m_message.Text = FindResource("start_license_invalid") as string;
                if (CurrentLogger != null)
                    CurrentLogger.Append(string.Format("[StartPage] [LoadLicense] no valid licence from {0}", Server));
                return;
            }
            FindScreens();
        }

        /// <summary>
        /// Keeps the primary and the extended monitor as the screens "primary" and "extend": a new
        /// one is inserted, a known one gets its place and size updated. A monitor that is not
        /// there keeps its stored screen with the status "no_detected".
        /// </summary>
        private void FindScreens()
        {
            List<ScreenItem> stored = new List<ScreenItem>();
            if (DSLiteDatabaseAPI.GetScreens(ref stored) != 0)
            {
                m_message.Text = DSLiteDatabaseAPI.ErrorMessage;
                return;
            }
            Forms.Screen extended = null;
            foreach (Forms.Screen screen in Forms.Screen.AllScreens)
            {
                if (!screen.Primary && extended == null)
                    extended = screen;
            }
            m_primary = KeepScreen(stored, "primary", Forms.Screen.PrimaryScreen);
            m_extend = KeepScreen(stored, "extend", extended);
            if (m_primary == null || m_extend == null)
            {
                return;
            }
            m_screenList.ItemsSource = new[] { m_primary, m_extend };
            m_screenList.SelectedIndex = 0;
            m_open.IsEnabled = true;
        }

        private ScreenItem KeepScreen(List<ScreenItem> stored, string type, Forms.Screen monitor)
        {
            ScreenItem item = stored.Find(s => s.Type == type);
            int result = 0;
            if (item == null)
            {
                // A monitor never seen gets a full HD screen until it is connected.
                item = new ScreenItem { ID = GuidUtility.NewGuid(), Type = type, Width = 1920, Height = 1080, AudioPath = "", IsPlayOut = true };
                SetBounds(item, monitor);
                result = DSLiteDatabaseAPI.InsertScreen(item.ID, type, item.MonitorName, item.Left.ToString(), item.Top.ToString(), item.Width.ToString(),
                                                        item.Height.ToString(), item.AudioPath, "0", "0", false);
            }
            else if (monitor != null)
            {
                SetBounds(item, monitor);
                result = DSLiteDatabaseAPI.UpdateScreen(item.ID, type, item.MonitorName, item.Left.ToString(), item.Top.ToString(), item.Width.ToString(),
                                                        item.Height.ToString(), item.AudioPath, item.IsBackgroundMusicOpened);
            }
            if (result != 0)
            {
                m_message.Text = DSLiteDatabaseAPI.ErrorMessage;
                return null;
            }

            item.Status = monitor == null ? "no_detected" : "found";
            item.MonitorName = monitor == null ? type : monitor.DeviceName;
            item.Resolution = ResolutionOf(item.Width, item.Height);
            item.DisplayText = string.Format("{0} ({1}x{2}) - {3}", item.MonitorName, item.Width, item.Height,
                FindResource(monitor == null ? "tip_screen_no_detected" : "start_status_found"));
            return item;
        }

        private static void SetBounds(ScreenItem item, Forms.Screen monitor)
        {
            if (monitor == null)
                return;
            item.MonitorName = monitor.DeviceName;
            item.Left = monitor.Bounds.Left;
            item.Top = monitor.Bounds.Top;
            item.Width = monitor.Bounds.Width;
            item.Height = monitor.Bounds.Height;
        }

        /// <summary>
        /// The screen shape of the editor's monitor tabs nearest to the size: 4X3, 16X9, 3X4 or
        /// 9X16.
        /// </summary>
        private static string ResolutionOf(int width, int height)
        {
            double ratio = height == 0 ? 16.0 / 9 : (double)width / height;
            if (ratio >= 1)
                return ratio < (4.0 / 3 + 16.0 / 9) / 2 ? "4X3" : "16X9";
            return ratio > (3.0 / 4 + 9.0 / 16) / 2 ? "3X4" : "9X16";
        }

        /// <summary>
        /// Opens the chosen monitor's screen for editing, the other one staying found.
        /// </summary>
        private void OpenScreen()
        {
            ScreenItem chosen = m_screenList.SelectedItem as ScreenItem;
            // With no screen chosen (an empty list after a refused licence) the message stays.
            if (chosen == null)
            {
                return;
            }
            if (chosen.Status == "no_detected")
            {
                m_message.Text = FindResource("tip_screen_no_detected") as string;
                return;
            }
            foreach (ScreenItem screen in new[] { m_primary, m_extend })
            {
                if (screen.Status != "no_detected")
                    screen.Status = screen == chosen ? "edit" : "found";
            }

            CurrentScreenPage = new ScreenPage(m_lang);
            CurrentScreenPage.CurrentLogger = CurrentLogger;
            CurrentScreenPage.DBPath = DBPath;
            CurrentScreenPage.IsNormal = IsNormal;
            CurrentScreenPage.LoadScreen(m_primary, m_extend, IsNormal);
            NavigationService.Navigate(CurrentScreenPage);
        }
    }
}
