/*
 * Arranges, builds and saves three-zone screen layouts of layout type 3 on a WPF page. Sub type 1
 * splits the screen into three columns and sub type 2 into three rows, while sub types 3 and 4
 * pair one full-width zone with a row of two. Each Arrange method reads saved whole percentages
 * from the SQLite template stored under a key made from layout type and sub type (for example
 * "31"), falls back to defaults, and brings m_zoneList to three zones. BuildLayoutType3_1or2 turns
 * the zones' percentages into star-sized grid columns or rows split by 3-pixel GridSplitters. The
 * drag-completed handler converts the dragged sizes back into percentages and writes them to the
 * zones and to the same template key, so the next arrange restores them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;    //2021-09-27 for Path

namespace DS_Lite_WPF {
    /// <summary>
    /// Interaction logic for ScreenPage.xaml
    /// </summary>
    public partial class ScreenPage : Page {
        /// <summary>
        /// Places zones A, B and C for sub type 1 (side-by-side columns) or 2 (stacked rows) and
        /// saves the layout choice. The template key comes from m_currentScreen, not from subType,
        /// so the screen's LayoutType and SubType must already hold the new values. For example, 3
        /// and 1 give "31", which is the key the drag-completed handler writes.
        /// </summary>
        private void ArrangeLayoutType3_1or2(int subType)
        {
            //取得現在update所需的height資訊
            string boundary = string.Format("{0}{1}", m_currentScreen.LayoutType, m_currentScreen.SubType);
            string Template_type3_1or2_boundary = null;
            // When the string comes back null or empty, the default thirds below stay in force.
            SQLite.DSLiteDatabaseAPI.GetTemplate(m_currentScreen.ID, boundary, ref Template_type3_1or2_boundary);

            // The defaults add up to 100 (33 + 34 + 33), so C's span ends exactly at the far edge.
            int widthPercentage_A = 33;
            int widthPercentage_B = 34;
            int widthPercentage_C = 33;
            if (!string.IsNullOrEmpty(Template_type3_1or2_boundary))
            {
                // The template holds three semicolon-separated whole percentages, A;B;C. For
                // example, "25;50;25" in sub type 1 puts A at 0 with width 25, B at 25 with width
                // 50 and C at 75 with width 25. A template with fewer than three parts throws
                // IndexOutOfRangeException, and a non-numeric part throws FormatException; this
                // method catches neither.
                string[] tmp = Template_type3_1or2_boundary.Split(';');
                widthPercentage_A = Convert.ToInt32(tmp[0]);
                widthPercentage_B = Convert.ToInt32(tmp[1]);
                widthPercentage_C = Convert.ToInt32(tmp[2]);
            }

            // The layout type and sub type are saved before any zone is touched, so the stored
            // layout changes even when the switch below matches no case.
            SQLite.DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, m_currentScreen.LayoutType.ToString(), m_currentScreen.SubType.ToString());
            // With fewer than three zones, the existing entries are reused by index through
            // ChangeZone and only the missing ones are created with AddZone.
            if (m_zoneList.Count < 3)
            {
                if (m_zoneList.Count == 1)
                {
                    switch (subType)
                    {
                        case 1:

                            // Columns: the four numbers follow the left, top, width, height order
                            // seen in the UpdateZone calls of the drag handler. Each zone takes
                            // the full height (100) and starts where the previous one ends, so C
                            // starts at A + B, for example 33 + 34 = 67.
                            ChangeZone(0, "A", 0, 0, widthPercentage_A, 100);
                            AddZone("B", widthPercentage_A, 0, widthPercentage_B, 100);
                            AddZone("C", widthPercentage_A + widthPercentage_B, 0, widthPercentage_C, 100);

                            break;
                        case 2:
                            // Rows: the same three percentages become heights, each zone spans the
                            // full width and starts below the previous one.
                            ChangeZone(0, "A", 0, 0, 100, widthPercentage_A);
                            AddZone("B", 0, widthPercentage_A, 100, widthPercentage_B);
                            AddZone("C", 0, widthPercentage_A + widthPercentage_B, 100, widthPercentage_C);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // This branch is reached by any count below three other than one, and it
                    // reuses indices 0 and 1, so it expects two zones; only C is added.
                    switch (subType)
                    {
                        case 1:

                            ChangeZone(0, "A", 0, 0, widthPercentage_A, 100);
                            ChangeZone(1, "B", widthPercentage_A, 0, widthPercentage_B, 100);
                            AddZone("C", widthPercentage_A + widthPercentage_B, 0, widthPercentage_C, 100);
                            break;
                        case 2:
                            ChangeZone(0, "A", 0, 0, 100, widthPercentage_A);
                            ChangeZone(1, "B", 0, widthPercentage_A, 100, widthPercentage_B);
                            AddZone("C", 0, widthPercentage_A + widthPercentage_B, 100, widthPercentage_C);
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (m_zoneList.Count == 3)
            {
                // All three zones already exist, so only their names and spans change and nothing
                // is added or removed.
                switch (subType)
                {
                    case 1:

                        ChangeZone(0, "A", 0, 0, widthPercentage_A, 100);
                        ChangeZone(1, "B", widthPercentage_A, 0, widthPercentage_B, 100);
                        ChangeZone(2, "C", widthPercentage_A + widthPercentage_B, 0, widthPercentage_C, 100);
                        break;
                    case 2:
                        ChangeZone(0, "A", 0, 0, 100, widthPercentage_A);
                        ChangeZone(1, "B", 0, widthPercentage_A, 100, widthPercentage_B);
                        ChangeZone(2, "C", 0, widthPercentage_A + widthPercentage_B, 100, widthPercentage_C);
                        break;
                    default:
                        break;
                }
            }
            else if (m_zoneList.Count > 3)
            {
                //先刪除後增加
                for (int index = 3; index < m_zoneList.Count; index++)
                {
                    // Zones past the third are deleted through DeleteZone while the list is still
                    // intact, and only then cut from m_zoneList, because removing inside the loop
                    // would shift indices and skip entries.
                    ZonePreviewer zoneTmp = m_zoneList[index];
                    if (zoneTmp != null)
                    {
                        DeleteZone(zoneTmp.ID);
                    }
                }
                // This leaves exactly indices 0 to 2. For example, five zones give RemoveRange(3,
                // 2), which drops indices 3 and 4.
                m_zoneList.RemoveRange(3, m_zoneList.Count - 3);
                switch (subType)
                {
                    case 1:

                        ChangeZone(0, "A", 0, 0, widthPercentage_A, 100);
                        ChangeZone(1, "B", widthPercentage_A, 0, widthPercentage_B, 100);
                        ChangeZone(2, "C", widthPercentage_A + widthPercentage_B, 0, widthPercentage_C, 100);
                        break;
                    case 2:
                        ChangeZone(0, "A", 0, 0, 100, widthPercentage_A);
                        ChangeZone(1, "B", 0, widthPercentage_A, 100, widthPercentage_B);
                        ChangeZone(2, "C", 0, widthPercentage_A + widthPercentage_B, 100, widthPercentage_C);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 240315, for type 3 area
        /// </summary>
        private void BuildLayoutType3_1or2(int subType)
        {
            // Rebuilds the grid from scratch out of the three zones' stored percentages, so
            // m_zoneList must hold at least three zones, as ArrangeLayoutType3_1or2 leaves it for
            // sub types 1 and 2. Children are cleared first because the same zone controls are
            // added again below, and WPF refuses to add an element that is already a child of a
            // panel.
            m_currentGrid.Children.Clear();
            m_currentGrid.RowDefinitions.Clear();
            m_currentGrid.ColumnDefinitions.Clear();

            //2021-09-20 ADD for re-build splitter related
            m_splitterSetList.Clear();
            // Both lists are refilled below with splitter and arrow sets paired by name, so
            // entries from the previous layout must not survive.
            m_arrowSetList.Clear();

            #region ZONE
            //zone z0 should rebuild everytime because we have no media yet
            ZonePreviewer zp0 = m_zoneList[0];
            // The names are reset per index, so the position in m_zoneList decides which zone
            // becomes A, B or C.
            zp0.ZoneName = "A";
            // NaN is WPF's Auto size: each zone stretches to its grid cell instead of keeping a
            // fixed size from an earlier layout.
            zp0.Width = Double.NaN;
            zp0.Height = Double.NaN;
            ZonePreviewer zp1 = m_zoneList[1];
            zp1.ZoneName = "B";
            zp1.Width = Double.NaN;
            zp1.Height = Double.NaN;
            ZonePreviewer zp2 = m_zoneList[2];
            zp2.ZoneName = "C";
            zp2.Width = Double.NaN;
            zp2.Height = Double.NaN;
            #endregion
            //main splitter
            GridSplitter splitter0 = new GridSplitter();
            //first the choice is based on Mouse.Capture dragging events
            splitter0.Background = Brushes.Red;
            // A null FocusVisualStyle hides the keyboard-focus outline. Stretch on both axes makes
            // the splitter fill its 3-pixel track.
            splitter0.FocusVisualStyle = null;
            splitter0.VerticalAlignment = VerticalAlignment.Stretch;
            splitter0.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Both splitters share the same two handlers, so the handlers never check which
            // splitter moved and instead recompute all three zones.
            splitter0.DragDelta += new DragDeltaEventHandler(gridSplitter_Type3_1or2_DragDelta); //drag running
            splitter0.DragCompleted += new DragCompletedEventHandler(gridSplitter_Type3_1or2_DragCompleted); //drag finished

            GridSplitter splitter1 = new GridSplitter();
            //first the choice is based on Mouse.Capture dragging events
            splitter1.Background = Brushes.Red;
            splitter1.FocusVisualStyle = null;
            splitter1.VerticalAlignment = VerticalAlignment.Stretch;
            splitter1.HorizontalAlignment = HorizontalAlignment.Stretch;
            splitter1.DragDelta += new DragDeltaEventHandler(gridSplitter_Type3_1or2_DragDelta); //drag running
            splitter1.DragCompleted += new DragCompletedEventHandler(gridSplitter_Type3_1or2_DragCompleted); //drag finished

            //arrow in splitter
            switch (subType)
            {
                // Five columns: zone, 3-pixel splitter, zone, splitter, zone. Width_PT values act
                // as star weights, so 25, 50 and 25 split the space left after the 6 splitter
                // pixels in a 1:2:1 ratio. The drag handler reads the zone columns back at indices
                // 0, 2 and 4.
                case 1:
                    #region Part 1
                    ColumnDefinition col0 = new ColumnDefinition();
                    col0.Width = new GridLength(zp0.Width_PT, GridUnitType.Star);
                    ColumnDefinition col_splitter0 = new ColumnDefinition();
                    col_splitter0.Width = new GridLength(3, GridUnitType.Pixel);
                    ColumnDefinition col1 = new ColumnDefinition();
                    col1.Width = new GridLength(zp1.Width_PT, GridUnitType.Star);
                    ColumnDefinition col_splitter1 = new ColumnDefinition();
                    col_splitter1.Width = new GridLength(3, GridUnitType.Pixel);
                    ColumnDefinition col2 = new ColumnDefinition();
                    col2.Width = new GridLength(zp2.Width_PT, GridUnitType.Star);

                    m_currentGrid.ColumnDefinitions.Add(col0);
                    m_currentGrid.ColumnDefinitions.Add(col_splitter0);
                    m_currentGrid.ColumnDefinitions.Add(col1);
                    m_currentGrid.ColumnDefinitions.Add(col_splitter1);
                    m_currentGrid.ColumnDefinitions.Add(col2);

                    Grid.SetRow(zp0, 0);
                    Grid.SetColumn(zp0, 0);
                    // Each zone also spans the neighbouring splitter column or columns: A covers
                    // 0-1, B covers 1-3 and C covers 3-4. The splitters therefore lie over zone
                    // edges instead of leaving bare gaps.
                    Grid.SetColumnSpan(zp0, 2);

                    m_currentGrid.Children.Add(zp0);

                    #region this part is for both arrow and controlled splitter's visibility
                    // The right arrow sits in A's column and the left arrow in B's column, one on
                    // each side of the first splitter, and together they form the set named
                    // "31_left".
                    Path arrowR_Left0 = GetArrow("right");
                    Grid.SetRow(arrowR_Left0, 0);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowR_Left0, 0);
                    m_currentGrid.Children.Add(arrowR_Left0);

                    Grid.SetRow(zp1, 0);
                    Grid.SetColumn(zp1, 1);
                    Grid.SetColumnSpan(zp1, 3);

                    m_currentGrid.Children.Add(zp1);

                    Path arrowL_Left0 = GetArrow("left");
                    Grid.SetRow(arrowL_Left0, 0);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowL_Left0, 2);
                    m_currentGrid.Children.Add(arrowL_Left0);

                    ArrowSet arrowSet0 = new ArrowSet();       //重要，和splitter要一致!!
                    arrowSet0.Name = "31_left";
                    arrowSet0.Right = arrowR_Left0;
                    arrowSet0.Left = arrowL_Left0;
                    arrowSet0.SetZIndex(75);   //arrow 浮在內容物之上，搶滑鼠反應，比75低搶不到
                    m_arrowSetList.Add(arrowSet0);

                    // The second pair straddles the other splitter, with the right arrow in B's
                    // column 2 and the left arrow in C's column 4.
                    Path arrowR_Left1 = GetArrow("right");
                    Grid.SetRow(arrowR_Left1, 0);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowR_Left1, 2);
                    m_currentGrid.Children.Add(arrowR_Left1);

                    Grid.SetRow(zp2, 0);
                    Grid.SetColumn(zp2, 3);
                    Grid.SetColumnSpan(zp2, 2);

                    m_currentGrid.Children.Add(zp2);

                    Path arrowL_Left1 = GetArrow("left");
                    Grid.SetRow(arrowL_Left1, 0);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowL_Left1, 4);
                    m_currentGrid.Children.Add(arrowL_Left1);

                    ArrowSet arrowSet1 = new ArrowSet();       //重要，和splitter要一致!!
                    arrowSet1.Name = "31_right";
                    arrowSet1.Right = arrowR_Left1;
                    arrowSet1.Left = arrowL_Left1;
                    arrowSet1.SetZIndex(75);   //arrow 浮在內容物之上，搶滑鼠反應，比75低搶不到
                    m_arrowSetList.Add(arrowSet1);
                    #endregion

                    GridSplitterSet gridSplitterSet31_0 = new GridSplitterSet();
                    gridSplitterSet31_0.Name = "31_left";          //重要，和arrowset要一致!!
                    gridSplitterSet31_0.Splitter = splitter0;
                    // The third argument matches the splitter's column, 1 here and 3 for the right
                    // splitter below; in sub type 2 the splitters use rows 1 and 3 in the first
                    // position instead.
                    gridSplitterSet31_0.Set(0, 1, 1, 1);
                    gridSplitterSet31_0.SetZIndex(50);
                    m_currentGrid.Children.Add(splitter0);
                    m_splitterSetList.Add(gridSplitterSet31_0);

                    GridSplitterSet gridSplitterSet31_1 = new GridSplitterSet();
                    gridSplitterSet31_1.Name = "31_right";          //重要，和arrowset要一致!!
                    gridSplitterSet31_1.Splitter = splitter1;
                    gridSplitterSet31_1.Set(0, 1, 3, 1);
                    gridSplitterSet31_1.SetZIndex(50);
                    m_currentGrid.Children.Add(splitter1);
                    m_splitterSetList.Add(gridSplitterSet31_1);
                    #endregion
                    break;
                case 2:
                    #region Part 2
                    // The same pattern turned on its side: five rows with star heights from
                    // Height_PT and 3-pixel splitter rows at 1 and 3. The drag handler reads the
                    // zone rows back at indices 0, 2 and 4.
                    RowDefinition row0 = new RowDefinition();
                    row0.Height = new GridLength(zp0.Height_PT, GridUnitType.Star);
                    RowDefinition row_splitter0 = new RowDefinition();
                    row_splitter0.Height = new GridLength(3, GridUnitType.Pixel);
                    RowDefinition row1 = new RowDefinition();
                    row1.Height = new GridLength(zp1.Height_PT, GridUnitType.Star);
                    RowDefinition row_splitter1 = new RowDefinition();
                    row_splitter1.Height = new GridLength(3, GridUnitType.Pixel);
                    RowDefinition row2 = new RowDefinition();
                    row2.Height = new GridLength(zp2.Height_PT, GridUnitType.Star);

                    m_currentGrid.RowDefinitions.Add(row0);
                    m_currentGrid.RowDefinitions.Add(row_splitter0);
                    m_currentGrid.RowDefinitions.Add(row1);
                    m_currentGrid.RowDefinitions.Add(row_splitter1);
                    m_currentGrid.RowDefinitions.Add(row2);

                    Grid.SetRow(zp0, 0);
                    Grid.SetColumn(zp0, 0);
                    Grid.SetRowSpan(zp0, 2);

                    m_currentGrid.Children.Add(zp0);

                    #region this part is for both arrow and controlled splitter's visibility
                    // The arrow variables keep the R/L naming of sub type 1, but here they point
                    // down ("bottom") and up ("top") and are stored as the set's Bottom and Top.
                    Path arrowR_Top0 = GetArrow("bottom");
                    Grid.SetRow(arrowR_Top0, 0);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowR_Top0, 0);
                    m_currentGrid.Children.Add(arrowR_Top0);

                    Grid.SetRow(zp1, 1);
                    Grid.SetColumn(zp1, 0);
                    // B covers rows 1-3, so it lies under both splitter rows, while A covers 0-1
                    // and C covers 3-4.
                    Grid.SetRowSpan(zp1, 3);

                    m_currentGrid.Children.Add(zp1);

                    Path arrowL_Top0 = GetArrow("top");
                    // The up arrow goes into row 2, B's own row, just below splitter row 1.
                    Grid.SetRow(arrowL_Top0, 2);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowL_Top0, 0);
                    m_currentGrid.Children.Add(arrowL_Top0);

                    ArrowSet arrowSet32_0 = new ArrowSet();       //重要，和splitter要一致!!
                    arrowSet32_0.Name = "32_top";
                    arrowSet32_0.Bottom = arrowR_Top0;
                    arrowSet32_0.Top = arrowL_Top0;
                    arrowSet32_0.SetZIndex(75);   //arrow 浮在內容物之上，搶滑鼠反應，比75低搶不到
                    m_arrowSetList.Add(arrowSet32_0);

                    Grid.SetRow(zp2, 3);
                    Grid.SetColumn(zp2, 0);
                    Grid.SetRowSpan(zp2, 2);

                    m_currentGrid.Children.Add(zp2);

                    Path arrowR_Top1 = GetArrow("bottom");
                    // The second pair straddles splitter row 3, with the down arrow in B's row 2
                    // and the up arrow in C's row 4.
                    Grid.SetRow(arrowR_Top1, 2);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowR_Top1, 0);
                    m_currentGrid.Children.Add(arrowR_Top1);

                    Path arrowL_Top1 = GetArrow("top");
                    Grid.SetRow(arrowL_Top1, 4);    //如要放置textBlock，需要將row及column大小區隔開來 以利定位
                    Grid.SetColumn(arrowL_Top1, 0);
                    m_currentGrid.Children.Add(arrowL_Top1);

                    ArrowSet arrowSet32_1 = new ArrowSet();       //重要，和splitter要一致!!
                    arrowSet32_1.Name = "32_bottom";
                    arrowSet32_1.Bottom = arrowR_Top1;
                    arrowSet32_1.Top = arrowL_Top1;
                    arrowSet32_1.SetZIndex(75);   //arrow 浮在內容物之上，搶滑鼠反應，比75低搶不到
                    m_arrowSetList.Add(arrowSet32_1);
                    #endregion

                    GridSplitterSet gridSplitterSet32_0 = new GridSplitterSet();
                    gridSplitterSet32_0.Name = "32_top";          //重要，和arrowset要一致!!
                    gridSplitterSet32_0.Splitter = splitter0;
                    gridSplitterSet32_0.Set(1, 1, 0, 1);
                    gridSplitterSet32_0.SetZIndex(50);
                    m_currentGrid.Children.Add(splitter0);
                    m_splitterSetList.Add(gridSplitterSet32_0);

                    GridSplitterSet gridSplitterSet32_1 = new GridSplitterSet();
                    gridSplitterSet32_1.Name = "32_bottom";          //重要，和arrowset要一致!!
                    gridSplitterSet32_1.Splitter = splitter1;
                    gridSplitterSet32_1.Set(3, 1, 0, 1);
                    gridSplitterSet32_1.SetZIndex(50);
                    m_currentGrid.Children.Add(splitter1);
                    m_splitterSetList.Add(gridSplitterSet32_1);
                    #endregion
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Raised over and over while either splitter is dragged. It only calls the per-zone update
        /// methods and writes nothing to the database, which is left to the DragCompleted handler.
        /// </summary>
        private void gridSplitter_Type3_1or2_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // temporary for showing all  (除能度微調外  調整衝突會自動調整到最大上下序)
            for (int index = 0; index < m_zoneList.Count; index++)
            {
                ZonePreviewer zoneTmp = m_zoneList[index];
                if (zoneTmp != null)
                {
                    zoneTmp.UpdateMarqueeMyself();
                }
            }
            if (m_selectedZone == null)
            {
                return;
            }
            // The selected-zone step runs only when a zone is selected; the per-zone loop above
            // runs regardless.
            m_selectedZone.UpdateZonePositionMyself();
        }
        /// <summary>
        /// Converts the dragged grid sizes back into whole percentages and saves them. For example,
        /// in sub type 1 the star values 200, 400 and 400 give A = 200*100/1000 = 20, B = 40 and C
        /// = 100 - 60 = 40. C is always the remainder, so the three values still sum to 100 when
        /// rounding trims A and B; equal thirds, for instance, give 33, 33 and 34.
        /// </summary>
        private void gridSplitter_Type3_1or2_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            //2021-10-15 for recode percentage
            string Template_type3_1or2_boundary = null;
            // The branch follows the screen's stored SubType, not the sender. Any other value
            // saves nothing, but the refresh below still runs.
            switch (m_currentScreen.SubType)
            {
                case 1:
                    ColumnDefinition col0 = m_currentGrid.ColumnDefinitions[0];
                    ColumnDefinition col1 = m_currentGrid.ColumnDefinitions[2];
                    ColumnDefinition col2 = m_currentGrid.ColumnDefinitions[4];
                    ZonePreviewer zp0 = m_zoneList[0];
                    // Only A's width changes; its Left_PT, Top_PT and Height_PT are written back
                    // unchanged. Convert.ToInt32 rounds halves to even, so 12.5 becomes 12.
                    zp0.Width_PT = Convert.ToInt32((col0.Width.Value * 100) / (col0.Width.Value + col1.Width.Value + col2.Width.Value));
                    SQLite.DSLiteDatabaseAPI.UpdateZone(zp0.ID, zp0.Left_PT.ToString(), zp0.Top_PT.ToString(), zp0.Width_PT.ToString(), zp0.Height_PT.ToString());

                    ZonePreviewer zp1 = m_zoneList[1];
                    // B starts where A ends, which keeps the percentages edge to edge with no gap
                    // or overlap.
                    zp1.Left_PT = zp0.Width_PT;
                    zp1.Width_PT = Convert.ToInt32((col1.Width.Value * 100) / (col0.Width.Value + col1.Width.Value + col2.Width.Value));
                    SQLite.DSLiteDatabaseAPI.UpdateZone(zp1.ID, zp1.Left_PT.ToString(), zp1.Top_PT.ToString(), zp1.Width_PT.ToString(), zp1.Height_PT.ToString());

                    ZonePreviewer zp2 = m_zoneList[2];
                    zp2.Left_PT = zp0.Width_PT + zp1.Width_PT;
                    zp2.Width_PT = 100 - zp2.Left_PT;
                    SQLite.DSLiteDatabaseAPI.UpdateZone(zp2.ID, zp2.Left_PT.ToString(), zp2.Top_PT.ToString(), zp2.Width_PT.ToString(), zp2.Height_PT.ToString());

                    Template_type3_1or2_boundary = zp0.Width_PT.ToString() + ";" + zp1.Width_PT.ToString() + ";" + zp2.Width_PT.ToString();
                    // "31" is the key ArrangeLayoutType3_1or2 builds from layout type 3 and sub
                    // type 1, so the next arrange restores these widths, for example "20;40;40".
                    SQLite.DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "31", Template_type3_1or2_boundary);
                    break;
                case 2:
                    RowDefinition row0 = m_currentGrid.RowDefinitions[0];
                    RowDefinition row1 = m_currentGrid.RowDefinitions[2];
                    RowDefinition row2 = m_currentGrid.RowDefinitions[4];
                    ZonePreviewer zp32_0 = m_zoneList[0];
                    // This mirrors the column case with heights. Only A's height is recomputed,
                    // and B's and C's tops follow from the heights above them.
                    zp32_0.Height_PT = Convert.ToInt32((row0.Height.Value * 100) / (row0.Height.Value + row1.Height.Value + row2.Height.Value));
                    SQLite.DSLiteDatabaseAPI.UpdateZone(zp32_0.ID, zp32_0.Left_PT.ToString(), zp32_0.Top_PT.ToString(), zp32_0.Width_PT.ToString(), zp32_0.Height_PT.ToString());

                    ZonePreviewer zp32_1 = m_zoneList[1];
                    zp32_1.Top_PT = zp32_0.Height_PT;
                    zp32_1.Height_PT = Convert.ToInt32((row1.Height.Value * 100) / (row0.Height.Value + row1.Height.Value + row2.Height.Value));
                    SQLite.DSLiteDatabaseAPI.UpdateZone(zp32_1.ID, zp32_1.Left_PT.ToString(), zp32_1.Top_PT.ToString(), zp32_1.Width_PT.ToString(), zp32_1.Height_PT.ToString());

                    ZonePreviewer zp32_2 = m_zoneList[2];
                    zp32_2.Top_PT = zp32_0.Height_PT + zp32_1.Height_PT;
                    zp32_2.Height_PT = 100 - zp32_2.Top_PT;
                    SQLite.DSLiteDatabaseAPI.UpdateZone(zp32_2.ID, zp32_2.Left_PT.ToString(), zp32_2.Top_PT.ToString(), zp32_2.Width_PT.ToString(), zp32_2.Height_PT.ToString());

                    Template_type3_1or2_boundary = zp32_0.Height_PT.ToString() + ";" + zp32_1.Height_PT.ToString() + ";" + zp32_2.Height_PT.ToString();
                    // The heights are stored under "32" in the same A;B;C form that
                    // ArrangeLayoutType3_1or2 parses for sub type 2.
                    SQLite.DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "32", Template_type3_1or2_boundary);
                    break;
                default:
                    break;
            }

            // temporary for showing all  (除能度微調外  調整衝突會自動調整到最大上下序)
            // #98 240913, change to ARROW or GridSplitter will use different Algo. 
            //用來引領整個ZoneGrid
            for (int index = 0; index < m_zoneList.Count; index++)
            {
                ZonePreviewer zoneTmp = m_zoneList[index];
                if (zoneTmp != null)
                {
                    zoneTmp.UpdateMarqueeMyself();
                }
            }
            // With no selected zone the method returns here, so UpdateAllZoneMarqueeLength below
            // runs only when a zone is selected.
            if (m_selectedZone == null)
            {
                return;
            }
            m_selectedZone.UpdateZonePositionMyself();
            //temporary for showing all
            UpdateAllZoneMarqueeLength();
        }
        /// <summary>
        /// 240315, for type3 _3or4 area
        /// </summary>
        /// <param name="subType">3.leftup,rightdown/4.downleftup,right</param>
        private void SwitchToLayoutType3_3or4(int subType)
        {
            #region TYPE B

            try
            {
                // Both values are set before arranging because ArrangeLayoutType3_3or4 builds its
                // template key from them; for example, 3 and 4 give "34".
                m_currentScreen.LayoutType = 3;
                m_currentScreen.SubType = subType;

                //最好的狀況時找出該情形下的最好比例
                ArrangeLayoutType3_3or4(subType);

                //3種subType也須配合不同ZoneGrid
                BuildLayoutType3_3or4(subType);

                // The selected zone's name is passed on only when a zone is selected.
                if (m_selectedZone != null)
                {
                    UpdateSplitterWithArrow(m_selectedZone.ZoneName);
                }

                // The marquee length update runs only for a screen marked as loaded.
                if (m_currentScreen.IsDataLoaded)
                {
                    UpdateAllZoneMarqueeLength();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends the switch at that point and is logged
                // by message only when a logger is set. Steps already done, such as the new
                // LayoutType and SubType, stay in place.
                if (CurrentLogger != null)
                {
                    CurrentLogger.Append(string.Format("[ScreenPage] [SwitchToLayoutType3_3or4] {0}", ex.Message));
                }
            }
            #endregion
        }

        /// <summary>
        /// Lays out two zones on top and one full-width zone below (sub type 3), or one full-width
        /// zone on top and two zones below (sub type 4). As in the 1-or-2 case, the defaults are
        /// used while no template is saved for the layout.
        /// </summary>
        private void ArrangeLayoutType3_3or4(int subType)
        {
            //取得現在update所需的height資訊
            string boundary = string.Format("{0}{1}", m_currentScreen.LayoutType, m_currentScreen.SubType);
            string Template_type3_3or4_boundary = null;
            // This uses the same key scheme as the 1-or-2 arrange. An empty result keeps the
            // defaults of whichever sub type branch runs.
            SQLite.DSLiteDatabaseAPI.GetTemplate(m_currentScreen.ID, boundary, ref Template_type3_3or4_boundary);
            //將percentage補回來

            #region 03
            if (subType == 3)
            {
                // The sub type 3 format is "height:left,right;bottom", for example "80:80,20;20".
                // The first part holds the top row height and the two top widths, and the second
                // holds the bottom height. Anything after the second colon is not read.
                // These initial values are overwritten by the parsed ones below when a template
                // is saved.
                int heightPercentage = 80;
                int widthPercentage_Left = 80;
                int widthPercentage_Right = 20;
                int bottomPercentage = 20;
                if (!string.IsNullOrEmpty(Template_type3_3or4_boundary))
                {
                    // If the first part has no colon, headPercentagePair[1] is missing and
                    // IndexOutOfRangeException is thrown; a template with no semicolon fails the
                    // same way at percentages0[1], and non-numeric values throw FormatException.
                    // None of these are caught here.
                    string[] percentages0 = Template_type3_3or4_boundary.Split(';');
                    string[] headPercentagePair = percentages0[0].Split(':');
                    heightPercentage = Convert.ToInt32(headPercentagePair[0]);
                    string[] widthPercentages = headPercentagePair[1].Split(',');
                    widthPercentage_Left = Convert.ToInt32(widthPercentages[0]);
                    widthPercentage_Right = Convert.ToInt32(widthPercentages[1]);

                    string[] bottomPercentagePair = percentages0[1].Split(':');
                    bottomPercentage = Convert.ToInt32(bottomPercentagePair[0]);
                }

                // As in the 1-or-2 case, the layout choice is saved before the zones are placed. A
                // subType other than 3 or 4 skips both branches and saves nothing.
                SQLite.DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, m_currentScreen.LayoutType.ToString(), m_currentScreen.SubType.ToString());
                if (m_zoneList.Count < 3)
                {
                    if (m_zoneList.Count == 1)
                    {
                        // A and B share the top row of height heightPercentage, with B starting
                        // where A's width ends. C starts at that height and spans the full width;
                        // with the defaults, C runs from 80 down for 20.
                        ChangeZone(0, "A", 0, 0, widthPercentage_Left, heightPercentage);
                        AddZone("B", widthPercentage_Left, 0, widthPercentage_Right, heightPercentage);
                        AddZone("C", 0, heightPercentage, 100, bottomPercentage);
                    }
                    else
                    {
                        // Two zones (or any count below three other than one) reuse indices 0 and
                        // 1 as A and B, and only C is created.
                        ChangeZone(0, "A", 0, 0, widthPercentage_Left, heightPercentage);
                        ChangeZone(1, "B", widthPercentage_Left, 0, widthPercentage_Right, heightPercentage);
                        AddZone("C", 0, heightPercentage, 100, bottomPercentage);
                    }
                }
                else if (m_zoneList.Count == 3)
                {
                    ChangeZone(0, "A", 0, 0, widthPercentage_Left, heightPercentage);
                    ChangeZone(1, "B", widthPercentage_Left, 0, widthPercentage_Right, heightPercentage);
                    ChangeZone(2, "C", 0, heightPercentage, 100, bottomPercentage);
                }
                else if (m_zoneList.Count > 3)
                {
                    //先刪除後增加
                    for (int index = 3; index < m_zoneList.Count; index++)
                    {
                        // This uses the same delete-then-trim order as the 1-or-2 arrange, so
                        // indices stay stable while the loop deletes zones 3 and up.
                        ZonePreviewer zoneTmp = m_zoneList[index];
                        if (zoneTmp != null)
                        {
                            DeleteZone(zoneTmp.ID);
                        }
                    }
                    m_zoneList.RemoveRange(3, m_zoneList.Count - 3);
                    ChangeZone(0, "A", 0, 0, widthPercentage_Left, heightPercentage);
                    ChangeZone(1, "B", widthPercentage_Left, 0, widthPercentage_Right, heightPercentage);
                    ChangeZone(2, "C", 0, heightPercentage, 100, bottomPercentage);
                }
            }
            #endregion
            #region 04
            else if (subType == 4)
            {
                // Sub type 4 mirrors sub type 3, and its template reads "top;bottom:left,right".
                // For example, "20;80:80,20" gives a 20-percent full-width A over B and C, which
                // split the lower 80 percent into widths of 80 and 20; the defaults equal that
                // example.
                int heightPercentage = 20;
                int widthPercentage_Left = 80;
                int widthPercentage_Right = 20;
                int bottomPercentage = 80;
                if (!string.IsNullOrEmpty(Template_type3_3or4_boundary))
                {
                    string[] percentages0 = Template_type3_3or4_boundary.Split(';');
                    string[] headPercentagePair = percentages0[0].Split(':');
                    heightPercentage = Convert.ToInt32(headPercentagePair[0]);
                    string[] bottomPercentagePair = percentages0[1].Split(':');
                    bottomPercentage = Convert.ToInt32(bottomPercentagePair[0]);
                    // Here the width pair comes from the second part. A template in the sub type 3
                    // shape, with no colon after the bottom value, leaves bottomPercentagePair[1]
                    // missing and throws IndexOutOfRangeException.
                    string[] widthPercentages = bottomPercentagePair[1].Split(',');
                    widthPercentage_Left = Convert.ToInt32(widthPercentages[0]);
                    widthPercentage_Right = Convert.ToInt32(widthPercentages[1]);
                }

                SQLite.DSLiteDatabaseAPI.UpdateScreenLayout(m_currentScreen.ID, m_currentScreen.LayoutType.ToString(), m_currentScreen.SubType.ToString());
                if (m_zoneList.Count < 3)
                {
                    if (m_zoneList.Count == 1)
                    {
                        // A spans the full width on top. B and C both start at heightPercentage,
                        // with B at the left edge and C where B's width ends.
                        ChangeZone(0, "A", 0, 0, 100, heightPercentage);
                        AddZone("B", 0, heightPercentage, widthPercentage_Left, bottomPercentage);
                        AddZone("C", widthPercentage_Left, heightPercentage, widthPercentage_Right, bottomPercentage);
                    }
                    else
                    {
                        ChangeZone(0, "A", 0, 0, 100, heightPercentage);
                        ChangeZone(1, "B", 0, heightPercentage, widthPercentage_Left, bottomPercentage);
                        AddZone("C", widthPercentage_Left, heightPercentage, widthPercentage_Right, bottomPercentage);
                    }
                }
                else if (m_zoneList.Count == 3)
                {
                    // With exactly three zones, all of them are repositioned in place: A on top,
                    // and B and C side by side below.
                    ChangeZone(0, "A", 0, 0, 100, heightPercentage);
                    ChangeZone(1, "B", 0, heightPercentage, widthPercentage_Left, bottomPercentage);
                    ChangeZone(2, "C", widthPercentage_Left, heightPercentage, widthPercentage_Right, bottomPercentage);
                }
                else if (m_zoneList.Count > 3)
                {
                    //先刪除後增加
                    for (int index = 3; index < m_zoneList.Count; index++)
                    {
                        // Zones past the third are deleted first and then cut from the list in one
                        // RemoveRange, so the loop's indices never shift.
                        ZonePreviewer zoneTmp = m_zoneList[index];
                        if (zoneTmp != null)
                        {
                            DeleteZone(zoneTmp.ID);
                        }
                    }
                    m_zoneList.RemoveRange(3, m_zoneList.Count - 3);
                    ChangeZone(0, "A", 0, 0, 100, heightPercentage);
                    ChangeZone(1, "B", 0, heightPercentage, widthPercentage_Left, bottomPercentage);
                    ChangeZone(2, "C", widthPercentage_Left, heightPercentage, widthPercentage_Right, bottomPercentage);
                }
            }
            #endregion
        }
    }
}
