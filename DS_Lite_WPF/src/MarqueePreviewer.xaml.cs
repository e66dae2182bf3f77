/*
 * Previews scrolling text in a canvas from a settings string of '&'-separated fields: foreground
 * and background colors, direction code, font family, font size, four style flags, speed and
 * Base64 UTF-8 text. Play parses these into private properties and, for a nonzero speed, runs
 * Start on the UI thread. Start styles textBlock_marquee and calls a direction routine that lays
 * the text out, then has SetAnimation slide one Canvas edge from hidden on one side to past the
 * other. Speed zero shows the text at rest through ShowThumbnail instead, and GetDuration
 * estimates a run's length with SetAnimation's formula.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace DS_Lite_WPF
{
    public partial class MarqueePreviewer : UserControl
    {
        public delegate void StartMarqueeDelegate();
        public event StartMarqueeDelegate StartMarquee;

        public string Variables { get; set; }
        private Color BackColor { get; set; }
        private Color ForeColor { get; set; }
        private string FontFamily { get; set; }
        private int FontSize { get; set; }
        private bool IsBold { get; set; }
        private bool IsItalic { get; set; }
        private bool IsStrikeThrough { get; set; }
        private bool IsUnderline { get; set; }

        private string Direction { get; set; }
        private int Speed { get; set; }

        private string MarqueeText { get; set; }

        /// <summary>
        /// One animation object is shared by every run, and SetAnimation rewrites its From, To and
        /// Duration before each start.
        /// </summary>
        private DoubleAnimation m_doubleAnimation = new DoubleAnimation();
        private Regex m_china = new Regex("^[^\x00-\xFF]");
        /// <summary>
        /// Matches a string that starts with an ASCII letter; GetLineCount uses it to gather
        /// letters into words, so each word is measured and wrapped as one unit.
        /// </summary>
        private Regex m_english = new Regex("^[a-zA-Z]");

        public MarqueePreviewer()
        {
            InitializeComponent();

            if (StartMarquee == null)
            {
                StartMarquee += Start;
            }
        }

        /// <summary>
        /// Needs at least eleven fields, or an IndexOutOfRangeException is thrown; a malformed
        /// color, number or Base64 value throws from its parser.
        /// </summary>
        public void Play(string variables)
        {
            this.textBlock_marquee.Visibility = System.Windows.Visibility.Visible;
            textBlock_thumbnail.Visibility = System.Windows.Visibility.Hidden;

            string[] variableArray = variables.Split(new char[] { '&' });
            this.ForeColor = (Color)ColorConverter.ConvertFromString(variableArray[0]);
            this.BackColor = (Color)ColorConverter.ConvertFromString(variableArray[1]);
            this.Direction = variableArray[2];
            this.FontFamily = variableArray[3];
            this.FontSize = Convert.ToInt32(variableArray[4]);
            // A flag is on only for exactly "1"; any other value, such as "true", leaves it off.
            this.IsBold = variableArray[5] == "1" ? true : false;
            this.IsItalic = variableArray[6] == "1" ? true : false;
            this.IsStrikeThrough = variableArray[7] == "1" ? true : false;
            this.IsUnderline = variableArray[8] == "1" ? true : false;
            this.Speed = Convert.ToInt32(variableArray[9]);
            // Because the text arrives as Base64, it may itself contain '&' without breaking the
            // split, since '&' is not in the Base64 alphabet.
            this.MarqueeText = Encoding.UTF8.GetString(Convert.FromBase64String(variableArray[10]));

            this.textBlock_marquee.DataContext = this.Direction;
            this.textBlock_thumbnail.DataContext = this.Direction;

            // Speed divides the duration in SetAnimation, so a zero speed never reaches it; the
            // text is shown still instead, and ShowThumbnail parses the same string again.
            if (this.Speed == 0)
            {
                this.ShowThumbnail(variables);
                return;
            }
                       
            this.UpdateMarquee();
        }

        /// <summary>
        /// Returns the seconds one full pass takes, rounded to the nearest second. The distance is
        /// the text's extent plus the display's extent along the direction of travel, divided by
        /// font size, doubled and divided by speed, as in SetAnimation. A direction code outside
        /// "0" to "3" gives 0. Style flags used in measuring come from this control's current
        /// state, not from the string.
        /// </summary>
        public int GetDuration(string variables, double displayWidth, double displayHeight)
        {
            string[] variableArray = variables.Split(new char[] { '&' });
            string direction = variableArray[2];
            string fontFamily = variableArray[3];
            int fontSize = Convert.ToInt32(variableArray[4]);
            // Field 10 is Base64-encoded and is decoded first, as Play does, so the displayed text
            // is measured.
            string marqueeText = Encoding.UTF8.GetString(Convert.FromBase64String(variableArray[10]));
            int speed = Convert.ToInt32(variableArray[9]);

            double duration = 0;

            if (direction == "0" || direction == "1")
            {
                double lineHeight = 0;
                string displayText = null;
                //display width.
                int lineCount = GetLineCount(marqueeText, fontSize, fontFamily, displayWidth, ref lineHeight, ref displayText);
                double totalHeight = lineHeight * lineCount + displayHeight;

                double totalFontHeight = totalHeight / fontSize;                
                duration = totalFontHeight * 2 / speed;
            }
            else if (direction == "2" || direction == "3")
            {
                // The width read back below is the one set here, the summed per-character width
                // from GetLineWidth; the other settings mirror the layout used by the horizontal
                // modes.
                this.textBlock_calculate.Width = this.GetLineWidth(marqueeText, fontSize, fontFamily);
                this.textBlock_calculate.TextWrapping = TextWrapping.NoWrap;
                this.textBlock_calculate.TextAlignment = TextAlignment.Left;
                this.textBlock_calculate.Text = marqueeText;
                this.textBlock_calculate.UpdateLayout();

                double allWidth = this.textBlock_calculate.Width + displayWidth;

                double totalFontWidth = allWidth / fontSize;
                duration = totalFontWidth * 2 / speed;
            }

            // Adding 0.5 before the cast rounds a nonnegative duration to the nearest second:
            // 11.995 becomes 12, and 11.4 becomes 11.
            return (int)(duration + 0.5);
        }

        private void UpdateMarquee()
        {
            // WPF elements may only be touched on the thread that owns their Dispatcher.
            // Dispatcher.Invoke runs StartMarquee, and so Start, on that thread and blocks until
            // it returns.
            if (Thread.CurrentThread != this.textBlock_marquee.Dispatcher.Thread)
            {
                this.textBlock_marquee.Dispatcher.Invoke(StartMarquee);
            }
            else
            {
                this.Start();
            }
        }

        /// <summary>
        /// An unknown direction code still gets its colors and fonts applied, but no animation
        /// starts.
        /// </summary>
        private void Start()
        {
            canvas_marquee.SetValue(Panel.BackgroundProperty, new SolidColorBrush(BackColor));

            textBlock_marquee.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(ForeColor));
            textBlock_marquee.SetValue(TextBlock.FontFamilyProperty, new System.Windows.Media.FontFamily(FontFamily));
            textBlock_marquee.SetValue(TextBlock.FontSizeProperty, (double)FontSize);

            if (IsBold)
            {
                textBlock_marquee.FontWeight = FontWeights.Bold;
            }
            else
            {
                textBlock_marquee.FontWeight = FontWeights.Normal;
            }
            if (IsItalic)
            {
                textBlock_marquee.FontStyle = FontStyles.Italic;
            }
            else
            {
                textBlock_marquee.FontStyle = FontStyles.Normal;
            }

            // Decorations are cleared first so that a flag turned off since the last run does not
            // linger. Both flags together need a new collection, because assigning one of the
            // shared TextDecorations sets would replace the other.
            textBlock_marquee.TextDecorations = null;
            if (IsStrikeThrough && IsUnderline)
            {
                var textDecorations = new TextDecorationCollection();
                var underLine = new TextDecoration();
                underLine.Location = TextDecorationLocation.Underline;
                underLine.Pen = new System.Windows.Media.Pen(new SolidColorBrush(ForeColor), 1);
                underLine.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                textDecorations.Add(underLine);

                var strikeThrough = new TextDecoration();
                strikeThrough.Location = TextDecorationLocation.Strikethrough;
                strikeThrough.Pen = new System.Windows.Media.Pen(new SolidColorBrush(ForeColor), 1);
                strikeThrough.PenThicknessUnit = TextDecorationUnit.FontRecommended;
                textDecorations.Add(strikeThrough);

                textBlock_marquee.TextDecorations = textDecorations;
            }
            else
            {
                if (IsStrikeThrough)
                {
                    textBlock_marquee.TextDecorations = TextDecorations.Strikethrough;
                }
                if (IsUnderline)
                {
                    textBlock_marquee.TextDecorations = TextDecorations.Underline;
                }
            }

            if (Direction == "0")
            {
                this.BottomToTopMarquee();
                return;
            }
            if (Direction == "1")
            {
                this.TopToBottomMarquee();
                return;
            }
            if (Direction == "2")
            {
                this.RightToLeftMarquee();
                return;
            }
            if (Direction == "3")
            {
                this.LeftToRightMarquee();
                return;
            }                       
        }

        private void LeftToRightMarquee()
        {
            // The width is set to the summed character width so that the single NoWrap line is
            // never clipped. UpdateLayout must run before ActualHeight and ActualWidth are read,
            // or they would still hold the previous text's size.
            this.textBlock_marquee.Width = this.GetLineWidth(MarqueeText, FontSize, FontFamily);
            this.textBlock_marquee.TextWrapping = TextWrapping.NoWrap;
            this.textBlock_marquee.TextAlignment = TextAlignment.Left;

            this.textBlock_marquee.Text = MarqueeText;

            this.textBlock_marquee.UpdateLayout();

            //top和bottom方向
            double top = canvas_marquee.ActualHeight - textBlock_marquee.ActualHeight;
            // Half the spare height as a top margin centers the line vertically; for example, a
            // canvas 100 high and text 30 high give a margin of 35.
            this.textBlock_marquee.Margin = new Thickness(0, top / 2, 0, 0);
            // Canvas.Left runs from minus the text width, where the text is fully hidden past the
            // left edge, to the canvas width, where it is fully past the right edge. Text 300 wide
            // on a canvas 800 wide therefore travels 1100 units.
            this.SetAnimation(Canvas.LeftProperty, -textBlock_marquee.ActualWidth, canvas_marquee.ActualWidth, this.Speed);            
        }

        private void RightToLeftMarquee()
        {
            this.textBlock_marquee.Width = this.GetLineWidth(MarqueeText, FontSize, FontFamily);
            this.textBlock_marquee.TextWrapping = TextWrapping.NoWrap;
            this.textBlock_marquee.TextAlignment = TextAlignment.Left;
            this.textBlock_marquee.Text = MarqueeText;
            this.textBlock_marquee.VerticalAlignment = VerticalAlignment.Center;
            this.textBlock_marquee.UpdateLayout();

            double top = canvas_marquee.ActualHeight - textBlock_marquee.ActualHeight;
            this.textBlock_marquee.Margin = new Thickness(0, top / 2, 0, 0);            

            // Animating Canvas.Right over the same range moves the text leftward.
            this.SetAnimation(Canvas.RightProperty, -textBlock_marquee.ActualWidth, canvas_marquee.ActualWidth, this.Speed);            
        }

        private void TopToBottomMarquee()
        {
            // The vertical modes wrap the text to the canvas width and center each line. The
            // margin is reset because the horizontal modes leave a vertical-centering margin
            // behind.
            this.textBlock_marquee.Width = canvas_marquee.ActualWidth;
            this.textBlock_marquee.TextWrapping = TextWrapping.Wrap;
            this.textBlock_marquee.TextAlignment = TextAlignment.Center;
            
            this.textBlock_marquee.Text = MarqueeText;

            this.textBlock_marquee.Margin = new Thickness(0, 0, 0, 0);

            this.textBlock_marquee.UpdateLayout();            

            // Canvas.Top runs from minus the wrapped height to the canvas height, so the block
            // enters above the canvas and leaves below it.
            this.SetAnimation(Canvas.TopProperty, -textBlock_marquee.ActualHeight, canvas_marquee.ActualHeight, this.Speed);
        }

        private void BottomToTopMarquee()
        {
            this.textBlock_marquee.Width = canvas_marquee.ActualWidth;
            this.textBlock_marquee.TextAlignment = TextAlignment.Center;
            this.textBlock_marquee.TextWrapping = TextWrapping.Wrap;

            this.textBlock_marquee.Text = MarqueeText;

            this.textBlock_marquee.Margin = new Thickness(0, 0, 0, 0);

            this.textBlock_marquee.UpdateLayout();

            // Animating Canvas.Bottom over the same range moves the block upward.
            this.SetAnimation(Canvas.BottomProperty, -textBlock_marquee.ActualHeight, canvas_marquee.ActualHeight, this.Speed);
        }

        /// <summary>
        /// Passing null to BeginAnimation removes the animation from that property, so all four
        /// edges return to their base values.
        /// </summary>
        public void Stop()
        {
            this.textBlock_marquee.Text = "";
            this.textBlock_marquee.BeginAnimation(Canvas.LeftProperty, null);
            this.textBlock_marquee.BeginAnimation(Canvas.RightProperty, null);
            this.textBlock_marquee.BeginAnimation(Canvas.TopProperty, null);
            this.textBlock_marquee.BeginAnimation(Canvas.BottomProperty, null);

            this.textBlock_marquee.UpdateLayout();
        }

        /// <summary>
        /// Sums each character measured alone plus one unit of spacing, which ignores kerning
        /// between characters. For example, characters 8 and 9 wide give 8+1+9+1 = 19, and an empty
        /// string gives 0.
        /// </summary>
        private double GetLineWidth(string text, double fontSize, string fontFamily)
        {
            double totalWidth = 0;           
            LineRectangle lineRect = null;

            for (int index = 0; index < text.Length; index++)
            {
                string tz = text.Substring(index, 1);
                lineRect = this.MeasureTextWidth(tz, fontSize, fontFamily);
                totalWidth += lineRect.Width + 1;                      
            }

            return totalWidth;
        }

        //width is controller.
        private int GetLineCount(string text, double fontSize, string fontFamily, double width, ref double lineHeight, ref string displayText)
        {
            // Simulates wrapping the text to the given width. lineHeight receives the height of
            // the first measured piece, and displayText receives the text with Environment.NewLine
            // at each cut. The method returns the number of lines, 0 for empty text.
            lineHeight = 0;
            displayText = null;
            int lineCount = 0;
            double totalWidth = 0d;
            LineRectangle lineRect = null;
            int length = 0;
            string en = null;

            for (int index = 0; index < text.Length; index++)
            {
                string tz = text.Substring(index, 1);                                
                // Letters are only buffered in en, counted by length, and are measured together
                // with the next non-letter. Letters at the very end of the text are never measured
                // and simply end up in the last line.
                if (m_english.IsMatch(tz))
                {
                    length++;
                    en += tz;
                }
                else
                {
                    if (length > 0)
                    {
                        tz = en + tz;
                    }
                    lineRect = this.MeasureTextWidth(tz, fontSize, fontFamily);

                    // Every line is assumed to share the height of this first piece.
                    if (lineHeight == 0)
                    {
                        lineHeight = lineRect.Height;
                    }
                    totalWidth += lineRect.Width + 1;

                    // When the line overflows, everything before the current char (or before the
                    // buffered word) is cut off as a line, the rest becomes the new text, and
                    // index is reset to -1 so the loop restarts at 0. A word or char that starts
                    // the line and alone is wider than it is cut off as a line of its own, since
                    // cutting before it would leave the text unchanged and loop forever.
                    if (totalWidth > width)
                    {
                        if (index == length)
                        {
                            index++;
                            length = 0;
                            en = null;
                        }
                        if (length > 0)
                        {
                            // Moving index back by the word length puts the cut before the word.
                            // For "12 ab," overflowing at the comma, index 5 less length 2 gives
                            // 3, so "12 " becomes a line and "ab," continues.
                            index -= length;
                            displayText = displayText + text.Substring(0, index) + Environment.NewLine;
                            text = text.Substring(index, text.Length - index);
                            length = 0;
                            en = null;
                        }
                        else
                        {
                            // Example: with width 100 and each digit measuring 30, the running
                            // widths are 31, 62, 93 and then 124 at index 3. So "123" becomes a
                            // line and "45" is left over; the restarted loop reaches only 62, and
                            // "45" becomes the second line.
                            displayText = displayText + text.Substring(0, index) + Environment.NewLine;
                            text = text.Substring(index, text.Length - index);
                        }

                        totalWidth = 0;

                        lineCount++;
                        index = -1;
                    }
                    else
                    {
                        // A piece that fits commits any buffered word, so a later overflow cuts
                        // only before the current word.
                        length = 0;
                        en = null;
                    }

                }                
            }

            // The leftover text is the last, unfilled line, and it is counted only when nonempty.
            if (!string.IsNullOrEmpty(text))
            {
                displayText = displayText + text;
                lineCount++;
            }

            return lineCount;
        }

        /// <summary>
        /// Measures the text as one line, using invariant culture and the control's current bold,
        /// italic and decoration settings. WidthIncludingTrailingWhitespace keeps trailing spaces
        /// in the width, which plain Width would drop.
        /// </summary>
        private LineRectangle MeasureTextWidth(string text, double fontSize, string fontFamily)
        {
            FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture,
                        System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(fontFamily), fontSize, System.Windows.Media.Brushes.Black);
            if (IsBold)
            {
                formattedText.SetFontWeight(FontWeights.Bold);
            }
            if (IsItalic)
            {
                formattedText.SetFontStyle(FontStyles.Italic);
            }
            if (IsStrikeThrough)
            {
                formattedText.SetTextDecorations(TextDecorations.Strikethrough);
            }
            if (IsUnderline)
            {
                formattedText.SetTextDecorations(TextDecorations.Underline);
            }

            return new LineRectangle(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
        }

        /// <summary>
        /// The text moves speed/2 font sizes per second. For example, a distance of 1100 at font
        /// size 20 is 55 font sizes, and at speed 5 that gives 55 * 2 / 5 = 22 seconds.
        /// </summary>
        private void SetAnimation(DependencyProperty property, double from, double to, double speed)
        {
            double distance = to - from;
            double totalFontHeight = distance / this.FontSize;
            double duration = (totalFontHeight * 2) / speed;

            this.m_doubleAnimation.From = from;
            this.m_doubleAnimation.To = to;
            this.m_doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(duration));
            // All four edge animations are removed first. A Canvas honours Left over Right and Top
            // over Bottom, so a leftover Left or Top animation would mask a new Right or Bottom
            // one. With default settings the animation plays once and then holds its end value,
            // just past the far edge.
            this.textBlock_marquee.BeginAnimation(Canvas.LeftProperty, null);
            this.textBlock_marquee.BeginAnimation(Canvas.RightProperty, null);
            this.textBlock_marquee.BeginAnimation(Canvas.TopProperty, null);
            this.textBlock_marquee.BeginAnimation(Canvas.BottomProperty, null);
            this.textBlock_marquee.BeginAnimation(property, this.m_doubleAnimation);
            this.textBlock_marquee.UpdateLayout();
        }

        [DllImport("user32", EntryPoint = "SendMessageA")]
        private static extern int SendMessage(int hwnd, int wMsg, int wParam, int lParam);

        private const int EM_GETLINECOUNT = 0xba;

        /// <summary>
        /// Shows the text at rest in textBlock_thumbnail, styled the way Start styles the marquee
        /// but without reading the speed field, and stores the string in Variables. canvas_marquee
        /// needs to be laid out first, since its ActualWidth is 0 before layout.
        /// </summary>
        public void ShowThumbnail(string variables)
        {
            this.Variables = variables;
            this.textBlock_marquee.Visibility = System.Windows.Visibility.Hidden;
            textBlock_thumbnail.Visibility = System.Windows.Visibility.Visible;

            string[] variableArray = variables.Split(new char[] { '&' });
            this.ForeColor = (Color)ColorConverter.ConvertFromString(variableArray[0]);
            this.BackColor = (Color)ColorConverter.ConvertFromString(variableArray[1]);
            this.Direction = variableArray[2];
            this.FontFamily = variableArray[3];
            this.FontSize = Convert.ToInt32(variableArray[4]);
            this.IsBold = variableArray[5] == "1" ? true : false;
            this.IsItalic = variableArray[6] == "1" ? true : false;
            this.IsStrikeThrough = variableArray[7] == "1" ? true : false;
            this.IsUnderline = variableArray[8] == "1" ? true : false;

            this.MarqueeText = Encoding.UTF8.GetString(Convert.FromBase64String(variableArray[10]));

            canvas_marquee.SetValue(Panel.BackgroundProperty, new SolidColorBrush(BackColor));
            textBlock_thumbnail.SetValue(TextBlock.ForegroundProperty, new SolidColorBrush(ForeColor));
            textBlock_thumbnail.SetValue(TextBlock.FontFamilyProperty, new System.Windows.Media.FontFamily(FontFamily));
            textBlock_thumbnail.SetValue(TextBlock.FontSizeProperty, (double)FontSize);
            if (IsBold)
            {
                textBlock_thumbnail.FontWeight = FontWeights.Bold;
            }
            else
            {
                textBlock_thumbnail.FontWeight = FontWeights.Normal;
            }
            if (IsItalic)
            {
                textBlock_thumbnail.FontStyle = FontStyles.Italic;
            }
            else
            {
                textBlock_thumbnail.FontStyle = FontStyles.Normal;
            }

            // As in Start, old decorations are cleared, and setting both flags needs a collection
            // of its own.
            textBlock_thumbnail.TextDecorations = null;
            if (IsStrikeThrough && IsUnderline)
            {
                var textDecorations = new TextDecorationCollection();
                var underLine = new TextDecoration();
                underLine.Location = TextDecorationLocation.Underline;                
                underLine.Pen = new System.Windows.Media.Pen(new SolidColorBrush(ForeColor), 1);                
                underLine.PenThicknessUnit = System.Windows.TextDecorationUnit.FontRecommended;
                textDecorations.Add(underLine);

                var strikeThrough = new TextDecoration();
                strikeThrough.Location = TextDecorationLocation.Strikethrough;
                strikeThrough.Pen = new System.Windows.Media.Pen(new SolidColorBrush(ForeColor), 1);
                strikeThrough.PenThicknessUnit = System.Windows.TextDecorationUnit.FontRecommended;
                textDecorations.Add(strikeThrough);

                textBlock_thumbnail.TextDecorations = textDecorations;
            }
            else
            {
                if (IsStrikeThrough)
                {
                    textBlock_thumbnail.TextDecorations = TextDecorations.Strikethrough;
                }
                if (IsUnderline)
                {
                    textBlock_thumbnail.TextDecorations = TextDecorations.Underline;
                }
            }

            if (Direction == "0")
            {
                textBlock_thumbnail.Width = canvas_marquee.ActualWidth;
                textBlock_thumbnail.TextAlignment = TextAlignment.Center;
                textBlock_thumbnail.TextWrapping = TextWrapping.Wrap;            
                
                textBlock_thumbnail.Text = MarqueeText;
                
                textBlock_thumbnail.Margin = new Thickness(0, 0, 0, 0);

                textBlock_thumbnail.UpdateLayout();
                
                return;
            }
            if (Direction == "1")
            {
                textBlock_thumbnail.Width = canvas_marquee.ActualWidth;
                textBlock_thumbnail.TextWrapping = TextWrapping.Wrap;
                textBlock_thumbnail.TextAlignment = TextAlignment.Center;

                textBlock_thumbnail.Text = MarqueeText;

                textBlock_thumbnail.Margin = new Thickness(0, 0, 0, 0);

                textBlock_thumbnail.UpdateLayout();
                
                return;
            }
            if (Direction == "2")
            {
                textBlock_thumbnail.Width = this.GetLineWidth(MarqueeText, FontSize, FontFamily);
                textBlock_thumbnail.TextWrapping = TextWrapping.NoWrap;
                textBlock_thumbnail.TextAlignment = TextAlignment.Left;
                
                textBlock_thumbnail.Text = MarqueeText;

                // Layout is forced before ActualHeight is read, so that the centering margin uses
                // this text's height.
                textBlock_thumbnail.UpdateLayout();

                //top和bottom方向
                double top = canvas_marquee.ActualHeight - textBlock_thumbnail.ActualHeight;
                textBlock_thumbnail.Margin = new Thickness(0, top / 2, 0, 0);
                
                return;
            }
            if (Direction == "3")
            {
                textBlock_thumbnail.Width = this.GetLineWidth(MarqueeText, FontSize, FontFamily);
                textBlock_thumbnail.TextWrapping = TextWrapping.NoWrap;
                textBlock_thumbnail.TextAlignment = TextAlignment.Left;

                textBlock_thumbnail.Text = MarqueeText;

                textBlock_thumbnail.UpdateLayout();

                //top和bottom方向
                double top = canvas_marquee.ActualHeight - textBlock_thumbnail.ActualHeight;
                textBlock_thumbnail.Margin = new Thickness(0, top / 2, 0, 0);

                return;
            }
        }

        /// <summary>
        /// Re-lays out both text blocks for the canvas's current size, using Direction and
        /// MarqueeText from the last Play or ShowThumbnail; with neither called yet, Direction is
        /// null and nothing changes. A running animation is not restarted, so its range keeps the
        /// old sizes.
        /// </summary>
        public void UpdateMargin()
        {
            if (Direction == "0" || Direction == "1")
            {
                textBlock_thumbnail.Width = canvas_marquee.ActualWidth;
                textBlock_thumbnail.TextAlignment = TextAlignment.Center;
                textBlock_thumbnail.TextWrapping = TextWrapping.Wrap;            
                
                textBlock_thumbnail.Text = MarqueeText;
                
                textBlock_thumbnail.Margin = new Thickness(0, 0, 0, 0);

                textBlock_thumbnail.UpdateLayout();

                this.textBlock_marquee.Width = canvas_marquee.ActualWidth;
                this.textBlock_marquee.TextAlignment = TextAlignment.Center;
                this.textBlock_marquee.TextWrapping = TextWrapping.Wrap;

                this.textBlock_marquee.Text = MarqueeText;

                this.textBlock_marquee.Margin = new Thickness(0, 0, 0, 0);

                this.textBlock_marquee.UpdateLayout(); 
            }

            if (Direction == "2" || Direction == "3")
            {
                //top和bottom方向
                double top = canvas_marquee.ActualHeight - textBlock_thumbnail.ActualHeight;
                textBlock_thumbnail.Margin = new Thickness(0, top / 2, 0, 0);
                textBlock_thumbnail.UpdateLayout();

                this.textBlock_marquee.Margin = new Thickness(0, top / 2, 0, 0);
                this.textBlock_marquee.UpdateLayout();
            }
        }
    }

    /// <summary>
    /// A plain width-and-height pair returned by MeasureTextWidth; the parameterless constructor
    /// gives 0 by 0.
    /// </summary>
    public class LineRectangle
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public LineRectangle()
        {
            this.Width = 0;
            this.Height = 0;
        }

        public LineRectangle(double width, double height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
