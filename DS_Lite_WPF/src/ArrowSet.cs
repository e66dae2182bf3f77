/*
 * Groups WPF shapes and a grid splitter so each group can be shown, hidden, layered and recolored
 * in one call. ArrowSet holds up to four Path arrows, and GridSplitterSet holds one GridSplitter
 * that can also be placed in a Grid and enabled or disabled. Every method checks each element for
 * null first, so a set with only some elements assigned is still valid and unassigned ones are
 * skipped.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace DS_Lite_WPF
{
    public class ArrowSet
    {
        #region Properties

        public string Name { get; set; }

        public Path Top { get; set; }

        public Path Bottom { get; set; }

        public Path Left { get; set; }

        public Path Right { get; set; }

        /// <summary>
        /// Only stored here; neither class reads it, so the caller decides what selection means.
        /// </summary>
        public bool IsSelected { get; set; }

        #endregion

        #region Methods

        public void Show()
        {
            if (Top != null)
                Top.Visibility = Visibility.Visible;
            if (Bottom != null)
                Bottom.Visibility = Visibility.Visible;
            if (Left != null)
                Left.Visibility = Visibility.Visible;
            if (Right != null)
                Right.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so the arrows keep their layout space and nearby
        /// elements do not shift when they disappear.
        /// </summary>
        public void Hide()
        {
            if (Top != null)
                Top.Visibility = Visibility.Hidden;
            if (Bottom != null)
                Bottom.Visibility = Visibility.Hidden;
            if (Left != null)
                Left.Visibility = Visibility.Hidden;
            if (Right != null)
                Right.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The attached ZIndex only orders drawing among children of the same Panel, so all four
        /// arrows share one value, for example 10, to lie above siblings set lower.
        /// </summary>
        public void SetZIndex(int zIndex)
        {
            if (Top != null)
                Panel.SetZIndex(Top, zIndex);
            if (Bottom != null)
                Panel.SetZIndex(Bottom, zIndex);
            if (Left != null)
                Panel.SetZIndex(Left, zIndex);
            if (Right != null)
                Panel.SetZIndex(Right, zIndex);
        }

        /// <summary>
        /// Replaces Fill with the shared, frozen system brush, so the color cannot be changed in
        /// place later; calling Red swaps in another brush.
        /// </summary>
        public void Gray()
        {
            if (Top != null)
                Top.Fill = Brushes.Gray;
            if (Bottom != null)
                Bottom.Fill = Brushes.Gray;
            if (Left != null)
                Left.Fill = Brushes.Gray;
            if (Right != null)
                Right.Fill = Brushes.Gray;
        }

        public void Red()
        {
            if (Top != null)
                Top.Fill = Brushes.Red;
            if (Bottom != null)
                Bottom.Fill = Brushes.Red;
            if (Left != null)
                Left.Fill = Brushes.Red;
            if (Right != null)
                Right.Fill = Brushes.Red;
        }
        #endregion
    }

    public class GridSplitterSet
    {
        #region Properties

        public string Name { get; set; }

        public GridSplitter Splitter { get; set; }

        public bool IsSelected { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Grid attached properties only take effect while Splitter sits in a Grid; for example
        /// Set(0, 3, 1, 1) puts it in column 1 across rows 0 to 2.
        /// </summary>
        public void Set(int row, int rowSpan, int column, int columnSpan)
        {
            if (Splitter != null)
            {
                Grid.SetRow(Splitter, row);
                Grid.SetRowSpan(Splitter, rowSpan);
                Grid.SetColumn(Splitter, column);
                Grid.SetColumnSpan(Splitter, columnSpan);
            }
        }

        public void Show()
        {
            if (Splitter != null)
                Splitter.Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            if (Splitter != null)
                Splitter.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A disabled splitter ignores dragging but stays visible, unlike Hide.
        /// </summary>
        public void SetIsEnabled(bool isEnabled)
        {
            if (Splitter != null)
                Splitter.IsEnabled = isEnabled;
        }

        public void SetZIndex(int zIndex)
        {
            if (Splitter != null)
                Panel.SetZIndex(Splitter, zIndex);
        }

        /// <summary>
        /// A GridSplitter has no Fill, so its Background is recolored instead.
        /// </summary>
        public void Gray()
        {
            if (Splitter != null)
                Splitter.Background = Brushes.Gray;
        }

        public void Red()
        {
            if (Splitter != null)
                Splitter.Background = Brushes.Red;
        }

        #endregion
    }
}
