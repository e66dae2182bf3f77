/*
 * Builds two three-zone screen layouts (sub-types 5 and 6) on the page's grid, and writes zone
 * sizes back to the database when a splitter drag ends. BuildLayoutType3_5or6 turns each zone's
 * stored percentages into star-sized rows and columns, with a 3-pixel strip between them. It
 * places the zones, arrow pairs and splitters so that they overlap in those strips, and records
 * the arrows and splitters in m_arrowSetList and m_splitterSetList. The drag handlers then read
 * the resized grid back into integer percentages through DSLiteDatabaseAPI. AddZone, ChangeZone
 * and DeleteZone keep the database rows for zones, layouts and playlists consistent with the page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Bindings;
using Utility;
using SQLite;
using Misc;

namespace DS_Lite_WPF
{
    public partial class ScreenPage : Page
    {
        #region Build Layout Related Codes

        # region Layout Type3
        /// <summary>
        /// Rebuilds m_currentGrid from scratch for sub-type 5 or 6, reusing the three ZonePreviewer
        /// objects already held in m_zoneList rather than creating new ones. Any other subType
        /// value leaves the grid with no rows, columns or children, and both lists empty.
        /// </summary>
        private void BuildLayoutType3_5or6(int subType)
        {
            // clear children controls
            m_currentGrid.Children.Clear();
            // Clearing the definitions makes the three added below land at indexes 0, 1 and 2,
            // which the drag-completed handler reads back by index.
            m_currentGrid.RowDefinitions.Clear();
            m_currentGrid.ColumnDefinitions.Clear();

            // reset splitter sets and arrow sets
            m_splitterSetList.Clear();
            // Both lists are refilled below, so afterwards they hold only the sets of the layout
            // being built.
            m_arrowSetList.Clear();

            #region Set Zone Size for Type3.5 or Type 3.6
            
            // The cast enum value picks the zone's slot in m_zoneList, so that list must already
            // hold the A, B and C previewers at those positions.
            ZonePreviewer zoneA = m_zoneList[(int)TemplateZoneID.A];
            zoneA.ZoneName = "A";
            // NaN is WPF's Auto size, so each zone fills the grid cells it spans instead of
            // keeping a fixed size.
            zoneA.Width = Double.NaN;
            zoneA.Height = Double.NaN;

            ZonePreviewer zoneB = m_zoneList[(int)TemplateZoneID.B];
            zoneB.ZoneName = "B";
            zoneB.Width = Double.NaN;
            zoneB.Height = Double.NaN;

            ZonePreviewer zoneC = m_zoneList[(int)TemplateZoneID.C];
            zoneC.ZoneName = "C";
            zoneC.Width = Double.NaN;
            zoneC.Height = Double.NaN;

            #endregion

            #region Set Grid Splitter Control

            // All three splitters are created whatever the sub-type. Sub-type 6 uses these same
            // objects despite their 35 names.
            GridSplitter gridSplitter_35T = new GridSplitter();
            gridSplitter_35T.Background = Brushes.Red;
            // A null FocusVisualStyle stops WPF from drawing its dashed focus rectangle over the
            // thin splitter when it gets keyboard focus.
            gridSplitter_35T.FocusVisualStyle = null;
            // With both alignments Stretch, the splitter fills whatever grid strip its splitter
            // set places it in.
            gridSplitter_35T.VerticalAlignment = VerticalAlignment.Stretch;
            gridSplitter_35T.HorizontalAlignment = HorizontalAlignment.Stretch;
            // All three splitters share the same two handlers, which work out the result from the
            // grid itself and not from the sender.
            gridSplitter_35T.DragDelta += new DragDeltaEventHandler(gridSplitter_Type3_5or6_DragDelta);
            gridSplitter_35T.DragCompleted += new DragCompletedEventHandler(gridSplitter_Type3_5or6_DragCompleted);

            GridSplitter gridSplitter_35B = new GridSplitter();
            gridSplitter_35B.Background = Brushes.Red;
            gridSplitter_35B.FocusVisualStyle = null;
            gridSplitter_35B.VerticalAlignment = VerticalAlignment.Stretch;
            gridSplitter_35B.HorizontalAlignment = HorizontalAlignment.Stretch;
            gridSplitter_35B.DragDelta += new DragDeltaEventHandler(gridSplitter_Type3_5or6_DragDelta);
            gridSplitter_35B.DragCompleted += new DragCompletedEventHandler(gridSplitter_Type3_5or6_DragCompleted);

            GridSplitter gridSplitter_35R = new GridSplitter();
            gridSplitter_35R.Background = Brushes.Red;
            gridSplitter_35R.FocusVisualStyle = null;
            gridSplitter_35R.VerticalAlignment = VerticalAlignment.Stretch;
            gridSplitter_35R.HorizontalAlignment = HorizontalAlignment.Stretch;
            gridSplitter_35R.DragDelta += new DragDeltaEventHandler(gridSplitter_Type3_5or6_DragDelta);
            gridSplitter_35R.DragCompleted += new DragCompletedEventHandler(gridSplitter_Type3_5or6_DragCompleted);

            #endregion

            #region Content Layout Process
            // The row and column layout differs by sub-type, but both cases build a 3x3 grid whose
            // middle row and column are the fixed 3-pixel strips.
            switch (subType)
            {
                case 5:
                    {
                    #region Type3.5
                    #region Grid Row and Column Set
                    ColumnDefinition gridCol1_35 = new ColumnDefinition();
                    // Star sizes are relative, so the stored percentages become proportions. For
                    // example, A.Width_PT 40 and B.Width_PT 60 give the outer columns a 40:60
                    // split of the space the middle strip leaves.
                    gridCol1_35.Width = new GridLength(zoneA.Width_PT, GridUnitType.Star);
                    ColumnDefinition gridCol2_35 = new ColumnDefinition();
                    // This 3-pixel column is where the vertical splitters sit. The drag handler
                    // leaves it out when it computes percentages.
                    gridCol2_35.Width = new GridLength(3, GridUnitType.Pixel);
                    ColumnDefinition gridCol3_35 = new ColumnDefinition();
                    gridCol3_35.Width = new GridLength(zoneB.Width_PT, GridUnitType.Star);

                    m_currentGrid.ColumnDefinitions.Add(gridCol1_35);
                    m_currentGrid.ColumnDefinitions.Add(gridCol2_35);
                    m_currentGrid.ColumnDefinitions.Add(gridCol3_35);

                    RowDefinition gridRow1_35 = new RowDefinition();
                    // In sub-type 5 the row split comes from zone B's and zone C's heights,
                    // because only the right-hand side is divided vertically.
                    gridRow1_35.Height = new GridLength(zoneB.Height_PT, GridUnitType.Star);
                    RowDefinition gridRow2_35 = new RowDefinition();
                    gridRow2_35.Height = new GridLength(3, GridUnitType.Pixel);
                    RowDefinition gridRow3_35 = new RowDefinition();
                    gridRow3_35.Height = new GridLength(zoneC.Height_PT, GridUnitType.Star);

                    m_currentGrid.RowDefinitions.Add(gridRow1_35);
                    m_currentGrid.RowDefinitions.Add(gridRow2_35);
                    m_currentGrid.RowDefinitions.Add(gridRow3_35);
                    #endregion
                    #region Zone Content Set
                    // zone A, [row, rspan, col, cspan] = <0, 3, 0, 2>
                    Grid.SetRow(zoneA, 0);
                    // Zone A also covers the 3-pixel column, so it reaches the middle of the
                    // splitter strip that B and C overlap from the other side.
                    Grid.SetRowSpan(zoneA, 3);
                    Grid.SetColumn(zoneA, 0);
                    Grid.SetColumnSpan(zoneA, 2);
                    m_currentGrid.Children.Add(zoneA);

                    // full A right arrow, [row, rspan, col, cspan] = <0, 3, 0, 1>
                    Path arrA1 = GetArrow("right");
                    Grid.SetRow(arrA1, 0);
                    Grid.SetRowSpan(arrA1, 3);
                    Grid.SetColumn(arrA1, 0);
                    m_currentGrid.Children.Add(arrA1);

                    // full A left arrow, [row, rspan, col, cspan] = <0, 3, 2, 1>
                    Path arrA2 = GetArrow("left");
                    Grid.SetRow(arrA2, 0);
                    Grid.SetRowSpan(arrA2, 3);
                    Grid.SetColumn(arrA2, 2);
                    m_currentGrid.Children.Add(arrA2);

                    // Each ArrowSet groups the pair of arrow paths that face each other across one
                    // splitter strip, under a name that identifies the strip.
                    ArrowSet arrSetA1 = new ArrowSet();
                    arrSetA1.Name = "35_v_center";
                    arrSetA1.Right = arrA1;
                    arrSetA1.Left = arrA2;
                    // Arrow sets get 75 and splitter sets get 50, so the arrows take the higher of
                    // the two values.
                    arrSetA1.SetZIndex(75);
                    m_arrowSetList.Add(arrSetA1);

                    // part B right arrow, [row, rspan, col, cspan] = <0, 2, 0, 1>
                    Path arrB1 = GetArrow("right");
                    Grid.SetRow(arrB1, 0);
                    Grid.SetRowSpan(arrB1, 2);
                    Grid.SetColumn(arrB1, 0);
                    m_currentGrid.Children.Add(arrB1);

                    // part B left arrow, [row, rspan, col, cspan] = <0, 2, 2, 1>
                    Path arrB2 = GetArrow("left");
                    Grid.SetRow(arrB2, 0);
                    Grid.SetRowSpan(arrB2, 2);
                    Grid.SetColumn(arrB2, 2);
                    m_currentGrid.Children.Add(arrB2);

                    ArrowSet arrSetB1 = new ArrowSet();
                    arrSetB1.Name = "35_v_top";
                    arrSetB1.Right = arrB1;
                    arrSetB1.Left = arrB2;
                    arrSetB1.SetZIndex(75);
                    m_arrowSetList.Add(arrSetB1);

                    // part C right arrow, [row, rspan, col, cspan] = <1, 2, 0, 1>
                    Path arrC1 = GetArrow("right");
                    Grid.SetRow(arrC1, 1);
                    Grid.SetRowSpan(arrC1, 2);
                    Grid.SetColumn(arrC1, 0);
                    m_currentGrid.Children.Add(arrC1);

                    // part C left arrow, [row, rspan, col, cspan] = <1, 2, 2, 1>
                    Path arrC2 = GetArrow("left");
                    Grid.SetRow(arrC2, 1);
                    Grid.SetRowSpan(arrC2, 2);
                    Grid.SetColumn(arrC2, 2);
                    m_currentGrid.Children.Add(arrC2);

                    ArrowSet arrSetC1 = new ArrowSet();
                    arrSetC1.Name = "35_v_bottom";
                    arrSetC1.Right = arrC1;
                    arrSetC1.Left = arrC2;
                    arrSetC1.SetZIndex(75);
                    m_arrowSetList.Add(arrSetC1);

                    // zone B, [row, rspan, col, cspan] = <0, 2, 1, 2>
                    Grid.SetRow(zoneB, 0);
                    // Zone B also spans the 3-pixel row and column, sharing those strips with
                    // zones A and C.
                    Grid.SetRowSpan(zoneB, 2);
                    Grid.SetColumn(zoneB, 1);
                    Grid.SetColumnSpan(zoneB, 2);
                    m_currentGrid.Children.Add(zoneB);

                    // zone C, [row, rspan, col, cspan] = <1, 2, 1, 2>
                    Grid.SetRow(zoneC, 1);
                    Grid.SetRowSpan(zoneC, 2);
                    Grid.SetColumn(zoneC, 1);
                    Grid.SetColumnSpan(zoneC, 2);
                    m_currentGrid.Children.Add(zoneC);

                    // part A bottom arrow, [row, rspan, col, cspan] = <0, 1, 2, 1>
                    Path arrA3 = GetArrow("bottom");
                    // No span is set here, so the default of 1 applies and the arrow sits in the
                    // top-right cell only, above the horizontal strip.
                    Grid.SetRow(arrA3, 0);
                    Grid.SetColumn(arrA3, 2);
                    m_currentGrid.Children.Add(arrA3);

                    // part C top arrow, [row, rspan, col, cspan] = <2, 1, 2, 1>
                    Path arrC3 = GetArrow("top");
                    Grid.SetRow(arrC3, 2);
                    Grid.SetColumn(arrC3, 2);
                    m_currentGrid.Children.Add(arrC3);

                    ArrowSet arrSetC2 = new ArrowSet();
                    arrSetC2.Name = "35_h_right";
                    arrSetC2.Bottom = arrA3;
                    arrSetC2.Top = arrC3;
                    arrSetC2.SetZIndex(75);
                    m_arrowSetList.Add(arrSetC2);
                    #endregion
                    #region GridSplitterSet
                    // type3_5 top splitter, [row, rspan, col, cspan] = <0, 2, 1, 1>
                    GridSplitterSet gSplitter35T = new GridSplitterSet();
                    // 35T and 35B both sit in the middle column, one from row 0 over the strip row
                    // and one from the strip row down. Together they cover the full height between
                    // A and the right-hand zones.
                    gSplitter35T.Name = "35_top";
                    gSplitter35T.Splitter = gridSplitter_35T;
                    gSplitter35T.Set(0, 2, 1, 1);
                    gSplitter35T.SetZIndex(50);
                    // The splitter control itself is added to the grid here, after all zones and
                    // arrows. Its set is kept in m_splitterSetList alongside it.
                    m_currentGrid.Children.Add(gridSplitter_35T);
                    m_splitterSetList.Add(gSplitter35T);

                    // type3_5 bottom splitter, [row, rspan, col, cspan] = <1, 2, 1, 1>
                    GridSplitterSet gSplitter35B = new GridSplitterSet();
                    gSplitter35B.Name = "35_bottom";
                    gSplitter35B.Splitter = gridSplitter_35B;
                    gSplitter35B.Set(1, 2, 1, 1);
                    gSplitter35B.SetZIndex(50);
                    m_currentGrid.Children.Add(gridSplitter_35B);
                    m_splitterSetList.Add(gSplitter35B);

                    // type3_5 right splitter, [row, rspan, col, cspan] = <1, 1, 1, 2>
                    GridSplitterSet gSplitter35R = new GridSplitterSet();
                    gSplitter35R.Name = "35_right";
                    gSplitter35R.Splitter = gridSplitter_35R;
                    // This is the only horizontal splitter. It lies in the 3-pixel row across the
                    // right-hand columns and divides B from C.
                    gSplitter35R.Set(1, 1, 1, 2);
                    gSplitter35R.SetZIndex(50);
                    m_currentGrid.Children.Add(gridSplitter_35R);
                    m_splitterSetList.Add(gSplitter35R);
                    #endregion
                    #endregion
                    }
                    break;
                case 6:
                    {
                    #region Type3.6
                    #region Grid Row and Column Set
                    ColumnDefinition gridCol1_36 = new ColumnDefinition();
                    // In sub-type 6 the split is mirrored: columns come from A's and C's widths
                    // and rows from A's and B's heights, because only the left side is divided
                    // vertically.
                    gridCol1_36.Width = new GridLength(zoneA.Width_PT, GridUnitType.Star);
                    ColumnDefinition gridCol2_36 = new ColumnDefinition();
                    gridCol2_36.Width = new GridLength(3, GridUnitType.Pixel);
                    ColumnDefinition gridCol3_36 = new ColumnDefinition();
                    gridCol3_36.Width = new GridLength(zoneC.Width_PT, GridUnitType.Star);

                    m_currentGrid.ColumnDefinitions.Add(gridCol1_36);
                    m_currentGrid.ColumnDefinitions.Add(gridCol2_36);
                    m_currentGrid.ColumnDefinitions.Add(gridCol3_36);

                    RowDefinition gridRow1_36 = new RowDefinition();
                    gridRow1_36.Height = new GridLength(zoneA.Height_PT, GridUnitType.Star);
                    RowDefinition gridRow2_36 = new RowDefinition();
                    gridRow2_36.Height = new GridLength(3, GridUnitType.Pixel);
                    RowDefinition gridRow3_36 = new RowDefinition();
                    gridRow3_36.Height = new GridLength(zoneB.Height_PT, GridUnitType.Star);

                    m_currentGrid.RowDefinitions.Add(gridRow1_36);
                    m_currentGrid.RowDefinitions.Add(gridRow2_36);
                    m_currentGrid.RowDefinitions.Add(gridRow3_36);
                    #endregion
                    #region Zone Content Set
                    // zone A, [row, rspan, col, cspan] = <0, 2, 0, 2>
                    Grid.SetRow(zoneA, 0);
                    // Zones A and B both span the 3-pixel row from opposite sides, and zone C
                    // spans the full height on the right.
                    Grid.SetRowSpan(zoneA, 2);
                    Grid.SetColumn(zoneA, 0);
                    Grid.SetColumnSpan(zoneA, 2);
                    m_currentGrid.Children.Add(zoneA);

                    // zone B, [row, rspan, col, cspan] = <1, 2, 0, 2>
                    Grid.SetRow(zoneB, 1);
                    Grid.SetRowSpan(zoneB, 2);
                    Grid.SetColumn(zoneB, 0);
                    Grid.SetColumnSpan(zoneB, 2);
                    m_currentGrid.Children.Add(zoneB);

                    // part A bottom arrow, [row, rspan, col, cspan] = <0, 1, 0, 1>
                    Path arrA1 = GetArrow("bottom");
                    Grid.SetRow(arrA1, 0);
                    Grid.SetColumn(arrA1, 0);
                    m_currentGrid.Children.Add(arrA1);

                    // part B top arrow, [row, rspan, col, cspan] = <2, 1, 0, 1>
                    Path arrB1 = GetArrow("top");
                    Grid.SetRow(arrB1, 2);
                    Grid.SetColumn(arrB1, 0);
                    m_currentGrid.Children.Add(arrB1);

                    ArrowSet arrSetA1 = new ArrowSet();
                    arrSetA1.Name = "36_h_left";
                    arrSetA1.Bottom = arrA1;
                    arrSetA1.Top = arrB1;
                    arrSetA1.SetZIndex(75);
                    m_arrowSetList.Add(arrSetA1);

                    // zone C, [row, rspan, col, cspan] = <0, 3, 1, 2>
                    Grid.SetRow(zoneC, 0);
                    // Zone C covers all three rows and the 3-pixel column, so it meets both A and
                    // B across the vertical strip.
                    Grid.SetRowSpan(zoneC, 3);
                    Grid.SetColumn(zoneC, 1);
                    Grid.SetColumnSpan(zoneC, 2);
                    m_currentGrid.Children.Add(zoneC);

                    // full C right arrow, [row, rspan, col, cspan] = <0, 3, 0, 1>
                    Path arrC1 = GetArrow("right");
                    Grid.SetRow(arrC1, 0);
                    Grid.SetRowSpan(arrC1, 3);
                    Grid.SetColumn(arrC1, 0);
                    m_currentGrid.Children.Add(arrC1);

                    // full C left arrow, [row, rspan, col, cspan] = <0, 3, 2, 1>
                    Path arrC2 = GetArrow("left");
                    Grid.SetRow(arrC2, 0);
                    Grid.SetRowSpan(arrC2, 3);
                    Grid.SetColumn(arrC2, 2);
                    m_currentGrid.Children.Add(arrC2);

                    ArrowSet arrSetC1 = new ArrowSet();
                    arrSetC1.Name = "36_v_center";
                    arrSetC1.Right = arrC1;
                    arrSetC1.Left = arrC2;
                    arrSetC1.SetZIndex(75);
                    m_arrowSetList.Add(arrSetC1);

                    // part A right arrow, [row, rspan, col, cspan] = <0, 2, 0, 1>
                    Path arrA2 = GetArrow("right");
                    Grid.SetRow(arrA2, 0);
                    Grid.SetRowSpan(arrA2, 2);
                    Grid.SetColumn(arrA2, 0);
                    m_currentGrid.Children.Add(arrA2);

                    // part A left arrow, [row, rspan, col, cspan] = <0, 2, 2, 1>
                    Path arrA3 = GetArrow("left");
                    Grid.SetRow(arrA3, 0);
                    Grid.SetRowSpan(arrA3, 2);
                    Grid.SetColumn(arrA3, 2);
                    m_currentGrid.Children.Add(arrA3);

                    ArrowSet arrSetC2 = new ArrowSet();
                    arrSetC2.Name = "36_v_top";
                    arrSetC2.Right = arrA2;
                    arrSetC2.Left = arrA3;
                    arrSetC2.SetZIndex(75);
                    m_arrowSetList.Add(arrSetC2);

                    // part B right arrow, [row, rspan, col, cspan] = <1, 2, 0, 1>
                    Path arrB2 = GetArrow("right");
                    Grid.SetRow(arrB2, 1);
                    Grid.SetRowSpan(arrB2, 2);
                    Grid.SetColumn(arrB2, 0);
                    m_currentGrid.Children.Add(arrB2);

                    // part B left arrow, [row, rspan, col, cspan] = <1, 2, 2, 1>
                    Path arrB3 = GetArrow("left");
                    Grid.SetRow(arrB3, 1);
                    Grid.SetRowSpan(arrB3, 2);
                    Grid.SetColumn(arrB3, 2);
                    m_currentGrid.Children.Add(arrB3);

                    ArrowSet arrSetC3 = new ArrowSet();
                    arrSetC3.Name = "36_v_bottom";
                    arrSetC3.Right = arrB2;
                    arrSetC3.Left = arrB3;
                    arrSetC3.SetZIndex(75);
                    m_arrowSetList.Add(arrSetC3);
                    #endregion
                    #region GridSplitterSet
                    // type3_6 top splitter, [row, rspan, col, cspan] = <0, 2, 1, 1>
                    GridSplitterSet gSplitter36T = new GridSplitterSet();
                    gSplitter36T.Name = "36_top";
                    // The splitter objects are reused under their 35 names. Only the set names and
                    // positions differ from sub-type 5.
                    gSplitter36T.Splitter = gridSplitter_35T;
                    gSplitter36T.Set(0, 2, 1, 1);
                    gSplitter36T.SetZIndex(50);
                    m_currentGrid.Children.Add(gridSplitter_35T);
                    m_splitterSetList.Add(gSplitter36T);

                    // type3_6 bottom splitter, [row, rspan, col, cspan] = <1, 2, 1, 1>
                    GridSplitterSet gSplitter36B = new GridSplitterSet();
                    gSplitter36B.Name = "36_bottom";
                    gSplitter36B.Splitter = gridSplitter_35B;
                    gSplitter36B.Set(1, 2, 1, 1);
                    gSplitter36B.SetZIndex(50);
                    m_currentGrid.Children.Add(gridSplitter_35B);
                    m_splitterSetList.Add(gSplitter36B);

                    // type3_6 left splitter, [row, rspan, col, cspan] = <1, 1, 0, 2>
                    GridSplitterSet gSplitter36R = new GridSplitterSet();
                    gSplitter36R.Name = "36_left";
                    gSplitter36R.Splitter = gridSplitter_35R;
                    // This horizontal splitter sits in the 3-pixel row across the left two
                    // columns, dividing A from B, even though its variable name ends in R.
                    gSplitter36R.Set(1, 1, 0, 2);
                    gSplitter36R.SetZIndex(50);
                    m_currentGrid.Children.Add(gridSplitter_35R);
                    m_splitterSetList.Add(gSplitter36R);
                    #endregion
                    #endregion
                    }
                    break;
            }
            #endregion
        }
        #endregion

        #endregion

        #region Layout Manipulation Codes

        #region GridSplitter Event Functions
        /// <summary>
        /// Runs on every mouse movement during a splitter drag. It only refreshes the zones'
        /// on-screen elements and does not touch the stored percentages, which the drag-completed
        /// handler writes.
        /// </summary>
        private void gridSplitter_Type3_5or6_DragDelta(Object sender, DragDeltaEventArgs e)
        {
            // refresh all marquee pos
            foreach (ZonePreviewer zone in m_zoneList)
            {
                // Entries in m_zoneList may be null, so each one is checked before its marquee is
                // refreshed.
                if (zone != null)
                    zone.UpdateMarqueeMyself();
            }

            if (m_selectedZone != null)
                m_selectedZone.UpdateZonePositionMyself();
        }

        /// <summary>
        /// Converts the grid's resized star values into whole percentages for each zone, stores
        /// them in the previewers and the database, and then refreshes the display.
        /// </summary>
        private void gridSplitter_Type3_5or6_DragCompleted(Object sender, DragCompletedEventArgs e)
        {
            string areaStr = null;

            // The switch uses the current screen's SubType rather than the value the layout was
            // built with, so the two must agree for the indexes below to match the built grid.
            switch (m_currentScreen.SubType)
            {
                case 5:
                    // Indexes 0 and 2 are the star-sized columns. Index 1 is the 3-pixel strip and
                    // is left out of the ratio.
                    ColumnDefinition firstCol35 = m_currentGrid.ColumnDefinitions[0];
                    ColumnDefinition thirdCol35 = m_currentGrid.ColumnDefinitions[2];

                    RowDefinition firstRow35 = m_currentGrid.RowDefinitions[0];
                    RowDefinition thirdRow35 = m_currentGrid.RowDefinitions[2];

                    ZonePreviewer zoneA3_5 = m_zoneList[(int)TemplateZoneID.A];

                    // The ratio is normalised, so only proportions matter. For example, star
                    // values 300 and 200 give 300*100/500 = 60, so A.Width_PT becomes 60.
                    zoneA3_5.Width_PT = Convert.ToInt32((firstCol35.Width.Value * 100) / (firstCol35.Width.Value + thirdCol35.Width.Value));
                    // Only A's width changes in sub-type 5. Its left, top and height are written
                    // back unchanged.
                    DSLiteDatabaseAPI.UpdateZone(zoneA3_5.ID, zoneA3_5.Left_PT.ToString(), zoneA3_5.Top_PT.ToString(), zoneA3_5.Width_PT.ToString(), zoneA3_5.Height_PT.ToString());

                    ZonePreviewer zoneB3_5 = m_zoneList[(int)TemplateZoneID.B];

                    // B starts where A ends and takes the remaining width. With A at 60, B gets
                    // left 60 and width 40.
                    zoneB3_5.Left_PT = zoneA3_5.Width_PT;
                    zoneB3_5.Width_PT = 100 - zoneA3_5.Width_PT;
                    // Row star values 150 and 350 give 150*100/500 = 30, so B's height becomes 30.
                    zoneB3_5.Height_PT = Convert.ToInt32((firstRow35.Height.Value * 100) / (firstRow35.Height.Value + thirdRow35.Height.Value));
                    DSLiteDatabaseAPI.UpdateZone(zoneB3_5.ID, zoneB3_5.Left_PT.ToString(), zoneB3_5.Top_PT.ToString(), zoneB3_5.Width_PT.ToString(), zoneB3_5.Height_PT.ToString());

                    ZonePreviewer zoneC3_5 = m_zoneList[(int)TemplateZoneID.C];

                    zoneC3_5.Left_PT = zoneA3_5.Width_PT;
                    // C sits directly under B. Continuing the example, C gets left 60, width 40,
                    // top 30 and height 70. B's own top is not changed here.
                    zoneC3_5.Width_PT = 100 - zoneC3_5.Left_PT;
                    zoneC3_5.Top_PT = zoneB3_5.Height_PT;
                    zoneC3_5.Height_PT = 100 - zoneC3_5.Top_PT;
                    DSLiteDatabaseAPI.UpdateZone(zoneC3_5.ID, zoneC3_5.Left_PT.ToString(), zoneC3_5.Top_PT.ToString(), zoneC3_5.Width_PT.ToString(), zoneC3_5.Height_PT.ToString());

                    // With the example numbers this builds "60;40:30,70", which is stored together
                    // with the template code "35".
                    areaStr = zoneA3_5.Width_PT.ToString() + ";"
                        + zoneB3_5.Width_PT.ToString() + ":" + zoneB3_5.Height_PT.ToString() + ","
                        + zoneC3_5.Height_PT.ToString();
                    DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "35", areaStr);
                    break;
                case 6:
                    ColumnDefinition firstCol36 = m_currentGrid.ColumnDefinitions[0];
                    ColumnDefinition thirdCol36 = m_currentGrid.ColumnDefinitions[2];

                    RowDefinition firstRow36 = m_currentGrid.RowDefinitions[0];
                    RowDefinition thirdRow36 = m_currentGrid.RowDefinitions[2];

                    ZonePreviewer zoneA3_6 = m_zoneList[(int)TemplateZoneID.A];

                    // Both of A's dimensions come from the grid here, because A is the top-left
                    // block in sub-type 6. Columns 300/200 and rows 150/350 give width 60 and
                    // height 30.
                    zoneA3_6.Width_PT = Convert.ToInt32((firstCol36.Width.Value * 100) / (firstCol36.Width.Value + thirdCol36.Width.Value));
                    zoneA3_6.Height_PT = Convert.ToInt32((firstRow36.Height.Value * 100) / (firstRow36.Height.Value + thirdRow36.Height.Value));
                    DSLiteDatabaseAPI.UpdateZone(zoneA3_6.ID, zoneA3_6.Left_PT.ToString(), zoneA3_6.Top_PT.ToString(), zoneA3_6.Width_PT.ToString(), zoneA3_6.Height_PT.ToString());

                    ZonePreviewer zoneB3_6 = m_zoneList[(int)TemplateZoneID.B];

                    // B sits under A with the same width. From the example, B gets top 30, width
                    // 60 and height 70, and its left is unchanged.
                    zoneB3_6.Top_PT = zoneA3_6.Height_PT;
                    zoneB3_6.Width_PT = zoneA3_6.Width_PT;
                    zoneB3_6.Height_PT = 100 - zoneB3_6.Top_PT;
                    DSLiteDatabaseAPI.UpdateZone(zoneB3_6.ID, zoneB3_6.Left_PT.ToString(), zoneB3_6.Top_PT.ToString(), zoneB3_6.Width_PT.ToString(), zoneB3_6.Height_PT.ToString());

                    ZonePreviewer zoneC3_6 = m_zoneList[(int)TemplateZoneID.C];

                    // C takes the columns to the right of A: left 60 and width 40 in the example.
                    // Its top and height are written back unchanged.
                    zoneC3_6.Left_PT = zoneA3_6.Width_PT;
                    zoneC3_6.Width_PT = 100 - zoneC3_6.Left_PT;
                    DSLiteDatabaseAPI.UpdateZone(zoneC3_6.ID, zoneC3_6.Left_PT.ToString(), zoneC3_6.Top_PT.ToString(), zoneC3_6.Width_PT.ToString(), zoneC3_6.Height_PT.ToString());

                    // The example yields "60:30,70;40" with template code "36". Its separators are
                    // placed differently from the sub-type 5 string.
                    areaStr = zoneA3_6.Width_PT.ToString() + ":" + zoneA3_6.Height_PT.ToString() + ","
                        + zoneB3_6.Height_PT.ToString() + ";"
                        + zoneC3_6.Width_PT.ToString();
                    DSLiteDatabaseAPI.UpdateTemplate(m_currentScreen.ID, "36", areaStr);
                    break;
            }

            // refresh all marquee pos
            foreach (ZonePreviewer zone in m_zoneList)
            {
                // This runs after the new percentages are stored, so the marquees are drawn from
                // the updated values.
                if (zone != null)
                    zone.UpdateMarqueeMyself();
            }

            if (m_selectedZone != null)
            {
                m_selectedZone.UpdateZonePositionMyself();

                // The marquee-length update runs only when a zone is selected.
                UpdateAllZoneMarqueeLength();
            }
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Creates a new zone with a fresh GUID and the given integer geometry, inserts it into the
        /// database, and links it to the current screen. Only when both database steps succeed does
        /// it add a previewer to m_zoneList and the grid.
        /// </summary>
        private void AddZone(string name, int left, int top, int width, int height)
        {
            try
            {
                ZoneItem newZoneItem = new ZoneItem();

                newZoneItem.ID = GuidUtility.NewGuid();
                newZoneItem.ZoneName = name;
                newZoneItem.Left = left;
                newZoneItem.Top = top;
                newZoneItem.Width = width;
                newZoneItem.Height = height;
                newZoneItem.IsMute = false;
                newZoneItem.IsStretched = false;

                // DSLiteDatabaseAPI calls return 0 on success. Any other value means failure, with
                // the reason in ErrorMessage.
                if (DSLiteDatabaseAPI.InsertZone(newZoneItem.ID, newZoneItem.ZoneName, newZoneItem.Left.ToString(),
                    newZoneItem.Top.ToString(), newZoneItem.Width.ToString(), newZoneItem.Height.ToString(),
                    newZoneItem.IsMute, newZoneItem.IsStretched) != 0)
                {
                    if (CurrentLogger != null)
                        CurrentLogger.Append(String.Format("[ScreenPage] [AddZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }

                // If this fails, the zone row inserted above is deleted again, so no zone stays in
                // the database without a link to the screen.
                if (DSLiteDatabaseAPI.InsertLayout(m_currentScreen.ID, newZoneItem.ID) != 0)
                {
                    if (CurrentLogger != null)
                        CurrentLogger.Append(String.Format("[ScreenPage] [AddZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    DSLiteDatabaseAPI.DeleteZone(newZoneItem.ID);
                    return;
                }

                // The previewer is built only after both rows exist, so a database failure leaves
                // the page's zone list unchanged.
                ZonePreviewer previewer = CreateZonePreviewerByItem(newZoneItem);
                previewer.AddLogoState();

                // The previewer goes into both m_zoneList and the grid's children. Other code in
                // this class reaches zones through either one.
                m_zoneList.Add(previewer);
                m_currentGrid.Children.Add(previewer);
            }
            catch (Exception ex)
            {
                // Every exception is swallowed. It is only logged, and only when CurrentLogger is
                // set.
                if (CurrentLogger != null)
                    CurrentLogger.Append(String.Format("[ScreenPage] [AddZone] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Sets the name and percentage geometry of the zone at the given m_zoneList index and
        /// saves them. An out-of-range index throws inside the try block and is only logged.
        /// </summary>
        private void ChangeZone(int index, string name, int left, int top, int width, int height)
        {
            try
            {
                // The zone's properties are changed before the database call, so they keep the new
                // values even when the update fails and only the log records it.
                ZonePreviewer zone = m_zoneList[index];

                zone.ZoneName = name;
                zone.Left_PT = left;
                zone.Top_PT = top;
                zone.Width_PT = width;
                zone.Height_PT = height;

                if (DSLiteDatabaseAPI.UpdateZone(zone.ID, zone.ZoneName, zone.Left_PT.ToString(), zone.Top_PT.ToString(), zone.Width_PT.ToString(), zone.Height_PT.ToString()) != 0)
                {
                    if (CurrentLogger != null)
                        CurrentLogger.Append(String.Format("[ScreenPage] [ChangeZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }
            }
            catch (Exception ex)
            {
                if (CurrentLogger != null)
                    CurrentLogger.Append(String.Format("[ScreenPage] [ChangeZone] {0}", ex.Message));
            }
        }

        /// <summary>
        /// Removes a zone's database records in dependency order: first each playlist item's clip,
        /// then its playlist link, then the zone, then its layout link to the current screen. It
        /// does not remove the zone from m_zoneList or the grid.
        /// </summary>
        private void DeleteZone(string guid)
        {
            try
            {
                List<PlaylistItem> itemList = new List<PlaylistItem>();
                
                // If the playlist cannot be read, nothing is deleted and the method returns.
                if (DSLiteDatabaseAPI.GetPlaylistByZoneID(guid, ref itemList) != 0)
                {
                    if (CurrentLogger != null)
                        CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }

                // An empty playlist skips the loop, and the method goes straight to deleting the
                // zone. A failure on one item is logged and the loop moves on to the next item.
                for (int i = 0; i < itemList.Count; i++)
                {
                    PlaylistItem playlistItem = itemList[i];
                    // Marquee items are stored separately from media, so the item's type string
                    // decides whether DeleteMarquee or DeleteMedia removes the clip.
                    if (playlistItem.Type == ItemType.Marquee.ConvertToString())
                    {
                        if (DSLiteDatabaseAPI.DeleteMarquee(playlistItem.ClipID) != 0)
                        {
                            if (CurrentLogger != null)
                                CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                        }
                        else
                        {
                            // The playlist link is removed only after its clip is deleted, so a
                            // clip that fails to delete keeps its playlist entry.
                            if (DSLiteDatabaseAPI.DeletePlaylist(guid, playlistItem.ClipID) != 0)
                            {
                                if (CurrentLogger != null)
                                    CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                            }
                        }
                    }
                    else
                    {
                        if (DSLiteDatabaseAPI.DeleteMedia(playlistItem.ClipID) != 0)
                        {
                            if (CurrentLogger != null)
                                CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                        }
                        else
                        {
                            if (DSLiteDatabaseAPI.DeletePlaylist(guid, playlistItem.ClipID) != 0)
                            {
                                if (CurrentLogger != null)
                                    CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                            }
                        }
                    }
                }

                // If the zone row cannot be deleted, the method returns before its layout link to
                // the screen is removed.
                if (DSLiteDatabaseAPI.DeleteZone(guid) != 0)
                {
                    if (CurrentLogger != null)
                        CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }

                if (DSLiteDatabaseAPI.DeleteLayout(m_currentScreen.ID, guid) != 0)
                {
                    if (CurrentLogger != null)
                        CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", DSLiteDatabaseAPI.ErrorMessage));
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged when a logger is present and are not rethrown. Any
                // deletions already made stay in effect.
                if (CurrentLogger != null)
                    CurrentLogger.Append(String.Format("[ScreenPage] [DeleteZone] {0}", ex.Message));
                return;
            }
        }
        #endregion
        #endregion
    }
}
