using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DS_Lite_WPF
{
    /// <summary>
    /// A ListBox whose items the user drags to a new place. While an item is dragged its
    /// DraggingMask shows, a blinking copy follows the mouse, and the item under the mouse is
    /// selected with its DraggingFocus shown and its label_mouse_over reading "inside" (the parts
    /// of the item template). On release ItemsReordered is raised: the handler moves the item from
    /// OriginalItemIndex to SelectedIndex; -1 for SelectedIndex means it was dropped outside.
    /// </summary>
    public class ReorderableListBox : ListBox
    {
        /// <summary>
        /// Bubble routing lets an ancestor handle the drop as well.
        /// </summary>
        public static readonly RoutedEvent ItemsReorderedEvent = EventManager.RegisterRoutedEvent(
            "ItemsReordered", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReorderableListBox));

        public event RoutedEventHandler ItemsReordered
        {
            add { AddHandler(ItemsReorderedEvent, value); }
            remove { RemoveHandler(ItemsReorderedEvent, value); }
        }

        /// <summary>
        /// The index of the item being dragged, -1 when none.
        /// </summary>
        public int OriginalItemIndex { get; set; }

        private Point m_startPoint;
        private bool m_isPressed;
        private bool m_isDragging;
        /// <summary>
        /// The index of the item currently showing DraggingFocus, -1 when none.
        /// </summary>
        private int m_focusIndex = -1;
        private DropPreviewAdorner m_adorner;

        public ReorderableListBox()
        {
            OriginalItemIndex = -1;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            int index = IndexAt(e.GetPosition(this));
            // A press outside every item never starts a drag.
            m_isPressed = index != -1;
            if (m_isPressed)
            {
                // The base ListBox captures the mouse before it selects the clicked item; the
                // capture handler reads SelectedIndex, so the pressed item is selected first.
                SelectedIndex = index;
                OriginalItemIndex = index;
                m_startPoint = e.GetPosition(this);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!m_isPressed || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Point point = e.GetPosition(this);
            if (!m_isDragging)
            {
                // A drag begins only once the pointer passes the system drag distance on either
                // axis; smaller moves stay an ordinary click.
                if (System.Math.Abs(point.Y - m_startPoint.Y) < SystemParameters.MinimumVerticalDragDistance &&
                    System.Math.Abs(point.X - m_startPoint.X) < SystemParameters.MinimumHorizontalDragDistance)
                {
                    return;
                }
                // Without a generated container for the pressed item, no drag starts here; the
                // next move tries again.
                ListBoxItem dragged = (ListBoxItem)ItemContainerGenerator.ContainerFromIndex(OriginalItemIndex);
                if (dragged == null)
                {
                    return;
                }
                m_isDragging = true;
                // Capturing the mouse keeps moves and the release arriving even when the pointer
                // leaves the list.
                CaptureMouse();
                SetPart(OriginalItemIndex, "DraggingMask", Visibility.Visible);
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                {
                    m_adorner = new DropPreviewAdorner(this, dragged);
                    layer.Add(m_adorner);
                }
            }

            if (m_adorner != null)
            {
                // The preview keeps its horizontal offset from the press point but follows the
                // pointer's Y directly.
                m_adorner.LeftOffset = point.X - m_startPoint.X;
                m_adorner.TopOffset = point.Y;
            }
            // This is -1 outside every item; SetFocus(-1) then changes nothing, because FindPart
            // returns null.
            int index = IndexAt(point);
            if (index != m_focusIndex)
            {
                SetFocus(m_focusIndex, false);
                SetFocus(index, true);
                m_focusIndex = index;
            }
            // SelectedIndex tracks the item under the pointer, and the ItemsReordered handler
            // reads it as the drop target.
            SelectedIndex = index;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            m_isPressed = false;
            if (!m_isDragging)
            {
                return;
            }
            m_isDragging = false;
            ReleaseMouseCapture();
            if (m_adorner != null)
            {
                AdornerLayer.GetAdornerLayer(this).Remove(m_adorner);
                m_adorner = null;
            }
            // Raised while SelectedIndex still holds the drop target. OriginalItemIndex is not
            // reset afterwards.
            RaiseEvent(new RoutedEventArgs(ItemsReorderedEvent, this));
            SetFocus(m_focusIndex, false);
            m_focusIndex = -1;
            // Marking the event handled stops the base ListBox from acting on this release.
            e.Handled = true;
        }

        private int IndexAt(Point point)
        {
            DependencyObject element = InputHitTest(point) as DependencyObject;
            // The walk goes up from the hit element to its ListBoxItem. A hit on a non-Visual
            // element stops it and gives -1.
            while (element != null && !(element is ListBoxItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            }
            return element == null ? -1 : ItemContainerGenerator.IndexFromContainer(element);
        }

        private void SetFocus(int index, bool isInside)
        {
            SetPart(index, "DraggingFocus", isInside ? Visibility.Visible : Visibility.Hidden);
            Label label = FindPart(index, "label_mouse_over") as Label;
            if (label != null)
            {
                label.Content = isInside ? "inside" : "outside";
            }
        }

        private void SetPart(int index, string name, Visibility visibility)
        {
            Rectangle part = FindPart(index, name) as Rectangle;
            if (part != null)
            {
                part.Visibility = visibility;
            }
        }

        private object FindPart(int index, string name)
        {
            ListBoxItem item = index < 0 ? null : ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            ContentPresenter presenter = item == null ? null : FindChild<ContentPresenter>(item);
            if (presenter == null || presenter.ContentTemplate == null)
            {
                return null;
            }
            // The name is looked up in the template instance applied to this presenter.
            return presenter.ContentTemplate.FindName(name, presenter);
        }

        /// <summary>
        /// A depth-first search that returns the first match, or null.
        /// </summary>
        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
