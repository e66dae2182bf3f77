/*
 * Drives the page's preview modes: a layout preview per aspect-ratio tab, a whole-zone playlist
 * preview and a single-item preview, along with the zone's normal or stretched mode and a recount
 * of marquee lengths. Starting a preview stops every zone that is playing, saves the selected
 * zone, gives it the grid and screen widths and starts playback. It then raises the current mask
 * and disables the controls that could change the zone. Stopping undoes those steps on the
 * selected zone. Mask clicks and helpers flip toggle buttons through their UI Automation toggle
 * pattern, so the Checked and Unchecked handlers run just as they would for a user click.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Automation.Peers;
using Bindings;
using SQLite;
using System.Windows.Automation.Provider;
using Utility;

namespace DS_Lite_WPF
{
    /// <summary>
    /// ScreenPage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenPage : Page
    {
        /// <summary>
        /// 显示布局预览
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void toggleButton_9X16_preview_Checked(object sender, RoutedEventArgs e)
        {
            // Runs when the 9:16 toggle becomes checked, whether from a user click or from the
            // automation Toggle that the mask handlers below call for tab index 3.
            PreviewLayout();

            // The label switches to the close text only after PreviewLayout returns. FindResource
            // throws ResourceReferenceKeyNotFoundException if the key is in no reachable resource
            // dictionary.
            toggleButton_9X16_preview.Content = this.FindResource("screen_layout_preview_close");
        }

        /// <summary>
        /// 关闭布局预览
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void toggleButton_9X16_preview_Unchecked(object sender, RoutedEventArgs e)
        {
            // Runs when the toggle goes from checked to unchecked. The label then goes back to the
            // open text, so the button offers the action opposite to its state.
            StopPreviewLayout();
            toggleButton_9X16_preview.Content = this.FindResource("screen_layout_preview");
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the border_mask_edit_playlist control.
        /// Toggles the layout preview button of the current tab.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void border_mask_edit_playlist_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on this mask flips the layout-preview toggle of whichever ratio tab is
            // shown. Toggle on the automation peer changes IsChecked, which raises the same
            // Checked or Unchecked handler that a real click would.
            try
            {
                // Index 0 maps to 4:3, 1 to 16:9, 2 to 3:4 and 3 to 9:16. Any other value, such as
                // -1 when no tab is selected, falls to default and does nothing.
                switch (tabControl_monitor.SelectedIndex)
                {
                    case 0:
                        // GetPattern(Toggle) on a ToggleButtonAutomationPeer returns the peer
                        // itself as IToggleProvider. If the button is disabled, Toggle throws
                        // ElementNotEnabledException and control ends in the catch below.
                        ToggleButtonAutomationPeer peer0 = new ToggleButtonAutomationPeer(toggleButton_4X3_preview);
                        IToggleProvider toggleProv0 = peer0.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv0.Toggle();
                        break;
                    case 1:
                        ToggleButtonAutomationPeer peer1 = new ToggleButtonAutomationPeer(toggleButton_16X9_preview);
                        IToggleProvider toggleProv1 = peer1.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv1.Toggle();
                        break;
                    case 2:
                        ToggleButtonAutomationPeer peer2 = new ToggleButtonAutomationPeer(toggleButton_3X4_preview);
                        IToggleProvider toggleProv2 = peer2.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv2.Toggle();
                        break;
                    case 3:
                        ToggleButtonAutomationPeer peer3 = new ToggleButtonAutomationPeer(toggleButton_9X16_preview);
                        IToggleProvider toggleProv3 = peer3.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv3.Toggle();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                // Failures are swallowed. They are appended to CurrentLogger when one is set and
                // are otherwise dropped without notice.
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [border_mask_edit_playlist_MouseLeftButtonDown] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Uses the same tab-to-toggle mapping as the playlist mask handler, for the layout-top
        /// mask. A click while a zone or item preview has the ratio toggles disabled throws inside
        /// Toggle and is only logged.
        /// </summary>
        private void border_mask_edit_layout_top_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                switch (tabControl_monitor.SelectedIndex)
                {
                    case 0:
                        ToggleButtonAutomationPeer peer0 = new ToggleButtonAutomationPeer(toggleButton_4X3_preview);
                        IToggleProvider toggleProv0 = peer0.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv0.Toggle();
                        break;
                    case 1:
                        ToggleButtonAutomationPeer peer1 = new ToggleButtonAutomationPeer(toggleButton_16X9_preview);
                        IToggleProvider toggleProv1 = peer1.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv1.Toggle();
                        break;
                    case 2:
                        ToggleButtonAutomationPeer peer2 = new ToggleButtonAutomationPeer(toggleButton_3X4_preview);
                        IToggleProvider toggleProv2 = peer2.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv2.Toggle();
                        break;
                    case 3:
                        ToggleButtonAutomationPeer peer3 = new ToggleButtonAutomationPeer(toggleButton_9X16_preview);
                        IToggleProvider toggleProv3 = peer3.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv3.Toggle();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [border_mask_edit_layout_top_MouseLeftButtonDown] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Uses the same mapping for the layout-bottom mask, with the same rule: the toggle of the
        /// shown tab is flipped, and a disabled toggle ends in the logged catch.
        /// </summary>
        private void border_mask_edit_layout_bottom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try 
            {
                switch (tabControl_monitor.SelectedIndex)
                {
                    case 0:
                        ToggleButtonAutomationPeer peer0 = new ToggleButtonAutomationPeer(toggleButton_4X3_preview);
                        IToggleProvider toggleProv0 = peer0.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv0.Toggle();
                        break;
                    case 1:
                        ToggleButtonAutomationPeer peer1 = new ToggleButtonAutomationPeer(toggleButton_16X9_preview);
                        IToggleProvider toggleProv1 = peer1.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv1.Toggle();
                        break;
                    case 2:
                        ToggleButtonAutomationPeer peer2 = new ToggleButtonAutomationPeer(toggleButton_3X4_preview);
                        IToggleProvider toggleProv2 = peer2.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv2.Toggle();
                        break;
                    case 3:
                        ToggleButtonAutomationPeer peer3 = new ToggleButtonAutomationPeer(toggleButton_9X16_preview);
                        IToggleProvider toggleProv3 = peer3.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv3.Toggle();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [border_mask_edit_layout_bottom_MouseLeftButtonDown] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Uses the same mapping for the toolbar mask. DisableZoneComponents and
        /// DisableVideoComponents raise this mask to z-index 100, and the ratio toggles are
        /// disabled at those times, so any click it receives then throws in Toggle and ends as a
        /// log entry.
        /// </summary>
        private void border_mask_edit_toolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                switch (tabControl_monitor.SelectedIndex)
                {
                    case 0:
                        ToggleButtonAutomationPeer peer0 = new ToggleButtonAutomationPeer(toggleButton_4X3_preview);
                        IToggleProvider toggleProv0 = peer0.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv0.Toggle();
                        break;
                    case 1:
                        ToggleButtonAutomationPeer peer1 = new ToggleButtonAutomationPeer(toggleButton_16X9_preview);
                        IToggleProvider toggleProv1 = peer1.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv1.Toggle();
                        break;
                    case 2:
                        ToggleButtonAutomationPeer peer2 = new ToggleButtonAutomationPeer(toggleButton_3X4_preview);
                        IToggleProvider toggleProv2 = peer2.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv2.Toggle();
                        break;
                    case 3:
                        ToggleButtonAutomationPeer peer3 = new ToggleButtonAutomationPeer(toggleButton_9X16_preview);
                        IToggleProvider toggleProv3 = peer3.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                        toggleProv3.Toggle();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [border_mask_edit_toolbar_MouseLeftButtonDown] {0}", err.Message));
                }
            }
        }


        /// <summary>
        /// Zone 归位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButton_playlist_zone_common_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selected zone the user gets an alert and nothing changes. The radio
                // button itself stays checked because nothing resets it.
                if (null == m_selectedZone)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                // The in-memory flag is set before the redraw calls and before the database write.
                // If any redraw throws, the catch skips the write and the radio sync, so the
                // stored value keeps the old mode.
                m_selectedZone.IsStretched = false;
                m_selectedZone.UpdateLogoMyself();
                m_selectedZone.UpdateThumbnailMyself();
                m_selectedZone.UpdateMarqueeMyself();
                m_selectedZone.UpdateLayout();

                DSLiteDatabaseAPI.UpdateZoneIsStretched(m_selectedZone.ID, false);

                // The playlist-side choice is copied onto the layout-side radio pair by hand so
                // both show the same mode. Assigning IsChecked can raise those buttons' own
                // Checked handlers when the value changes.
                radioButton_layout_zone_common.IsChecked = true;
                radioButton_layout_zone_stretch.IsChecked = false;
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_playlist_zone_common_Checked] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Zone拉伸到 Screen 的大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButton_playlist_zone_stretch_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same guard as the common handler: alert and return, with the radio left
                // checked.
                if (null == m_selectedZone)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                // Mirrors the common handler with the flag set to true. The order is the same, so
                // a throwing redraw leaves the database on the previous value.
                m_selectedZone.IsStretched = true;
                m_selectedZone.UpdateLogoMyself();
                
                m_selectedZone.UpdateThumbnailMyself();
                m_selectedZone.UpdateMarqueeMyself();
                m_selectedZone.UpdateLayout();

                DSLiteDatabaseAPI.UpdateZoneIsStretched(m_selectedZone.ID, true);

                // Syncs the layout-side pair to the stretched mode, the reverse of the common
                // handler.
                radioButton_layout_zone_common.IsChecked = false;
                radioButton_layout_zone_stretch.IsChecked = true;
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [radioButton_playlist_zone_stretch_Checked] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// 预览Zone画面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toggleButton_zone_preview_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no zone selected, the toggle stays checked but keeps its open label and
                // nothing plays.
                if (null == m_selectedZone)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                // Controls are locked before any preview starts. If a later step throws, the catch
                // only logs, so these controls stay locked until the Unchecked handler runs
                // EnableZoneComponents.
                DisableZoneComponents();

                // 关闭当前所有Zone的预览窗口
                for (int i = 0; i < m_zoneList.Count; i++)
                {
                    // Every zone that is playing an item or a playlist, the selected one included,
                    // is put back to its logo and stopped. After this handler, only the selected
                    // zone is previewing.
                    ZonePreviewer zone = m_zoneList[i];
                    if (null != zone)
                    {
                        if (zone.IsItemPreviewing || zone.IsZonePreviewing)
                        {
                            zone.ShowLogo();
                            zone.StopPreviewItem();
                            zone.StopPreviewPlaylist();
                            zone.Recover();
                        }
                    }
                }

                // Save runs before playback. PreviewWidth takes the on-screen grid width and
                // RealWidth takes the screen's width, the same two widths that
                // UpdateAllZoneMarqueeLength passes to GetMarqueeVariables.
                m_selectedZone.Save();
                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                m_selectedZone.RealWidth = m_currentScreen.Width;
                m_selectedZone.PreviewPlaylist(true);

                // Raising the current mask to z-index 100 and disabling the ratio and music
                // buttons is undone by toggleButton_zone_preview_Unchecked and StopPreviewItem.
                // Both set the mask back to 0 and re-enable both groups.
                Panel.SetZIndex(m_currentMask, 100);
                DisablePreviewScreenButtons();
                DisableMusicButtons();
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [toggleButton_zone_preview_Checked] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Greys out and disables everything that could change the zone during a preview.
        /// EnableZoneComponents undoes exactly this set, so keep the two in step.
        /// </summary>
        private void DisableZoneComponents()
        {
            // The toggle now offers the close text. EnableZoneComponents puts back the open text
            // when the preview ends.
            toggleButton_zone_preview.Content = this.FindResource("screen_zone_preview_close");

            // Both masks are lifted to z-index 100 among their panel siblings, and
            // EnableZoneComponents drops them back to 0.
            Panel.SetZIndex(border_mask_menu, 100);
            Panel.SetZIndex(border_mask_edit_toolbar, 100);

            // The option image is swapped for the -g asset and disabled, so it takes no mouse
            // input. The enable path restores the -n asset.
            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-g.png", UriKind.Relative));
            image_screen_option.IsEnabled = false;

            // #898989 is the grey used for every disabled label and radio in this file. The enable
            // methods set them back to white, except the video description label.
            label_add_content.Foreground = ColorUtility.StringToBrush("#898989");
            button_add_media.IsEnabled = false;
            button_add_marquee.IsEnabled = false;

            label_playlist_zone_stretch_title.Foreground = ColorUtility.StringToBrush("#898989");
            // Both zone-mode radios are disabled, so the stretch mode can't change while the zone
            // plays.
            radioButton_playlist_zone_common.IsEnabled = false;
            radioButton_playlist_zone_common.Foreground = ColorUtility.StringToBrush("#898989");
            radioButton_playlist_zone_stretch.IsEnabled = false;
            radioButton_playlist_zone_stretch.Foreground = ColorUtility.StringToBrush("#898989");
        }

        /// <summary>
        /// Locks all four ratio toggles, so neither the user nor the mask click handlers can start
        /// a layout preview while a zone or item preview runs. The automation Toggle throws on a
        /// disabled button.
        /// </summary>
        private void DisablePreviewScreenButtons()
        {
            toggleButton_4X3_preview.IsEnabled = false;
            toggleButton_3X4_preview.IsEnabled = false;
            toggleButton_16X9_preview.IsEnabled = false;
            toggleButton_9X16_preview.IsEnabled = false;
        }

        /// <summary>
        /// Disables twelve background-music buttons, add, open and close for each of the four
        /// ratios. EnableMusicButtons lists the same twelve.
        /// </summary>
        private void DisableMusicButtons()
        {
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

        /// <summary>
        /// 关闭Zone预览
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toggleButton_zone_preview_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the selection was cleared while a preview ran, this returns with the controls
                // still locked, since nothing here re-enables them.
                if (null == m_selectedZone)
                {
                    Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                    return;
                }

                // Unlocking happens before playback stops. The stop steps apply only to the
                // selected zone, which matches the checked handler, since that handler leaves only
                // this zone previewing.
                EnableZoneComponents();

                // Uses the same four-step stop as the checked handler's loop, in the same order:
                // show the logo, stop the item, stop the playlist, then Recover.
                m_selectedZone.ShowLogo();
                m_selectedZone.StopPreviewItem();
                m_selectedZone.StopPreviewPlaylist();
                m_selectedZone.Recover();

                // Drops the mask back to z-index 0 and unlocks the ratio and music buttons that
                // the checked handler disabled.
                Panel.SetZIndex(m_currentMask, 0);
                EnablePreviewScreenButtons();
                EnableMusicButtons();
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [toggleButton_zone_preview_Unchecked] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Undoes DisableZoneComponents. Colours return to white and the masks go back to z-index
        /// 0.
        /// </summary>
        private void EnableZoneComponents()
        {
            // Restores the open text on the zone preview toggle, undoing the first step of
            // DisableZoneComponents.
            toggleButton_zone_preview.Content = this.FindResource("screen_zone_preview");

            Panel.SetZIndex(border_mask_menu, 0);
            Panel.SetZIndex(border_mask_edit_toolbar, 0);

            // Brings back the -n option image and re-enables it, so it takes input again.
            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-n.png", UriKind.Relative));
            image_screen_option.IsEnabled = true;

            label_add_content.Foreground = Brushes.White;
            button_add_media.IsEnabled = true;
            button_add_marquee.IsEnabled = true;

            label_playlist_zone_stretch_title.Foreground = Brushes.White;
            radioButton_playlist_zone_common.IsEnabled = true;
            radioButton_playlist_zone_common.Foreground = Brushes.White;
            radioButton_playlist_zone_stretch.IsEnabled = true;
            radioButton_playlist_zone_stretch.Foreground = Brushes.White;
        }

        /// <summary>
        /// Re-enables all four ratio toggles, so layout preview and the mask click handlers work
        /// again.
        /// </summary>
        private void EnablePreviewScreenButtons()
        {
            toggleButton_4X3_preview.IsEnabled = true;
            toggleButton_3X4_preview.IsEnabled = true;
            toggleButton_16X9_preview.IsEnabled = true;
            toggleButton_9X16_preview.IsEnabled = true;
        }

        /// <summary>
        /// Re-enables the same twelve music buttons that DisableMusicButtons turned off.
        /// </summary>
        private void EnableMusicButtons()
        {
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

        /// <summary>
        /// 关闭Zone预览
        /// </summary>
        private void CloseZonePreviewing()
        {
            try
            {
                // Toggle flips the button whatever its state. On a checked zone-preview toggle it
                // runs the Unchecked handler and stops the preview. On an unchecked one it would
                // check the toggle and start a preview, so callers use this only while a zone
                // preview is on.
                ToggleButtonAutomationPeer peer0 = new ToggleButtonAutomationPeer(toggleButton_zone_preview);
                IToggleProvider toggleProv0 = peer0.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                toggleProv0.Toggle();
            }
            catch (Exception err)
            {
                // A disabled toggle makes Toggle throw ElementNotEnabledException, which is only
                // logged here.
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [CloseZonePreviewing] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// 关闭Item预览
        /// </summary>
        private void CloseItemPreviewing()
        {
            try
            {
                // IsChecked is a nullable bool, so the == true test skips both false and the
                // indeterminate null. Only toggles that are on get flipped, and each flip raises
                // that toggle's Unchecked handler.
                if (toggleButton_video_preview.IsChecked == true)
                {
                    ToggleButtonAutomationPeer peer0 = new ToggleButtonAutomationPeer(toggleButton_video_preview);
                    IToggleProvider toggleProv0 = peer0.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                    toggleProv0.Toggle();
                }

                // The picture toggle is checked the same way, independent of the video toggle, so
                // several checked toggles are all turned off.
                if (toggleButton_picture_preview.IsChecked == true)
                {
                    ToggleButtonAutomationPeer peer1 = new ToggleButtonAutomationPeer(toggleButton_picture_preview);
                    IToggleProvider toggleProv1 = peer1.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                    toggleProv1.Toggle();
                }

                // The marquee toggle is last. An exception from an earlier Toggle skips it,
                // because all three share one try.
                if (toggleButton_marquee_preview.IsChecked == true)
                {
                    ToggleButtonAutomationPeer peer2 = new ToggleButtonAutomationPeer(toggleButton_marquee_preview);
                    IToggleProvider toggleProv2 = peer2.GetPattern(PatternInterface.Toggle) as IToggleProvider;
                    toggleProv2.Toggle();
                }
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [CloseItemPreviewing] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// 当布局比列发生改变时，更新当前工程下的所有的跑马灯的总长度
        /// </summary>
        private void UpdateAllZoneMarqueeLength()
        {
            try
            {
                // One list instance is reused for every non-selected zone and is filled through
                // the ref parameter of GetPlaylistByZoneID.
                List<PlaylistItem> playlist = new List<PlaylistItem>();
                playlist.Clear();
                for (int i = 0; i < m_zoneList.Count; i++)
                {
                    ZonePreviewer zone = m_zoneList[i];
                    if (null != zone)
                    {
                        // Each zone's preview size is set to the current grid before any duration
                        // is computed for it.
                        zone.PreviewWidth = m_currentGrid.Width;
                        zone.PreviewHeight = m_currentGrid.Height;

                        // The selected zone is handled from m_meterialList, the in-memory material
                        // list shown in ListBox_meterial, so the list view can show new values at
                        // once.
                        if (null != m_selectedZone && m_selectedZone.ID == zone.ID)
                        {
                            foreach (var item in m_meterialList)
                            {
                                // The type match is case-insensitive through ToLower, so "Marquee"
                                // and "MARQUEE" both count.
                                if (item.Type.ToLower() == "marquee")
                                {
                                    // Speed 0 gets a fixed TotalLength of 5 instead of a computed
                                    // one: a Speed 0 marquee gives 5 at any grid width. Any other
                                    // speed goes, together with the grid and screen widths, to
                                    // GetMarqueeDuration.
                                    if (0 == item.Speed)
                                    {
                                        item.TotalLength = 5;                                      
                                    }
                                    else
                                    {
                                        item.TotalLength = zone.GetMarqueeDuration(GetMarqueeVariables(item, m_currentGrid.Width, m_currentScreen.Width));
                                    }
                                    // Only the selected zone's items get their Duration string
                                    // refreshed from TotalLength. The other zones only have
                                    // TotalLength stored.
                                    item.Duration = TimeUtility.SecondsToTimeString2(item.TotalLength);
                                    // UpdateMarqueeLength returns 0 on success. Any other value is
                                    // logged with ErrorMessage, and the loop carries on with the
                                    // next item.
                                    if (DSLiteDatabaseAPI.UpdateMarqueeLength(item.ID, item.TotalLength.ToString()) != 0)
                                    {
                                        if (null != CurrentLogger)
                                        {
                                            CurrentLogger.Append(string.Format("[ScreenPage] [UpdateAllZoneMarqueeLength] {0}", DSLiteDatabaseAPI.ErrorMessage));
                                        }
                                    }
                                }

                            }
                            // Items.Refresh re-reads the items so the new durations show. The
                            // continue keeps the selected zone from also taking the database path
                            // below.
                            ListBox_meterial.Items.Refresh();
                            continue;
                        }
                        DSLiteDatabaseAPI.GetPlaylistByZoneID(zone.ID, ref playlist);
                        // Cast on a list of PlaylistItem passes the items through unchanged. The
                        // filter keeps only marquee rows, compared case-insensitively.
                        var items = playlist.Cast<PlaylistItem>().Where(p_item => p_item.Type.ToLower() == "marquee");
                        MeterialItem item_meterial = null;
                        foreach (var item in items)
                        {
                            // Each marquee row's ClipID is looked up with GetMarquee into the
                            // shared item_meterial variable. If it stays null, reading Speed
                            // throws and the outer catch ends the whole update, leaving later
                            // zones untouched.
                            DSLiteDatabaseAPI.GetMarquee(item.ClipID, "", ref item_meterial);
                            // Follows the same rule as the selected zone: Speed 0 gives 5, and any
                            // other speed is computed from the grid and screen widths.
                            if (0 == item_meterial.Speed)
                            {
                                item_meterial.TotalLength = 5;
                            }
                            else
                            {
                                item_meterial.TotalLength = zone.GetMarqueeDuration(GetMarqueeVariables(item_meterial, m_currentGrid.Width, m_currentScreen.Width));
                            }
                            // A failed database write is logged and the next marquee is processed.
                            // The computed length stays only in this object.
                            if (DSLiteDatabaseAPI.UpdateMarqueeLength(item_meterial.ID, item_meterial.TotalLength.ToString()) != 0)
                            {
                                if (null != CurrentLogger)
                                {
                                    CurrentLogger.Append(string.Format("[ScreenPage] [UpdateAllZoneMarqueeLength] {0}", DSLiteDatabaseAPI.ErrorMessage));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // One catch wraps all zones, so a failure in any zone stops the remaining ones and
                // is only logged.
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [UpdateAllZoneMarqueeLength] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Starts single-item playback on the selected zone. There is no null check here, so
        /// callers check m_selectedZone and m_selectedItem first. A null zone throws and is only
        /// logged.
        /// </summary>
        private void PreviewItem()
        {
            try
            {
                // 关闭当前所有Zone的预览窗口
                for (int i = 0; i < m_zoneList.Count; i++)
                {
                    // Uses the same stop loop as the zone preview handler, so any running zone or
                    // item preview ends before this one starts.
                    ZonePreviewer zone = m_zoneList[i];
                    if (null != zone)
                    {
                        if (zone.IsItemPreviewing || zone.IsZonePreviewing)
                        {
                            zone.ShowLogo();
                            zone.StopPreviewItem();
                            zone.StopPreviewPlaylist();
                            zone.Recover();
                        }
                    }
                }

                // Runs the same save-then-widths setup as the zone preview, then plays the
                // selected item instead of the playlist.
                m_selectedZone.Save();
                m_selectedZone.PreviewWidth = m_currentGrid.Width;
                m_selectedZone.RealWidth = m_currentScreen.Width;
                m_selectedZone.PreviewItem(m_selectedItem);

                // Mask and button locking matches toggleButton_zone_preview_Checked, and
                // StopPreviewItem undoes it.
                Panel.SetZIndex(m_currentMask, 100);
                DisablePreviewScreenButtons();
                DisableMusicButtons();
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [PreviewItem] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// Stops whatever the selected zone plays, item or playlist, drops the mask to 0 and
        /// re-enables the ratio and music buttons. It leaves the editing controls locked; each
        /// caller unlocks its own with an Enable…Components method.
        /// </summary>
        private void StopPreviewItem()
        {
            try
            {
                m_selectedZone.ShowLogo();
                m_selectedZone.StopPreviewItem();
                m_selectedZone.StopPreviewPlaylist();
                m_selectedZone.Recover();

                Panel.SetZIndex(m_currentMask, 0);
                EnablePreviewScreenButtons();
                EnableMusicButtons();
            }
            catch (Exception err)
            {
                if (null != CurrentLogger)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [StopPreviewItem] {0}", err.Message));
                }
            }
        }

        /// <summary>
        /// 预览视频播放
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void toggleButton_video_preview_Checked(object sender, RoutedEventArgs e)
        {
            // These item-preview handlers have no try/catch. PreviewItem and StopPreviewItem catch
            // their own errors, but an exception in the Disable or Enable methods reaches the
            // caller.
            if (null == m_selectedZone)
            {
                Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                return;
            }

            // Both guards return before the label changes, leaving the toggle checked with its
            // open text and no preview running.
            if (null == m_selectedItem)
            {
                Alert(this.FindResource("tip_screen_no_item_selected") as string);
                return;
            }

            // The steps run in order: label, playback, then locking. DisableVideoComponents reads
            // m_selectedItem.IsMute, which the guard above has made non-null.
            toggleButton_video_preview.Content = this.FindResource("screen_video_preview_close");
            PreviewItem();

            DisableVideoComponents();
        }

        private void DisableVideoComponents()
        {
            // Applies the same mask, option image and add-content locking as
            // DisableZoneComponents. The zone-mode radios are left alone here.
            Panel.SetZIndex(border_mask_menu, 100);
            Panel.SetZIndex(border_mask_edit_toolbar, 100);

            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-g.png", UriKind.Relative));
            image_screen_option.IsEnabled = false;

            label_add_content.Foreground = ColorUtility.StringToBrush("#898989");
            button_add_media.IsEnabled = false;
            button_add_marquee.IsEnabled = false;

            // 禁用视频更改按钮
            button_video_change.IsEnabled = false;
            // 禁用视频删除按钮
            button_video_delete.IsEnabled = false;
            // The mute checkbox keeps showing the item's mute state while greyed: checked-g when
            // muted, plain -g otherwise.
            if (m_selectedItem.IsMute)
            {
                image_video_mute_checkbox.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/checkbox-checked-g.png", UriKind.Relative));
            }
            else
            {
                image_video_mute_checkbox.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/checkbox-g.png", UriKind.Relative));
            }
            // Disabling the checkbox image and title label keeps the mute setting from changing
            // during playback.
            image_video_mute_checkbox.IsEnabled = false;
            label_video_mute_title.Foreground = ColorUtility.StringToBrush("#898989");
            label_video_mute_title.IsEnabled = false;
            label_video_mute_desc.Foreground = ColorUtility.StringToBrush("#898989");
        }

        /// <summary>
        /// 关闭视频播放
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void toggleButton_video_preview_Unchecked(object sender, RoutedEventArgs e)
        {
            // These guards match the checked handler. A return here leaves the video controls as
            // they were, locked if a preview had started.
            if (null == m_selectedZone)
            {
                Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                return;
            }

            if (null == m_selectedItem)
            {
                Alert(this.FindResource("tip_screen_no_item_selected") as string);
                return;
            }

            // Playback stops before the controls unlock. EnableVideoComponents picks the checkbox
            // image from the item selected at that moment.
            toggleButton_video_preview.Content = this.FindResource("screen_video_preview");
            StopPreviewItem();

            EnableVideoComponents();
        }

        private void EnableVideoComponents()
        {
            // Drops both masks to 0, the reverse of DisableVideoComponents.
            Panel.SetZIndex(border_mask_menu, 0);
            Panel.SetZIndex(border_mask_edit_toolbar, 0);

            image_screen_option.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/btn-option-n.png", UriKind.Relative));
            image_screen_option.IsEnabled = true;

            label_add_content.Foreground = Brushes.White;
            button_add_media.IsEnabled = true;
            button_add_marquee.IsEnabled = true;

            // 启用视频更改按钮
            button_video_change.IsEnabled = true;
            // 启用视频删除按钮
            button_video_delete.IsEnabled = true;
            // Returns to the -n images, chosen by the current item's mute state.
            if (m_selectedItem.IsMute)
            {
                image_video_mute_checkbox.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/checkbox-checked-n.png", UriKind.Relative));
            }
            else
            {
                image_video_mute_checkbox.Source = new BitmapImage(new Uri("/DS_Lite_WPF;component/Resources/checkbox-n.png", UriKind.Relative));
            }
            image_video_mute_checkbox.IsEnabled = true;
            label_video_mute_title.Foreground = Brushes.White;
            label_video_mute_title.IsEnabled = true;
            // The description label returns to #d7d7d7 rather than the white used for the other
            // labels.
            label_video_mute_desc.Foreground = ColorUtility.StringToBrush("#d7d7d7");
        }

        /// <summary>
        /// 预览画面播放
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private void toggleButton_picture_preview_Checked(object sender, RoutedEventArgs e)
        {
            // Picture preview follows the video handler step for step: the same two guards, the
            // label swap, PreviewItem, then DisablePictureComponents for the picture panel's
            // controls.
            if (null == m_selectedZone)
            {
                Alert(this.FindResource("tip_screen_no_zone_selected") as string);
                return;
            }

            if (null == m_selectedItem)
            {
                Alert(this.FindResource("tip_screen_no_item_selected") as string);
                return;
            }

            // The label switches to the close text only after both guards pass, so a rejected
            // click keeps the open text.
            toggleButton_picture_preview.Content = this.FindResource("screen_picture_preview_close");
            PreviewItem();

            DisablePictureComponents();
        }
    }
}
