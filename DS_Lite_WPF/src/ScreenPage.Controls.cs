/*
 * Declares every control of the screen page as an internal field and builds them in code.
 * InitializeComponent creates each control, subscribes its handlers, calls PlaceControls and then
 * sets Content to grid_screen_main. Until InitializeComponent has run, every field here is null,
 * so no handler or helper that touches them may run before it. Groups repeat per monitor aspect
 * ratio (4X3, 16X9, 3X4, 9X16) with the same set of controls and matching handlers.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DS_Lite_WPF
{
    /// <summary>
    /// ScreenPage.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenPage : Page
    {
        /// <summary>
        /// Root of the visual tree: it becomes the page's Content once PlaceControls has run, so
        /// any control not nested under it is never shown.
        /// </summary>
        internal Grid grid_screen_main;
        internal Border border_screen_mask;
        internal Border border_screen_body_mask;
        internal Grid grid_playback_message;
        internal TextBlock textBlock_message;
        internal Grid grid_main_header;
        internal Image image_screen_option;
        internal Image image_screen_minimize;
        internal Image image_screen_maximize;
        internal Image image_screen_close;
        internal Image image_screen_logo;
        internal Grid grid_menu;
        internal Border border_mask_menu;
        internal Image image_play;
        internal Label label_play_title;
        /// <summary>
        /// Two separate ScreenComboBox instances; neither has a handler attached here.
        /// </summary>
        internal ScreenComboBox comboBox_screen_playback;
        internal ScreenComboBox comboBox_screen;
        /// <summary>
        /// Plays the background music; it has no event subscriptions here.
        /// </summary>
        internal MediaElement mediaElement_background_music;
        internal Label label_mode_debug;
        internal Image image_screen_body;
        /// <summary>
        /// Hosts one tab per aspect ratio; each tab carries the same canvas, image, mask, layout
        /// grid, stand image, music buttons and preview toggle.
        /// </summary>
        internal TabControl tabControl_monitor;

        internal TabItem tabItem_4X3;
        internal Canvas canvas_4X3;
        internal Image image_4X3;
        internal Border border_mask_layout_4X3;
        internal Grid grid_layout_4X3;
        internal Image image_stand_4X3;
        internal Grid grid_4X3_background_music;
        /// <summary>
        /// The add, open and close music buttons of one ratio all share a single Click handler, so
        /// that handler has to tell them apart by sender. The same holds for the other three
        /// ratios.
        /// </summary>
        internal Button button_4X3_bg_add_music;
        internal Button button_4X3_bg_open_music;
        internal Button button_4X3_bg_close_music;
        internal Grid grid_4X3_preview;
        /// <summary>
        /// Checked and Unchecked go to separate handlers; both also fire when IsChecked is set from
        /// code, not only on a user click.
        /// </summary>
        internal ToggleButton toggleButton_4X3_preview;

        internal TabItem tabItem_16X9;
        internal Canvas canvas_16X9;
        internal Image image_16X9;
        internal Border border_mask_layout_16X9;
        internal Grid grid_layout_16X9;
        internal Image image_stand_16X9;
        internal Grid grid_16X9_background_music;
        internal Button button_16X9_bg_add_music;
        internal Button button_16X9_bg_open_music;
        internal Button button_16X9_bg_close_music;
        internal Grid grid_16X9_preview;
        internal ToggleButton toggleButton_16X9_preview;

        internal TabItem tabItem_3X4;
        internal Canvas canvas_3X4;
        internal Image image_3X4;
        internal Border border_mask_layout_3X4;
        internal Grid grid_layout_3X4;
        internal Image image_stand_3X4;
        internal Grid grid_3X4_background_music;
        internal Button button_3X4_bg_add_music;
        internal Button button_3X4_bg_open_music;
        internal Button button_3X4_bg_close_music;
        internal Grid grid_3X4_preview;
        internal ToggleButton toggleButton_3X4_preview;

        internal TabItem tabItem_9X16;
        internal Canvas canvas_9X16;
        internal Image image_9X16;
        internal Border border_mask_layout_9X16;
        internal Grid grid_layout_9X16;
        internal Image image_stand_9X16;
        internal Grid grid_9X16_background_music;
        internal Button button_9X16_bg_add_music;
        internal Button button_9X16_bg_open_music;
        internal Button button_9X16_bg_close_music;
        internal Grid grid_9X16_preview;
        internal ToggleButton toggleButton_9X16_preview;

        /// <summary>
        /// Mask borders such as this one take MouseLeftButtonDown, so a press on the mask reaches
        /// its own handler.
        /// </summary>
        internal Border border_mask_edit_toolbar;
        /// <summary>
        /// Both edit toggles use Click rather than Checked/Unchecked. Click fires only on user
        /// input, so setting IsChecked from code does not run these handlers, and the handler must
        /// read IsChecked itself.
        /// </summary>
        internal ToggleButton button_edit_playlist;
        internal ToggleButton button_edit_layout;
        internal TabControl tabControl_playlist;
        internal TabItem tabItem_edit_playlist;
        internal Border border_mask_edit_playlist;
        internal TabControl tabControl_edit_content;

        internal TabItem tabItem_zone;
        internal Label label_zone_name;
        internal Label label_zone_sep1;
        internal Label label_zone_total_length_title;
        internal Label label_zone_total_length_value;
        internal Label label_zone_sep2;
        internal Grid grid_zone_preview;
        internal ToggleButton toggleButton_zone_preview;
        internal Label label_zone_preview_desc;
        internal Grid grid_playlist_zone_stretch;
        internal Label label_playlist_zone_stretch_title;
        /// <summary>
        /// RadioButton.Checked fires only when a button becomes checked, never when it is
        /// unchecked, so each choice has its own handler.
        /// </summary>
        internal RadioButton radioButton_playlist_zone_common;
        internal RadioButton radioButton_playlist_zone_stretch;

        internal TabItem tabItem_video;
        internal Grid grid_video_name;
        internal TextBox textBox_video_name;
        internal Button button_video_change;
        internal Grid grid_video_path;
        internal TextBox textBox_video_path;
        internal Grid grid_video_duration;
        internal TextBox textBox_video_duration;
        internal Grid grid_video_mute;
        /// <summary>
        /// The mute checkbox image and its title label carry the same three kinds of handlers
        /// (enter, leave, press), so a press on either one works as the toggle.
        /// </summary>
        internal Image image_video_mute_checkbox;
        internal Label label_video_mute_title;
        internal Label label_video_mute_desc;
        internal Grid grid_video_preview_delete;
        internal ToggleButton toggleButton_video_preview;
        internal Button button_video_delete;

        internal TabItem tabItem_picture;
        internal Grid grid_picture_name;
        internal TextBox textBox_picture_name;
        internal Button button_picture_change;
        internal Grid grid_picture_path;
        internal TextBox textBox_picture_path;
        internal Grid grid_picture_duration;
        internal Label label_picture_duration_title;
        /// <summary>
        /// Picture duration is split into a minute box and a second box. Each has its own
        /// TextChanged handler, which runs on every keystroke and on programmatic assignment. The
        /// handlers can therefore see partial or empty text, such as "" while the user clears the
        /// field.
        /// </summary>
        internal TextBox textBox_minute_value;
        internal Label label_picture_duration_minute_unit;
        internal TextBox textBox_second_value;
        internal Label label_picture_duration_second_unit;
        internal Grid grid_picture_rotation;
        internal Button button_picture_counter_clockwise;
        internal Button button_picture_clockwise;
        internal Grid grid_picture_preview_delete;
        internal ToggleButton toggleButton_picture_preview;
        internal Button button_picture_delete;

        internal TabItem tabItem_marquee;
        internal Grid grid_marquee_name;
        internal TextBox textBox_marquee_name;
        internal TextBox textBox_marquee_text;
        internal Grid grid_size_font;
        internal Label label_marquee_size_title;
        /// <summary>
        /// The marquee combo boxes raise SelectionChanged for code-driven selection changes as well
        /// as user picks.
        /// </summary>
        internal ComboBox comboBox_marquee_size;
        internal Label label_marquee_font_title;
        internal ComboBox comboBox_marquee_font;
        internal Grid grid_marquee_effects;
        /// <summary>
        /// Five style options, each with its own Checked handler; leaving a style raises nothing
        /// for that style.
        /// </summary>
        internal RadioButton radioButton_marquee_common;
        internal RadioButton radioButton_marquee_bold;
        internal RadioButton radioButton_marquee_italic;
        internal RadioButton radioButton_marquee_strike_through;
        internal RadioButton radioButton_marquee_underline;
        internal Grid grid_marquee_speed_color;
        internal Label label_marquee_speed_title;
        internal ComboBox comboBox_marquee_speed;
        internal ComboBox comboBox_marquee_direction;
        internal Label label_marquee_fore_color_title;
        internal Label label_marquee_fore_color_value;
        internal Image image_marquee_fore_color_view;
        internal Label label_marquee_back_color_title;
        internal Label label_marquee_back_color_value;
        internal Image image_marquee_back_color_view;
        internal Grid grid_marquee_preview_delete;
        internal ToggleButton toggleButton_marquee_preview;
        internal Button button_marquee_delete;

        internal Grid grid_playlist_header;
        internal Label label_playlist_header;
        internal TextBox textBox_playlist_header;
        internal Label label_add_content;
        internal Button button_add_media;
        internal Button button_add_marquee;
        internal Grid grid_meterial;
        /// <summary>
        /// The reorderable content list handles ItemsReordered, GotMouseCapture and KeyDown. It is
        /// the only list here that reports reordering.
        /// </summary>
        internal ReorderableListBox ListBox_meterial;
        internal ListBox ListBox_SelectedItems_meterial;
        internal Label label_playlist_property;

        internal TabItem tabItem_edit_layout;
        internal Border border_mask_edit_layout_top;
        internal Border border_mask_edit_layout_bottom;
        internal Grid grid_layout_mode;
        internal Label label_mode_title;
        internal TabControl tabControl_layout_mode;
        internal TabItem tabItem_basic;
        internal Label label_image_basic_title;
        internal Label label_image_basic_desc;
        /// <summary>
        /// The template list handles SelectionChanged and KeyDown; the SelectedItems list beside it
        /// has no handlers attached.
        /// </summary>
        internal ListBox ListBox_template_layout;
        internal ListBox ListBox_SelectedItems_template_layout;
        internal TabItem tabItem_advanced;
        internal Button button_advanced_add_zone;
        internal Button button_advanced_delete_zone;
        internal Label label_layout_zone_name;
        internal Grid grid_layout_zone;
        internal Grid grid_layout_zone_property;
        internal Label label_layout_zone_position_title;
        internal TextBox textBox_layout_zone_position_desc;
        internal Grid grid_layout_zone_left_top;
        internal TextBox textBox_layout_zone_left_title;
        internal TextBox textBox_layout_zone_left_value;
        internal Label label_layout_zone_left_unit;
        internal TextBox textBox_layout_zone_top_title;
        internal TextBox textBox_layout_zone_top_value;
        internal Label label_layout_zone_top_unit;
        internal Grid grid_layout_zone_width_height;
        internal TextBox textBox_layout_zone_width_title;
        internal TextBox textBox_layout_zone_width_value;
        internal Label label_layout_zone_width_unit;
        internal TextBox textBox_layout_zone_height_title;
        internal TextBox textBox_layout_zone_height_value;
        internal Label label_layout_zone_height_unit;
        internal Grid grid_layout_zone_stretch;
        internal Label label_layout_zone_stretch_title;
        /// <summary>
        /// Same pattern as the playlist zone pair: one Checked handler per option.
        /// </summary>
        internal RadioButton radioButton_layout_zone_common;
        internal RadioButton radioButton_layout_zone_stretch;

        /// <summary>
        /// Call once per page. A second call would add ScreenPage_Loaded to Loaded again and
        /// replace every field with new controls whose old handlers stay attached to the discarded
        /// ones. Loaded is subscribed before any child exists; that is harmless because Loaded is
        /// raised later, when the page joins a visual tree. PlaceControls must come after all
        /// controls are created, and Content is set last so the root grid is assigned only after
        /// PlaceControls has run.
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += ScreenPage_Loaded;

            // Header and menu
            grid_screen_main = new Grid();
            border_screen_mask = new Border();
            border_screen_body_mask = new Border();
            grid_playback_message = new Grid();
            textBlock_message = new TextBlock();

            grid_main_header = new Grid();
            grid_main_header.MouseLeftButtonDown += grid_main_header_MouseLeftButtonDown;

            image_screen_option = new Image();
            image_screen_option.MouseLeftButtonDown += image_screen_option_MouseLeftButtonDown;
            image_screen_option.MouseEnter += image_screen_option_MouseEnter;
            image_screen_option.MouseLeave += image_screen_option_MouseLeave;

            image_screen_minimize = new Image();
            image_screen_minimize.MouseEnter += image_screen_minimize_MouseEnter;
            image_screen_minimize.MouseLeave += image_screen_minimize_MouseLeave;
            image_screen_minimize.MouseLeftButtonDown += image_screen_minimize_MouseLeftButtonDown;

            image_screen_maximize = new Image();
            image_screen_maximize.MouseEnter += image_screen_maximize_MouseEnter;
            image_screen_maximize.MouseLeave += image_screen_maximize_MouseLeave;
            image_screen_maximize.MouseLeftButtonDown += image_screen_maximize_MouseLeftButtonDown;

            image_screen_close = new Image();
            image_screen_close.MouseLeftButtonDown += image_close_MouseLeftButtonDown;
            image_screen_close.MouseEnter += image_close_MouseEnter;
            image_screen_close.MouseLeave += image_close_MouseLeave;

            image_screen_logo = new Image();
            image_screen_logo.MouseLeftButtonDown += image_screen_logo_MouseLeftButtonDown;
            image_screen_logo.MouseEnter += image_screen_logo_MouseEnter;
            image_screen_logo.MouseLeave += image_screen_logo_MouseLeave;

            grid_menu = new Grid();
            border_mask_menu = new Border();

            image_play = new Image();
            image_play.MouseEnter += image_play_MouseEnter;
            image_play.MouseLeave += image_play_MouseLeave;
            image_play.MouseLeftButtonDown += image_play_MouseLeftButtonDown;

            label_play_title = new Label();
            comboBox_screen_playback = new ScreenComboBox();
            comboBox_screen = new ScreenComboBox();
            mediaElement_background_music = new MediaElement();
            label_mode_debug = new Label();
            image_screen_body = new Image();
            tabControl_monitor = new TabControl();

            // 4:3 monitor
            tabItem_4X3 = new TabItem();
            canvas_4X3 = new Canvas();
            image_4X3 = new Image();
            border_mask_layout_4X3 = new Border();
            grid_layout_4X3 = new Grid();
            image_stand_4X3 = new Image();
            grid_4X3_background_music = new Grid();
            button_4X3_bg_add_music = new Button();
            button_4X3_bg_add_music.Click += button_4X3_bg_music_Click;
            button_4X3_bg_open_music = new Button();
            button_4X3_bg_open_music.Click += button_4X3_bg_music_Click;
            button_4X3_bg_close_music = new Button();
            button_4X3_bg_close_music.Click += button_4X3_bg_music_Click;
            grid_4X3_preview = new Grid();
            toggleButton_4X3_preview = new ToggleButton();
            toggleButton_4X3_preview.Checked += toggleButton_4X3_preview_Checked;
            toggleButton_4X3_preview.Unchecked += toggleButton_4X3_preview_Unchecked;

            // 16:9 monitor
            tabItem_16X9 = new TabItem();
            canvas_16X9 = new Canvas();
            image_16X9 = new Image();
            border_mask_layout_16X9 = new Border();
            grid_layout_16X9 = new Grid();
            image_stand_16X9 = new Image();
            grid_16X9_background_music = new Grid();
            button_16X9_bg_add_music = new Button();
            button_16X9_bg_add_music.Click += button_16X9_bg_music_Click;
            button_16X9_bg_open_music = new Button();
            button_16X9_bg_open_music.Click += button_16X9_bg_music_Click;
            button_16X9_bg_close_music = new Button();
            button_16X9_bg_close_music.Click += button_16X9_bg_music_Click;
            grid_16X9_preview = new Grid();
            toggleButton_16X9_preview = new ToggleButton();
            toggleButton_16X9_preview.Checked += toggleButton_16X9_preview_Checked;
            toggleButton_16X9_preview.Unchecked += toggleButton_16X9_preview_Unchecked;

            // 3:4 monitor
            tabItem_3X4 = new TabItem();
            canvas_3X4 = new Canvas();
            image_3X4 = new Image();
            border_mask_layout_3X4 = new Border();
            grid_layout_3X4 = new Grid();
            image_stand_3X4 = new Image();
            grid_3X4_background_music = new Grid();
            button_3X4_bg_add_music = new Button();
            button_3X4_bg_add_music.Click += button_3X4_bg_music_Click;
            button_3X4_bg_open_music = new Button();
            button_3X4_bg_open_music.Click += button_3X4_bg_music_Click;
            button_3X4_bg_close_music = new Button();
            button_3X4_bg_close_music.Click += button_3X4_bg_music_Click;
            grid_3X4_preview = new Grid();
            toggleButton_3X4_preview = new ToggleButton();
            toggleButton_3X4_preview.Checked += toggleButton_3X4_preview_Checked;
            toggleButton_3X4_preview.Unchecked += toggleButton_3X4_preview_Unchecked;

            // 9:16 monitor
            tabItem_9X16 = new TabItem();
            canvas_9X16 = new Canvas();
            image_9X16 = new Image();
            border_mask_layout_9X16 = new Border();
            grid_layout_9X16 = new Grid();
            image_stand_9X16 = new Image();
            grid_9X16_background_music = new Grid();
            button_9X16_bg_add_music = new Button();
            button_9X16_bg_add_music.Click += button_9X16_bg_music_Click;
            button_9X16_bg_open_music = new Button();
            button_9X16_bg_open_music.Click += button_9X16_bg_music_Click;
            button_9X16_bg_close_music = new Button();
            button_9X16_bg_close_music.Click += button_9X16_bg_music_Click;
            grid_9X16_preview = new Grid();
            toggleButton_9X16_preview = new ToggleButton();
            toggleButton_9X16_preview.Checked += toggleButton_9X16_preview_Checked;
            toggleButton_9X16_preview.Unchecked += toggleButton_9X16_preview_Unchecked;

            // Edit toolbar
            border_mask_edit_toolbar = new Border();
            border_mask_edit_toolbar.MouseLeftButtonDown += border_mask_edit_toolbar_MouseLeftButtonDown;
            button_edit_playlist = new ToggleButton();
            button_edit_playlist.Click += button_edit_playlist_Click;
            button_edit_layout = new ToggleButton();
            button_edit_layout.Click += button_edit_layout_Click;
            tabControl_playlist = new TabControl();
            tabItem_edit_playlist = new TabItem();
            border_mask_edit_playlist = new Border();
            border_mask_edit_playlist.MouseLeftButtonDown += border_mask_edit_playlist_MouseLeftButtonDown;
            tabControl_edit_content = new TabControl();

            // Zone
            tabItem_zone = new TabItem();
            label_zone_name = new Label();
            label_zone_sep1 = new Label();
            label_zone_total_length_title = new Label();
            label_zone_total_length_value = new Label();
            label_zone_sep2 = new Label();
            grid_zone_preview = new Grid();
            toggleButton_zone_preview = new ToggleButton();
            toggleButton_zone_preview.Checked += toggleButton_zone_preview_Checked;
            toggleButton_zone_preview.Unchecked += toggleButton_zone_preview_Unchecked;
            label_zone_preview_desc = new Label();
            grid_playlist_zone_stretch = new Grid();
            label_playlist_zone_stretch_title = new Label();
            radioButton_playlist_zone_common = new RadioButton();
            radioButton_playlist_zone_common.Checked += radioButton_playlist_zone_common_Checked;
            radioButton_playlist_zone_stretch = new RadioButton();
            radioButton_playlist_zone_stretch.Checked += radioButton_playlist_zone_stretch_Checked;

            // Video
            tabItem_video = new TabItem();
            grid_video_name = new Grid();
            grid_video_name.SizeChanged += grid_video_name_SizeChanged;
            textBox_video_name = new TextBox();
            textBox_video_name.TextChanged += textBox_video_name_TextChanged;
            button_video_change = new Button();
            button_video_change.Click += button_video_change_Click;
            grid_video_path = new Grid();
            textBox_video_path = new TextBox();
            grid_video_duration = new Grid();
            textBox_video_duration = new TextBox();
            grid_video_mute = new Grid();
            image_video_mute_checkbox = new Image();
            image_video_mute_checkbox.MouseLeftButtonDown += image_video_mute_checkbox_MouseLeftButtonDown;
            image_video_mute_checkbox.MouseEnter += image_video_mute_checkbox_MouseEnter;
            image_video_mute_checkbox.MouseLeave += image_video_mute_checkbox_MouseLeave;
            label_video_mute_title = new Label();
            label_video_mute_title.MouseEnter += label_video_mute_title_MouseEnter;
            label_video_mute_title.MouseLeave += label_video_mute_title_MouseLeave;
            label_video_mute_title.MouseLeftButtonDown += label_video_mute_title_MouseLeftButtonDown;
            label_video_mute_desc = new Label();
            grid_video_preview_delete = new Grid();
            toggleButton_video_preview = new ToggleButton();
            toggleButton_video_preview.Checked += toggleButton_video_preview_Checked;
            toggleButton_video_preview.Unchecked += toggleButton_video_preview_Unchecked;
            button_video_delete = new Button();
            button_video_delete.Click += button_video_delete_Click;

            // Picture
            tabItem_picture = new TabItem();
            grid_picture_name = new Grid();
            grid_picture_name.SizeChanged += grid_picture_name_SizeChanged;
            textBox_picture_name = new TextBox();
            textBox_picture_name.TextChanged += textBox_picture_name_TextChanged;
            button_picture_change = new Button();
            button_picture_change.Click += button_picture_change_Click;
            grid_picture_path = new Grid();
            textBox_picture_path = new TextBox();
            grid_picture_duration = new Grid();
            label_picture_duration_title = new Label();
            textBox_minute_value = new TextBox();
            textBox_minute_value.TextChanged += textBox_minute_value_TextChanged;
            label_picture_duration_minute_unit = new Label();
            textBox_second_value = new TextBox();
            textBox_second_value.TextChanged += textBox_second_value_TextChanged;
            label_picture_duration_second_unit = new Label();
            grid_picture_rotation = new Grid();
            button_picture_counter_clockwise = new Button();
            button_picture_counter_clockwise.Click += button_picture_counter_clockwise_Click;
            button_picture_clockwise = new Button();
            button_picture_clockwise.Click += button_picture_clockwise_Click;
            grid_picture_preview_delete = new Grid();
            toggleButton_picture_preview = new ToggleButton();
            toggleButton_picture_preview.Checked += toggleButton_picture_preview_Checked;
            toggleButton_picture_preview.Unchecked += toggleButton_picture_preview_Unchecked;
            button_picture_delete = new Button();
            button_picture_delete.Click += button_picture_delete_Click;

            // Marquee
            tabItem_marquee = new TabItem();
            grid_marquee_name = new Grid();
            textBox_marquee_name = new TextBox();
            textBox_marquee_text = new TextBox();
            textBox_marquee_text.TextChanged += textBox_marquee_text_TextChanged;
            grid_size_font = new Grid();
            label_marquee_size_title = new Label();
            comboBox_marquee_size = new ComboBox();
            comboBox_marquee_size.SelectionChanged += comboBox_marquee_size_SelectionChanged;
            label_marquee_font_title = new Label();
            comboBox_marquee_font = new ComboBox();
            comboBox_marquee_font.SelectionChanged += comboBox_marquee_font_SelectionChanged;
            grid_marquee_effects = new Grid();
            radioButton_marquee_common = new RadioButton();
            radioButton_marquee_common.Checked += radioButton_marquee_common_Checked;
            radioButton_marquee_bold = new RadioButton();
            radioButton_marquee_bold.Checked += radioButton_marquee_bold_Checked;
            radioButton_marquee_italic = new RadioButton();
            radioButton_marquee_italic.Checked += radioButton_marquee_italic_Checked;
            radioButton_marquee_strike_through = new RadioButton();
            radioButton_marquee_strike_through.Checked += radioButton_marquee_strike_through_Checked;
            radioButton_marquee_underline = new RadioButton();
            radioButton_marquee_underline.Checked += radioButton_marquee_underline_Checked;
            grid_marquee_speed_color = new Grid();
            label_marquee_speed_title = new Label();
            comboBox_marquee_speed = new ComboBox();
            comboBox_marquee_speed.SelectionChanged += comboBox_marquee_speed_SelectionChanged;
            comboBox_marquee_direction = new ComboBox();
            comboBox_marquee_direction.SelectionChanged += comboBox_marquee_direction_SelectionChanged;
            label_marquee_fore_color_title = new Label();
            label_marquee_fore_color_value = new Label();
            image_marquee_fore_color_view = new Image();
            image_marquee_fore_color_view.MouseEnter += image_marquee_fore_color_view_MouseEnter;
            image_marquee_fore_color_view.MouseLeave += image_marquee_fore_color_view_MouseLeave;
            image_marquee_fore_color_view.MouseLeftButtonDown += image_marquee_fore_color_view_MouseLeftButtonDown;
            label_marquee_back_color_title = new Label();
            label_marquee_back_color_value = new Label();
            image_marquee_back_color_view = new Image();
            image_marquee_back_color_view.MouseEnter += image_marquee_back_color_view_MouseEnter;
            image_marquee_back_color_view.MouseLeave += image_marquee_back_color_view_MouseLeave;
            image_marquee_back_color_view.MouseLeftButtonDown += image_marquee_back_color_view_MouseLeftButtonDown;
            grid_marquee_preview_delete = new Grid();
            toggleButton_marquee_preview = new ToggleButton();
            toggleButton_marquee_preview.Checked += toggleButton_marquee_preview_Checked;
            toggleButton_marquee_preview.Unchecked += toggleButton_marquee_preview_Unchecked;
            button_marquee_delete = new Button();
            button_marquee_delete.Click += button_marquee_delete_Click;

            // Playlist
            grid_playlist_header = new Grid();
            label_playlist_header = new Label();
            textBox_playlist_header = new TextBox();
            label_add_content = new Label();
            button_add_media = new Button();
            button_add_media.Click += button_add_media_Click;
            button_add_marquee = new Button();
            button_add_marquee.Click += button_add_marquee_Click;
            grid_meterial = new Grid();
            ListBox_meterial = new ReorderableListBox();
            ListBox_meterial.ItemsReordered += ListBox_meterial_ItemsReordered;
            ListBox_meterial.GotMouseCapture += ListBox_meterial_GotMouseCapture;
            ListBox_meterial.KeyDown += ListBox_meterial_KeyDown;
            ListBox_SelectedItems_meterial = new ListBox();
            label_playlist_property = new Label();

            // Layout editing
            tabItem_edit_layout = new TabItem();
            border_mask_edit_layout_top = new Border();
            border_mask_edit_layout_top.MouseLeftButtonDown += border_mask_edit_layout_top_MouseLeftButtonDown;
            border_mask_edit_layout_bottom = new Border();
            border_mask_edit_layout_bottom.MouseLeftButtonDown += border_mask_edit_layout_bottom_MouseLeftButtonDown;
            grid_layout_mode = new Grid();
            label_mode_title = new Label();
            tabControl_layout_mode = new TabControl();
            tabItem_basic = new TabItem();
            label_image_basic_title = new Label();
            label_image_basic_desc = new Label();
            ListBox_template_layout = new ListBox();
            ListBox_template_layout.SelectionChanged += ListBox_template_layout_SelectionChanged;
            ListBox_template_layout.KeyDown += ListBox_template_layout_KeyDown;
            ListBox_SelectedItems_template_layout = new ListBox();
            tabItem_advanced = new TabItem();
            button_advanced_add_zone = new Button();
            button_advanced_delete_zone = new Button();
            label_layout_zone_name = new Label();
            grid_layout_zone = new Grid();
            grid_layout_zone_property = new Grid();
            label_layout_zone_position_title = new Label();
            textBox_layout_zone_position_desc = new TextBox();
            grid_layout_zone_left_top = new Grid();
            textBox_layout_zone_left_title = new TextBox();
            textBox_layout_zone_left_value = new TextBox();
            label_layout_zone_left_unit = new Label();
            textBox_layout_zone_top_title = new TextBox();
            textBox_layout_zone_top_value = new TextBox();
            label_layout_zone_top_unit = new Label();
            grid_layout_zone_width_height = new Grid();
            textBox_layout_zone_width_title = new TextBox();
            textBox_layout_zone_width_value = new TextBox();
            label_layout_zone_width_unit = new Label();
            textBox_layout_zone_height_title = new TextBox();
            textBox_layout_zone_height_value = new TextBox();
            label_layout_zone_height_unit = new Label();
            grid_layout_zone_stretch = new Grid();
            label_layout_zone_stretch_title = new Label();
            radioButton_layout_zone_common = new RadioButton();
            radioButton_layout_zone_common.Checked += radioButton_layout_zone_common_Checked;
            radioButton_layout_zone_stretch = new RadioButton();
            radioButton_layout_zone_stretch.Checked += radioButton_layout_zone_stretch_Checked;

            PlaceControls();
            Content = grid_screen_main;
        }
    }
}
