using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DS_Lite_Player
{
    /// <summary>
    /// Scrolls one marquee across its zone, as the editor's MarqueePreviewer does. The variables
    /// are '&amp;'-separated: 0 fore color, 1 back color, 2 direction ("0" up, "1" down, "2" right to
    /// left, "3" left to right), 3 font family, 4 font size, 5-8 bold/italic/strike/underline
    /// ("1" on), 9 speed, 10 Base64 UTF-8 text.
    /// </summary>
    public partial class MarqueePlayer : UserControl
    {
        public MarqueePlayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the scroll, repeating until Stop, as if it had begun position seconds ago.
        /// duration is the item's play length; the zone stops the marquee when it runs out.
        /// </summary>
        public void Play(string variables, double duration, double position)
        {
            string[] fields = variables.Split(new char[] { '&' });
            Color foreColor = (Color)ColorConverter.ConvertFromString(fields[0]);
            string direction = fields[2];
            double fontSize = Convert.ToDouble(fields[4]);
            int speed = Convert.ToInt32(fields[9]);

            Stop();
            canvas_marquee.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(fields[1]));
            textBlock_marquee.Foreground = new SolidColorBrush(foreColor);
            textBlock_marquee.FontFamily = new FontFamily(fields[3]);
            textBlock_marquee.FontSize = fontSize;
            textBlock_marquee.FontWeight = fields[5] == "1" ? FontWeights.Bold : FontWeights.Normal;
            textBlock_marquee.FontStyle = fields[6] == "1" ? FontStyles.Italic : FontStyles.Normal;
            TextDecorationCollection decorations = new TextDecorationCollection();
            if (fields[7] == "1") decorations.Add(TextDecorations.Strikethrough);
            if (fields[8] == "1") decorations.Add(TextDecorations.Underline);
            textBlock_marquee.TextDecorations = decorations;
            textBlock_marquee.Text = Encoding.UTF8.GetString(Convert.FromBase64String(fields[10]));

            bool vertical = direction == "0" || direction == "1";
            textBlock_marquee.TextWrapping = vertical ? TextWrapping.Wrap : TextWrapping.NoWrap;
            textBlock_marquee.TextAlignment = vertical ? TextAlignment.Center : TextAlignment.Left;
            textBlock_marquee.Width = vertical ? ActualWidth : double.NaN;
            textBlock_marquee.Measure(new Size(vertical ? ActualWidth : double.PositiveInfinity, double.PositiveInfinity));
            Size text = textBlock_marquee.DesiredSize;

            // A speed of 0 shows the text still, in the middle of the zone.
            Canvas.SetLeft(textBlock_marquee, vertical ? 0 : (ActualWidth - text.Width) / 2);
            Canvas.SetTop(textBlock_marquee, (ActualHeight - text.Height) / 2);
            if (speed == 0)
            {
                return;
            }

            DependencyProperty property = vertical ? Canvas.TopProperty : Canvas.LeftProperty;
            double size = vertical ? text.Height : text.Width;
            double room = vertical ? ActualHeight : ActualWidth;
            // Down and left-to-right enter at the near edge; up and right-to-left at the far one.
            double from = direction == "1" || direction == "3" ? -size : room;
            double to = direction == "1" || direction == "3" ? room : -size;
            // The same pace as the editor's preview: two seconds per font height, over speed.
            double seconds = (room + size) / fontSize * 2 / speed;

            DoubleAnimation animation = new DoubleAnimation(from, to, new Duration(TimeSpan.FromSeconds(seconds)));
            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.BeginTime = TimeSpan.FromSeconds(-position);
            textBlock_marquee.BeginAnimation(property, animation);
        }

        public void Stop()
        {
            textBlock_marquee.BeginAnimation(Canvas.LeftProperty, null);
            textBlock_marquee.BeginAnimation(Canvas.TopProperty, null);
            textBlock_marquee.Text = "";
        }
    }
}
