/*
 * Lays out, resizes and saves a screen split into three zones, A, B and C, in four arrangements
 * under layout type 3. BuildLayoutType3_3or4 rebuilds the shared m_currentGrid for subtype 3 (A
 * and B side by side above a full-width C) or subtype 4 (a full-width A above B and C side by
 * side). It turns each zone's stored percentages into star-sized rows and columns, separated by
 * 3-pixel tracks that hold the splitters. While a splitter is dragged, the drag handlers refresh
 * the zone visuals. When the drag ends, they turn the new star sizes back into whole percentages
 * and write each zone and a template ratio string through DSLiteDatabaseAPI.
 * SwitchToLayoutType3_5or6 sets the screen's type and subtype first, because
 * ArrangeLayoutType3_5or6 reads them to load the template. ArrangeLayoutType3_5or6 then parses
 * that template and reshapes m_zoneList to exactly three zones before BuildLayoutType3_5or6 runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using SQLite;

namespace DS_Lite_WPF
{
    //[############] [Type3] (Start) [############]
    public partial class ScreenPage : Page
    {

        /// <summary>
        /// Rebuilds the grid for subtype 3 or 4 from the percentages already held by the first
        /// three entries of m_zoneList. The splitter and arrow sets it creates are what the two
        /// drag handlers below rely on. The handlers read ColumnDefinitions[0] and [2] and
        /// RowDefinitions[0] and [2], so the star tracks must stay at those indexes with the pixel
        /// track between them.
        /// </summary>
        private void BuildLayoutType3_3or4(int subType)
        {
            // Everything from the previous layout is dropped here, including the splitter and
            // arrow set lists, so only the sets added below remain afterwards.
            m_currentGrid.Children.Clear();
            m_currentGrid.RowDefinitions.Clear();
            m_currentGrid.ColumnDefinitions.Clear();
            m_splitterSetList.Clear();
            m_arrowSetList.Clear();

            // Indexes 0 to 2 are read directly, so m_zoneList must already hold at least three
            // zones or this throws.
            ZonePreviewer zoneA = m_zoneList[0];
            zoneA.ZoneName = "A";
            // In WPF, a Width or Height of NaN means Auto, so the zone stretches to whatever grid
            // cells it is placed in instead of keeping a fixed size.
            zoneA.Width = double.NaN;
            zoneA.Height = double.NaN;

            ZonePreviewer zoneB = m_zoneList[1];
            zoneB.ZoneName = "B";
            zoneB.Width = double.NaN;
            zoneB.Height = double.NaN;

            ZonePreviewer zoneC = m_zoneList[2];
            zoneC.ZoneName = "C";
            zoneC.Width = double.NaN;
            zoneC.Height = double.NaN;

            // The three splitters are created and wired before the switch. Each one gets the same
            // DragDelta and DragCompleted handlers, and those handlers tell the splitters apart
            // only through m_currentScreen.SubType, not by sender. Stretch on both axes makes a
            // splitter fill the 3-pixel track it is placed in.
            GridSplitter gridSplitter_Left = new GridSplitter();
            gridSplitter_Left.Background = Brushes.Red;
            // A null FocusVisualStyle means no focus rectangle is drawn around the splitter when
            // it takes keyboard focus.
            gridSplitter_Left.FocusVisualStyle = null;
            gridSplitter_Left.VerticalAlignment = VerticalAlignment.Stretch;
            gridSplitter_Left.HorizontalAlignment = HorizontalAlignment.Stretch;
            gridSplitter_Left.DragDelta +=
                    new DragDeltaEventHandler(gridSplitter_Type3_3or4_DragDelta);
            gridSplitter_Left.DragCompleted +=
                    new DragCompletedEventHandler(gridSplitter_Type3_3or4_DragCompleted);

            GridSplitter gridSplitter_Right = new GridSplitter();
            gridSplitter_Right.Background = Brushes.Red;
            gridSplitter_Right.FocusVisualStyle = null;
            gridSplitter_Right.VerticalAlignment = VerticalAlignment.Stretch;
            gridSplitter_Right.HorizontalAlignment = HorizontalAlignment.Stretch;
            gridSplitter_Right.DragDelta +=
                    new DragDeltaEventHandler(gridSplitter_Type3_3or4_DragDelta);
            gridSplitter_Right.DragCompleted +=
                    new DragCompletedEventHandler(gridSplitter_Type3_3or4_DragCompleted);

            GridSplitter gridSplitter_Top = new GridSplitter();
            gridSplitter_Top.Background = Brushes.Red;
            gridSplitter_Top.FocusVisualStyle = null;
            gridSplitter_Top.VerticalAlignment = VerticalAlignment.Stretch;
            gridSplitter_Top.HorizontalAlignment = HorizontalAlignment.Stretch;
            gridSplitter_Top.DragDelta +=
                    new DragDeltaEventHandler(gridSplitter_Type3_3or4_DragDelta);
            gridSplitter_Top.DragCompleted +=
                   new DragCompletedEventHandler(gridSplitter_Type3_3or4_DragCompleted);


            // For any subtype other than 3 or 4, nothing is added, so the grid and both set lists
            // stay empty.
            switch (subType)
            {
                case 3:
                    #region Type3:33
                    // Setup columns
                    ColumnDefinition columnDefinition3_3_Left = new ColumnDefinition();
                    // The left and right columns are star-sized by A's and B's width percentages.
                    // For example, 60 and 40 share whatever width remains after the 3-pixel middle
                    // column in a 60:40 ratio.
                    columnDefinition3_3_Left.Width = new GridLength(zoneA.Width_PT, GridUnitType.Star);

                    ColumnDefinition columnDefinition3_3_Middle = new ColumnDefinition();
                    // A fixed 3-pixel track between the two star columns. The splitters are placed
                    // in tracks like this one, and dragging them changes the star values on either
                    // side.
                    columnDefinition3_3_Middle.Width = new GridLength(3, GridUnitType.Pixel);

                    ColumnDefinition columnDefinition3_3_Right = new ColumnDefinition();
                    columnDefinition3_3_Right.Width = new GridLength(zoneB.Width_PT, GridUnitType.Star);

                    m_currentGrid.ColumnDefinitions.Add(columnDefinition3_3_Left);
                    m_currentGrid.ColumnDefinitions.Add(columnDefinition3_3_Middle);
                    m_currentGrid.ColumnDefinitions.Add(columnDefinition3_3_Right);

                    // Setup rows
                    RowDefinition rowDefinition3_3_Top = new RowDefinition();
                    // The top row is weighted by A's height and the bottom row by C's height. The
                    // middle row is another 3-pixel splitter track.
                    rowDefinition3_3_Top.Height = new GridLength(zoneA.Height_PT, GridUnitType.Star);

                    RowDefinition rowDefinition3_3_Middle = new RowDefinition();
                    rowDefinition3_3_Middle.Height = new GridLength(3, GridUnitType.Pixel);

                    RowDefinition rowDefinition3_3_Bottom = new RowDefinition();
                    rowDefinition3_3_Bottom.Height = new GridLength(zoneC.Height_PT, GridUnitType.Star);


                    m_currentGrid.RowDefinitions.Add(rowDefinition3_3_Top);
                    m_currentGrid.RowDefinitions.Add(rowDefinition3_3_Middle);
                    m_currentGrid.RowDefinitions.Add(rowDefinition3_3_Bottom);

                    // Add zone controls on grid

                    Grid.SetRow(zoneA, 0);
                    // A spans rows 0 and 1 and columns 0 and 1, so it reaches into the middle
                    // tracks and its edge lies under the splitters.
                    Grid.SetRowSpan(zoneA, 2);
                    Grid.SetColumn(zoneA, 0);
                    Grid.SetColumnSpan(zoneA, 2);

                    m_currentGrid.Children.Add(zoneA);

                    // B starts in the middle column and spans into the right column, so A and B
                    // overlap across the 3-pixel column where the vertical splitter lies.
                    Grid.SetRow(zoneB, 0);
                    Grid.SetRowSpan(zoneB, 2);
                    Grid.SetColumn(zoneB, 1);
                    Grid.SetColumnSpan(zoneB, 2);

                    m_currentGrid.Children.Add(zoneB);

                    // This right/left arrow pair sits in the top row, in the two star columns on
                    // either side of the vertical track. The pair is kept as one ArrowSet under
                    // the name "33_v_top".
                    Path arrow_3_3_v_1_Right = GetArrow("right");
                    Grid.SetRow(arrow_3_3_v_1_Right, 0);
                    Grid.SetColumn(arrow_3_3_v_1_Right, 0);
                    m_currentGrid.Children.Add(arrow_3_3_v_1_Right);

                    Path arrow_3_3_v_1_Left = GetArrow("left");
                    Grid.SetRow(arrow_3_3_v_1_Left, 0);
                    Grid.SetColumn(arrow_3_3_v_1_Left, 2);
                    m_currentGrid.Children.Add(arrow_3_3_v_1_Left);

                    ArrowSet arrowSet3_3_v_1 = new ArrowSet();
                    arrowSet3_3_v_1.Name = "33_v_top";
                    arrowSet3_3_v_1.Right = arrow_3_3_v_1_Right;
                    arrowSet3_3_v_1.Left = arrow_3_3_v_1_Left;
                    arrowSet3_3_v_1.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_3_v_1);

                    // C starts in the middle row and spans all three columns, so it overlaps the
                    // bottom of both A and B along the horizontal track.
                    Grid.SetRow(zoneC, 1);
                    Grid.SetRowSpan(zoneC, 2);
                    Grid.SetColumn(zoneC, 0);
                    Grid.SetColumnSpan(zoneC, 3);

                    m_currentGrid.Children.Add(zoneC);

                    // The "33_h_center" pair places a bottom arrow in the top row and a top arrow
                    // in the bottom row, both spanning all three columns, around the horizontal
                    // track.
                    Path arrow_3_3_h_1_Bottom = GetArrow("bottom");
                    Grid.SetRow(arrow_3_3_h_1_Bottom, 0);
                    Grid.SetColumn(arrow_3_3_h_1_Bottom, 0);
                    Grid.SetColumnSpan(arrow_3_3_h_1_Bottom, 3);
                    m_currentGrid.Children.Add(arrow_3_3_h_1_Bottom);

                    Path arrow_3_3_h_1_Top = GetArrow("top");
                    Grid.SetRow(arrow_3_3_h_1_Top, 2);
                    Grid.SetColumn(arrow_3_3_h_1_Top, 0);
                    Grid.SetColumnSpan(arrow_3_3_h_1_Top, 3);
                    m_currentGrid.Children.Add(arrow_3_3_h_1_Top);

                    ArrowSet arrowSet3_3_h_1 = new ArrowSet();
                    arrowSet3_3_h_1.Name = "33_h_center";
                    arrowSet3_3_h_1.Bottom = arrow_3_3_h_1_Bottom;
                    arrowSet3_3_h_1.Top = arrow_3_3_h_1_Top;
                    arrowSet3_3_h_1.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_3_h_1);

                    // The "33_h_left" pair uses the same two rows but spans only columns 0 and 1.
                    Path arrow_3_3_h_2_Bottom = GetArrow("bottom");
                    Grid.SetRow(arrow_3_3_h_2_Bottom, 0);
                    Grid.SetColumn(arrow_3_3_h_2_Bottom, 0);
                    Grid.SetColumnSpan(arrow_3_3_h_2_Bottom, 2);
                    m_currentGrid.Children.Add(arrow_3_3_h_2_Bottom);

                    Path arrow_3_3_h_2_Top = GetArrow("top");
                    Grid.SetRow(arrow_3_3_h_2_Top, 2);
                    Grid.SetColumn(arrow_3_3_h_2_Top, 0);
                    Grid.SetColumnSpan(arrow_3_3_h_2_Top, 2);
                    m_currentGrid.Children.Add(arrow_3_3_h_2_Top);

                    ArrowSet arrowSet3_3_h_2 = new ArrowSet();
                    arrowSet3_3_h_2.Name = "33_h_left";
                    arrowSet3_3_h_2.Bottom = arrow_3_3_h_2_Bottom;
                    arrowSet3_3_h_2.Top = arrow_3_3_h_2_Top;
                    arrowSet3_3_h_2.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_3_h_2);

                    // The "33_h_right" pair spans columns 1 and 2, mirroring the left pair.
                    Path arrow_3_3_h_3_Bottom = GetArrow("bottom");
                    Grid.SetRow(arrow_3_3_h_3_Bottom, 0);
                    Grid.SetColumn(arrow_3_3_h_3_Bottom, 1);
                    Grid.SetColumnSpan(arrow_3_3_h_3_Bottom, 2);
                    m_currentGrid.Children.Add(arrow_3_3_h_3_Bottom);

                    Path arrow_3_3_h_3_Top = GetArrow("top");
                    Grid.SetRow(arrow_3_3_h_3_Top, 2);
                    Grid.SetColumn(arrow_3_3_h_3_Top, 1);
                    Grid.SetColumnSpan(arrow_3_3_h_3_Top, 2);
                    m_currentGrid.Children.Add(arrow_3_3_h_3_Top);

                    ArrowSet arrowSet3_3_h_3 = new ArrowSet();
                    arrowSet3_3_h_3.Name = "33_h_right";
                    arrowSet3_3_h_3.Bottom = arrow_3_3_h_3_Bottom;
                    arrowSet3_3_h_3.Top = arrow_3_3_h_3_Top;
                    arrowSet3_3_h_3.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_3_h_3);


                    // Add gridsplitter
                    GridSplitterSet gridSplitterSet3_3_Left = new GridSplitterSet();
                    // Each splitter is wrapped in a named GridSplitterSet that holds the Set
                    // arguments and a z-index. The value passed to SetZIndex is 50 for every
                    // splitter set and 75 for every arrow set. The splitter goes into the grid's
                    // children, and its set goes into m_splitterSetList.
                    gridSplitterSet3_3_Left.Name = "33_left";
                    gridSplitterSet3_3_Left.Splitter = gridSplitter_Left;
                    gridSplitterSet3_3_Left.Set(1, 1, 0, 2);
                    gridSplitterSet3_3_Left.SetZIndex(50);

                    m_currentGrid.Children.Add(gridSplitter_Left);
                    m_splitterSetList.Add(gridSplitterSet3_3_Left);

                    GridSplitterSet gridSplitterSet3_3_Right = new GridSplitterSet();
                    gridSplitterSet3_3_Right.Name = "33_right";
                    gridSplitterSet3_3_Right.Splitter = gridSplitter_Right;
                    gridSplitterSet3_3_Right.Set(1, 1, 1, 2);
                    gridSplitterSet3_3_Right.SetZIndex(50);

                    m_currentGrid.Children.Add(gridSplitter_Right);
                    m_splitterSetList.Add(gridSplitterSet3_3_Right);

                    GridSplitterSet gridSplitterSet3_3_Top = new GridSplitterSet();
                    gridSplitterSet3_3_Top.Name = "33_top";
                    gridSplitterSet3_3_Top.Splitter = gridSplitter_Top;
                    // The horizontal splitter for subtype 3 receives different Set arguments from
                    // the two vertical ones, which differ from each other only in their third
                    // argument.
                    gridSplitterSet3_3_Top.Set(0, 1, 1, 1);
                    gridSplitterSet3_3_Top.SetZIndex(50);

                    m_currentGrid.Children.Add(gridSplitter_Top);
                    m_splitterSetList.Add(gridSplitterSet3_3_Top);
                    #endregion

                    break;

                // Subtype 4 turns the arrangement upside down: A spans the full width on top, and
                // B and C share the bottom row.
                case 4:
                    #region Type3:34
                    // Setup columns
                    columnDefinition3_3_Left = new ColumnDefinition();
                    // These variables were declared in case 3. All sections of a C# switch share
                    // one scope, so they are only reassigned here.
                    columnDefinition3_3_Left.Width = new GridLength(zoneB.Width_PT, GridUnitType.Star);

                    columnDefinition3_3_Middle = new ColumnDefinition();
                    columnDefinition3_3_Middle.Width = new GridLength(3, GridUnitType.Pixel);

                    columnDefinition3_3_Right = new ColumnDefinition();
                    columnDefinition3_3_Right.Width = new GridLength(zoneC.Width_PT, GridUnitType.Star);

                    m_currentGrid.ColumnDefinitions.Add(columnDefinition3_3_Left);
                    m_currentGrid.ColumnDefinitions.Add(columnDefinition3_3_Middle);
                    m_currentGrid.ColumnDefinitions.Add(columnDefinition3_3_Right);

                    // Setup rows
                    rowDefinition3_3_Top = new RowDefinition();
                    // Rows are weighted by A's and C's height percentages, as in subtype 3.
                    // Columns here come from B's and C's widths instead of A's and B's.
                    rowDefinition3_3_Top.Height = new GridLength(zoneA.Height_PT, GridUnitType.Star);

                    rowDefinition3_3_Middle = new RowDefinition();
                    rowDefinition3_3_Middle.Height = new GridLength(3, GridUnitType.Pixel);

                    rowDefinition3_3_Bottom = new RowDefinition();
                    rowDefinition3_3_Bottom.Height = new GridLength(zoneC.Height_PT, GridUnitType.Star);

                    m_currentGrid.RowDefinitions.Add(rowDefinition3_3_Top);
                    m_currentGrid.RowDefinitions.Add(rowDefinition3_3_Middle);
                    m_currentGrid.RowDefinitions.Add(rowDefinition3_3_Bottom);

                    // Add zone controls on grid

                    Grid.SetRow(zoneA, 0);
                    // A covers the top row and the middle track across all three columns.
                    Grid.SetRowSpan(zoneA, 2);
                    Grid.SetColumn(zoneA, 0);
                    Grid.SetColumnSpan(zoneA, 3);

                    m_currentGrid.Children.Add(zoneA);

                    // The same three horizontal arrow pairs as in subtype 3, centre, left and
                    // right, are added under "34_" names with the same row and column spans.
                    Path arrow_3_4_h_1_Bottom = GetArrow("bottom");
                    Grid.SetRow(arrow_3_4_h_1_Bottom, 0);
                    Grid.SetColumn(arrow_3_4_h_1_Bottom, 0);
                    Grid.SetColumnSpan(arrow_3_4_h_1_Bottom, 3);
                    m_currentGrid.Children.Add(arrow_3_4_h_1_Bottom);

                    Path arrow_3_4_h_1_Top = GetArrow("top");
                    Grid.SetRow(arrow_3_4_h_1_Top, 2);
                    Grid.SetColumn(arrow_3_4_h_1_Top, 0);
                    Grid.SetColumnSpan(arrow_3_4_h_1_Top, 3);
                    m_currentGrid.Children.Add(arrow_3_4_h_1_Top);

                    ArrowSet arrowSet3_4_h_1 = new ArrowSet();
                    arrowSet3_4_h_1.Name = "34_h_center";
                    arrowSet3_4_h_1.Bottom = arrow_3_4_h_1_Bottom;
                    arrowSet3_4_h_1.Top = arrow_3_4_h_1_Top;
                    arrowSet3_4_h_1.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_4_h_1);

                    Path arrow_3_4_h_2_Bottom = GetArrow("bottom");
                    Grid.SetRow(arrow_3_4_h_2_Bottom, 0);
                    Grid.SetColumn(arrow_3_4_h_2_Bottom, 0);
                    Grid.SetColumnSpan(arrow_3_4_h_2_Bottom, 2);
                    m_currentGrid.Children.Add(arrow_3_4_h_2_Bottom);

                    Path arrow_3_4_h_2_Top = GetArrow("top");
                    Grid.SetRow(arrow_3_4_h_2_Top, 2);
                    Grid.SetColumn(arrow_3_4_h_2_Top, 0);
                    Grid.SetColumnSpan(arrow_3_4_h_2_Top, 2);
                    m_currentGrid.Children.Add(arrow_3_4_h_2_Top);

                    ArrowSet arrowSet3_4_h_2 = new ArrowSet();
                    arrowSet3_4_h_2.Name = "34_h_left";
                    arrowSet3_4_h_2.Bottom = arrow_3_4_h_2_Bottom;
                    arrowSet3_4_h_2.Top = arrow_3_4_h_2_Top;
                    arrowSet3_4_h_2.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_4_h_2);

                    Path arrow_3_4_h_3_Bottom = GetArrow("bottom");
                    Grid.SetRow(arrow_3_4_h_3_Bottom, 0);
                    Grid.SetColumn(arrow_3_4_h_3_Bottom, 1);
                    Grid.SetColumnSpan(arrow_3_4_h_3_Bottom, 2);
                    m_currentGrid.Children.Add(arrow_3_4_h_3_Bottom);

                    Path arrow_3_4_h_3_Top = GetArrow("top");
                    Grid.SetRow(arrow_3_4_h_3_Top, 2);
                    Grid.SetColumn(arrow_3_4_h_3_Top, 1);
                    Grid.SetColumnSpan(arrow_3_4_h_3_Top, 2);
                    m_currentGrid.Children.Add(arrow_3_4_h_3_Top);

                    ArrowSet arrowSet3_4_h_3 = new ArrowSet();
                    arrowSet3_4_h_3.Name = "34_h_right";
                    arrowSet3_4_h_3.Bottom = arrow_3_4_h_3_Bottom;
                    arrowSet3_4_h_3.Top = arrow_3_4_h_3_Top;
                    arrowSet3_4_h_3.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_4_h_3);

                    // B and C both start in the middle row. B covers columns 0 and 1 and C covers
                    // columns 1 and 2, so they overlap across the vertical track.
                    Grid.SetRow(zoneB, 1);
                    Grid.SetRowSpan(zoneB, 2);
                    Grid.SetColumn(zoneB, 0);
                    Grid.SetColumnSpan(zoneB, 2);

                    m_currentGrid.Children.Add(zoneB);

                    Grid.SetRow(zoneC, 1);
                    Grid.SetRowSpan(zoneC, 2);
                    Grid.SetColumn(zoneC, 1);
                    Grid.SetColumnSpan(zoneC, 2);

                    m_currentGrid.Children.Add(zoneC);

                    // The vertical arrow pair sits in the bottom row here ("34_v_bottom") because,
                    // in this subtype, the vertical split divides B and C.
                    Path arrow_3_4_v_1_Right = GetArrow("right");
                    Grid.SetRow(arrow_3_4_v_1_Right, 2);
                    Grid.SetColumn(arrow_3_4_v_1_Right, 0);
                    m_currentGrid.Children.Add(arrow_3_4_v_1_Right);

                    Path arrow_3_4_v_1_Left = GetArrow("left");
                    Grid.SetRow(arrow_3_4_v_1_Left, 2);
                    Grid.SetColumn(arrow_3_4_v_1_Left, 2);
                    m_currentGrid.Children.Add(arrow_3_4_v_1_Left);

                    ArrowSet arrowSet3_4_v_1 = new ArrowSet();
                    arrowSet3_4_v_1.Name = "34_v_bottom";
                    arrowSet3_4_v_1.Right = arrow_3_4_v_1_Right;
                    arrowSet3_4_v_1.Left = arrow_3_4_v_1_Left;
                    arrowSet3_4_v_1.SetZIndex(75);

                    m_arrowSetList.Add(arrowSet3_4_v_1);

                    // Add gridsplitter
                    GridSplitterSet gridSplitterSet3_4_Left = new GridSplitterSet();
                    gridSplitterSet3_4_Left.Name = "34_left";
                    gridSplitterSet3_4_Left.Splitter = gridSplitter_Left;
                    gridSplitterSet3_4_Left.Set(1, 1, 0, 2);
                    gridSplitterSet3_4_Left.SetZIndex(50);

                    m_currentGrid.Children.Add(gridSplitter_Left);
                    m_splitterSetList.Add(gridSplitterSet3_4_Left);

                    GridSplitterSet gridSplitterSet3_4_Right = new GridSplitterSet();
                    gridSplitterSet3_4_Right.Name = "34_right";
                    gridSplitterSet3_4_Right.Splitter = gridSplitter_Right;
                    gridSplitterSet3_4_Right.Set(1, 1, 1, 2);
                    gridSplitterSet3_4_Right.SetZIndex(50);

                    m_currentGrid.Children.Add(gridSplitter_Right);
                    m_splitterSetList.Add(gridSplitterSet3_4_Right);

                    GridSplitterSet gridSplitterSet3_4_Top = new GridSplitterSet();
                    // This set wraps gridSplitter_Top but is named "34_bottom" and receives
                    // different Set arguments from the "33_top" set of subtype 3.
                    gridSplitterSet3_4_Top.Name = "34_bottom";
                    gridSplitterSet3_4_Top.Splitter = gridSplitter_Top;
                    gridSplitterSet3_4_Top.Set(1, 2, 1, 1);
                    gridSplitterSet3_4_Top.SetZIndex(50);

                    m_currentGrid.Children.Add(gridSplitter_Top);
                    m_splitterSetList.Add(gridSplitterSet3_4_Top);

                    #endregion
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs repeatedly while a splitter is being dragged. It only refreshes visuals; nothing is
        /// saved until DragCompleted.
        /// </summary>
        private void gridSplitter_Type3_3or4_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Entries in m_zoneList may be null, so each one is checked before its marquee is
            // refreshed.
            for (int i = 0; i < m_zoneList.Count; i++)
            {
                ZonePreviewer zone = m_zoneList[i];

                if (zone != null)
                {
                    zone.UpdateMarqueeMyself();
                }
            }

            // With no zone selected, there is no selection position to update.
            if (m_selectedZone == null)
            {
                return;
            }

            m_selectedZone.UpdateZonePositionMyself();
        }

        /// <summary>
        /// Saves the layout after a drag. It turns the star values of the two outer columns and
        /// rows into whole percentages, derives the other zones' edges from them so that the three
        /// zones always sum to 100 on each axis, and writes every zone plus the template ratio to
        /// the database.
        /// </summary>
        private void gridSplitter_Type3_3or4_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            string sizeRatio = null;

            // The branch comes from m_currentScreen.SubType, not from the splitter itself, so
            // SubType must match the subtype last passed to BuildLayoutType3_3or4.
            switch (m_currentScreen.SubType)
            {
                case 3:
                    #region case 3 33
                    ColumnDefinition columnA = m_currentGrid.ColumnDefinitions[0];
                    ColumnDefinition columnB = m_currentGrid.ColumnDefinitions[2];
                    RowDefinition rowA = m_currentGrid.RowDefinitions[0];
                    RowDefinition rowC = m_currentGrid.RowDefinitions[2];

                    ZonePreviewer zoneA = m_zoneList[0];
                    // A's share is its column's star value divided by the sum of both star
                    // columns. For example, 1.2 and 0.8 give 1.2*100/2.0 = 60. Convert.ToInt32
                    // rounds halves to even, so 62.5 becomes 62. If both star values are 0, the
                    // quotient is NaN and Convert.ToInt32 throws.
                    zoneA.Width_PT = Convert.ToInt32(columnA.Width.Value * 100.0 / (columnA.Width.Value + columnB.Width.Value));
                    zoneA.Height_PT = Convert.ToInt32(rowA.Height.Value * 100.0 / (rowA.Height.Value + rowC.Height.Value));

                    // UpdateZone takes the zone ID followed by left, top, width and height, all
                    // passed as strings. A's left and top are written back unchanged.
                    DSLiteDatabaseAPI.UpdateZone(zoneA.ID, zoneA.Left_PT.ToString(), zoneA.Top_PT.ToString(), zoneA.Width_PT.ToString(), zoneA.Height_PT.ToString());

                    ZonePreviewer zoneB = m_zoneList[1];
                    // B starts where A ends and takes the rest of the width: with A at 60, B gets
                    // left 60 and width 40. B shares A's row, so it copies A's height, and its top
                    // is left as it was.
                    zoneB.Left_PT = zoneA.Width_PT;
                    zoneB.Width_PT = 100 - zoneA.Width_PT;
                    zoneB.Height_PT = zoneA.Height_PT;
                    DSLiteDatabaseAPI.UpdateZone(zoneB.ID, zoneB.Left_PT.ToString(), zoneB.Top_PT.ToString(), zoneB.Width_PT.ToString(), zoneB.Height_PT.ToString());

                    ZonePreviewer zoneC = m_zoneList[2];
                    // C starts below A and fills the remaining height. Its left and width are not
                    // changed here.
                    zoneC.Top_PT = zoneA.Height_PT;
                    zoneC.Height_PT = 100 - zoneC.Top_PT;
                    DSLiteDatabaseAPI.UpdateZone(zoneC.ID, zoneC.Left_PT.ToString(), zoneC.Top_PT.ToString(), zoneC.Width_PT.ToString(), zoneC.Height_PT.ToString());

                    // The format is "Aheight:Awidth,Bwidth;Cheight". For example, A = 60 by 55
                    // gives "60:55,45;40", saved under the template key "33".
                    sizeRatio = string.Format("{0}:{1},{2};{3}", zoneA.Height_PT, zoneA.Width_PT, zoneB.Width_PT, zoneC.Height_PT);
                    DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "33", sizeRatio);
                    #endregion
                    break;
                case 4:
                    #region case 3 34
                    ColumnDefinition columnB2 = m_currentGrid.ColumnDefinitions[0];
                    ColumnDefinition columnC2 = m_currentGrid.ColumnDefinitions[2];
                    RowDefinition rowA2 = m_currentGrid.RowDefinitions[0];
                    RowDefinition rowC2 = m_currentGrid.RowDefinitions[2];

                    ZonePreviewer zoneA2 = m_zoneList[0];
                    // In subtype 4, only A's height comes from the rows. A's left, top and width
                    // are saved as they are.
                    zoneA2.Height_PT = Convert.ToInt32(rowA2.Height.Value * 100.0 / (rowA2.Height.Value + rowC2.Height.Value));
                    DSLiteDatabaseAPI.UpdateZone(zoneA2.ID, zoneA2.Left_PT.ToString(), zoneA2.Top_PT.ToString(), zoneA2.Width_PT.ToString(), zoneA2.Height_PT.ToString());

                    ZonePreviewer zoneB2 = m_zoneList[1];
                    zoneB2.Top_PT = zoneA2.Height_PT;
                    // B takes the remaining height below A, and its width comes from the first and
                    // third column star values. For example, 0.5 and 1.5 give 25.
                    zoneB2.Width_PT = Convert.ToInt32(columnB2.Width.Value * 100.0 / (columnB2.Width.Value + columnC2.Width.Value));
                    zoneB2.Height_PT = 100 - zoneA2.Height_PT;
                    DSLiteDatabaseAPI.UpdateZone(zoneB2.ID, zoneB2.Left_PT.ToString(), zoneB2.Top_PT.ToString(), zoneB2.Width_PT.ToString(), zoneB2.Height_PT.ToString());

                    ZonePreviewer zoneC2 = m_zoneList[2];
                    // C starts at B's right edge and fills the rest of the width and height. With
                    // B at 25, C gets left 25 and width 75.
                    zoneC2.Left_PT = zoneB2.Width_PT;
                    zoneC2.Width_PT = 100 - zoneC2.Left_PT;
                    zoneC2.Top_PT = zoneA2.Height_PT;
                    zoneC2.Height_PT = 100 - zoneC2.Top_PT;
                    DSLiteDatabaseAPI.UpdateZone(zoneC2.ID, zoneC2.Left_PT.ToString(), zoneC2.Top_PT.ToString(), zoneC2.Width_PT.ToString(), zoneC2.Height_PT.ToString());

                    // The format is "Aheight;Bheight:Bwidth,Cwidth". For example, A at 30 and B at
                    // 25 gives "30;70:25,75", saved under the key "34".
                    sizeRatio = zoneA2.Height_PT.ToString() + ";" + zoneB2.Height_PT.ToString() + ":" + zoneB2.Width_PT + "," + zoneC2.Width_PT;
                    DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "34", sizeRatio);
                    #endregion
                    break;

                default:
                    break;
            }

            // Marquees are refreshed only after the new percentages and database values are in
            // place.
            for (int i = 0; i < m_zoneList.Count; i++)
            {
                ZonePreviewer zone = m_zoneList[i];

                if (zone != null)
                {
                    zone.UpdateMarqueeMyself();
                }
            }

            // Because of this early return, UpdateAllZoneMarqueeLength runs only when a zone is
            // selected.
            if (m_selectedZone == null)
            {
                return;
            }

            m_selectedZone.UpdateZonePositionMyself();
            UpdateAllZoneMarqueeLength();
        }


        /// <summary>
        /// Switches the current screen to subtype 5 or 6 of layout type 3. It first reshapes the
        /// zones from the saved template and then rebuilds the grid. Any exception is only logged,
        /// so the on-screen layout may be left partly switched.
        /// </summary>
        private void SwitchToLayoutType3_5or6(int subType)
        {
            try
            {
                // These two fields must be set before ArrangeLayoutType3_5or6, because it builds
                // the template key from m_currentScreen rather than from its parameter. They are
                // not restored if a later step throws.
                m_currentScreen.LayoutType = 3;
                m_currentScreen.SubType = subType;

                ArrangeLayoutType3_5or6(subType);
                BuildLayoutType3_5or6(subType);

                if (m_selectedZone != null)
                {
                    // The selected zone's name is passed on so the splitters and arrows can be
                    // updated for the selection in the new layout.
                    UpdateSplitterWithArrow(m_selectedZone.ZoneName);
                }

                // Marquee lengths are recalculated only when the screen's data has already been
                // loaded.
                if (m_currentScreen.IsDataLoaded)
                {
                    UpdateAllZoneMarqueeLength();
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, and only if a logger exists; otherwise the
                // failure is silently dropped.
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [SwitchToLayoutType3_5or6] {0}", exception.Message));
                }
            }
        }

        /// <summary>
        /// Loads the template ratio for the current type and subtype, parses four whole-number
        /// percentages from it, saves the screen's layout, and then changes, adds or deletes zones
        /// so that exactly three remain, positioned from those numbers.
        /// </summary>
        private void ArrangeLayoutType3_5or6(int subType)
        {
            // The key joins type and subtype with no separator. For example, type 3 and subtype 5
            // give "35".
            string templateTypeAndSubtype = string.Format("{0}{1}", m_currentScreen.LayoutType, m_currentScreen.SubType);
            string templateSizeRatio = null;

            DSLiteDatabaseAPI.GetTemplate(m_currentScreen.ID, templateTypeAndSubtype, ref templateSizeRatio);

            if (subType == 5)
            {
                #region sub:5
                // Subtype 5 expects a string like "20;80:70,30": the part before ';' gives
                // firstOffset 20, and the part after it gives secondOffset 80, then 70 and 30 from
                // after ':'. The starting values are always overwritten. A null or malformed ratio
                // throws, which the caller catches.
                string[] positions = templateSizeRatio.Split(';');
                int firstOffset = 20;
                int secondOffset = 80;
                int firstCentimeter = 80;
                int secondCentimeter = 20;

                string[] info_1 = positions[0].Split(':');
                firstOffset = Convert.ToInt32(info_1[0]);

                string[] info_2 = positions[1].Split(':');
                secondOffset = Convert.ToInt32(info_2[0]);

                string[] info_3 = info_2[1].Split(',');
                firstCentimeter = Convert.ToInt32(info_3[0]);
                secondCentimeter = Convert.ToInt32(info_3[1]);

                // The new layout is saved only after the ratio has been parsed without error, so a
                // parse failure leaves the stored layout as it was.
                DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, m_currentScreen.LayoutType.ToString(), m_currentScreen.SubType.ToString());

                // Zones are reused by index where they exist and added where they are missing. The
                // else branch covers any count below 3 other than 1. With the example ratio, A
                // gets (0, 0, 20, 100), B gets (20, 0, 80, 70) and C gets (20, 70, 80, 30).
                if (m_zoneList.Count < 3)
                {
                    if (m_zoneList.Count == 1)
                    {
                        ChangeZone(0, "A", 0, 0, firstOffset, 100);
                        AddZone("B", firstOffset, 0, secondOffset, firstCentimeter);
                        AddZone("C", firstOffset, firstCentimeter, secondOffset, secondCentimeter);
                    }
                    else
                    {
                        ChangeZone(0, "A", 0, 0, firstOffset, 100);
                        ChangeZone(1, "B", firstOffset, 0, secondOffset, firstCentimeter);
                        AddZone("C", firstOffset, firstCentimeter, secondOffset, secondCentimeter);
                    }
                }
                else if (m_zoneList.Count == 3)
                {
                    ChangeZone(0, "A", 0, 0, firstOffset, 100);
                    ChangeZone(1, "B", firstOffset, 0, secondOffset, firstCentimeter);
                    ChangeZone(2, "C", firstOffset, firstCentimeter, secondOffset, secondCentimeter);
                }
                else if (m_zoneList.Count > 3)
                {
                    // Zones beyond the third are passed to DeleteZone by ID, skipping null
                    // entries, before they are trimmed from the list.
                    for (int i = 3; i < m_zoneList.Count; i++)
                    {
                        ZonePreviewer zone = m_zoneList[i];

                        if (zone != null)
                        {
                            DeleteZone(zone.ID);
                        }
                    }

                    // Cuts m_zoneList down to exactly three entries, whatever DeleteZone did to
                    // it.
                    m_zoneList.RemoveRange(3, m_zoneList.Count - 3);

                    ChangeZone(0, "A", 0, 0, firstOffset, 100);
                    ChangeZone(1, "B", firstOffset, 0, secondOffset, firstCentimeter);
                    ChangeZone(2, "C", firstOffset, firstCentimeter, secondOffset, secondCentimeter);
                }

                #endregion
            }
            else if (subType == 6)
            {
                #region sub:6
                // Subtype 6 expects a string like "80:30,70;20": firstOffset 80, secondOffset 30
                // and firstCentimeter 70 come from the first part, and secondCentimeter 20 from
                // the second. A null or malformed ratio throws here as well.
                string[] positions = templateSizeRatio.Split(';');
                int firstOffset = 80;
                int secondOffset = 20;
                int firstCentimeter = 80;
                int secondCentimeter = 20;

                string[] info_1 = positions[0].Split(':');
                firstOffset = Convert.ToInt32(info_1[0]);

                string[] info_2 = info_1[1].Split(',');
                secondOffset = Convert.ToInt32(info_2[0]);
                firstCentimeter = Convert.ToInt32(info_2[1]);

                string[] info_3 = positions[1].Split(':');
                secondCentimeter = Convert.ToInt32(info_3[0]);

                DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, m_currentScreen.LayoutType.ToString(), m_currentScreen.SubType.ToString());

                if (m_zoneList.Count < 3)
                {
                    if (m_zoneList.Count == 1)
                    {
                        // With the example ratio, A gets (0, 0, 80, 30), B gets (0, 30, 80, 70)
                        // and C gets (80, 0, 20, 100). The same numbers are used in the
                        // equal-count and larger-count branches below.
                        ChangeZone(0, "A", 0, 0, firstOffset, secondOffset);
                        AddZone("B", 0, secondOffset, firstOffset, firstCentimeter);
                        AddZone("C", firstOffset, 0, secondCentimeter, 100);
                    }
                    else
                    {
                        ChangeZone(0, "A", 0, 0, firstOffset, secondOffset);
                        ChangeZone(1, "B", 0, secondOffset, firstOffset, firstCentimeter);
                        AddZone("C", firstOffset, 0, secondCentimeter, 100);
                    }
                }
                else if (m_zoneList.Count == 3)
                {
                    ChangeZone(0, "A", 0, 0, firstOffset, secondOffset);
                    ChangeZone(1, "B", 0, secondOffset, firstOffset, firstCentimeter);
                    ChangeZone(2, "C", firstOffset, 0, secondCentimeter, 100);
                }
                else if (m_zoneList.Count > 3)
                {
                    for (int i = 3; i < m_zoneList.Count; i++)
                    {
                        ZonePreviewer zone = m_zoneList[i];

                        if (zone != null)
                        {
                            DeleteZone(zone.ID);
                        }
                    }

                    m_zoneList.RemoveRange(3, m_zoneList.Count - 3);

                    ChangeZone(0, "A", 0, 0, firstOffset, secondOffset);
                    ChangeZone(1, "B", 0, secondOffset, firstOffset, firstCentimeter);
                    ChangeZone(2, "C", firstOffset, 0, secondCentimeter, 100);
                }

                #endregion
            }
        }
    }
    //[############] [Type3] ( End ) [############]
}
