/*
 * Draws a preview rectangle over an adorned element, painted either with a live VisualBrush of
 * another element whose opacity pulses, or with a still image. LeftOffset and TopOffset shift it:
 * each setter asks the enclosing AdornerLayer to update, which makes the layer call
 * GetDesiredTransform again and append the new translation.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DS_Lite_WPF
{
    public class DropPreviewAdorner:Adorner
    {
        Rectangle child = null;
        // Properties.
        private double leftOffset, topOffset;
        /// <summary>
        /// Before the adorner sits in an AdornerLayer, setting either offset only stores the value,
        /// which GetDesiredTransform reads later.
        /// </summary>
        public double LeftOffset
        {
            get
            {
                return leftOffset;
            }
            set
            {
                leftOffset = value;
                UpdatePosition();
            }
        }
        public double TopOffset
        {
            get
            {
                return topOffset;
            }
            set
            {
                topOffset = value;
                UpdatePosition();
            }
        }

        public DropPreviewAdorner(UIElement adornedElement, UIElement adorningElement)
            : base(adornedElement)
        {
            // Create a rectangular brush (VisualBrush) with the visual element(can be image or UIController)
            VisualBrush brush = new VisualBrush(adorningElement);
            // create Rectangle
            child = new Rectangle();
            // The rectangle takes the source element's rendered size, so an element that has not
            // been laid out yet gives a 0 by 0 preview.
            child.Width = adorningElement.RenderSize.Width;
            child.Height = adorningElement.RenderSize.Height;
            child.Fill = brush;

            // Opacity runs from 0.3 to 1.0 in one second and then back again, a two-second pulse
            // repeated forever.
            DoubleAnimation blinkAnim = new DoubleAnimation(0.3, 1.0, new Duration(TimeSpan.FromSeconds(1.0)));
            blinkAnim.AutoReverse = true;
            blinkAnim.RepeatBehavior = RepeatBehavior.Forever;
            brush.BeginAnimation(Brush.OpacityProperty, blinkAnim);            
        }

        public DropPreviewAdorner(UIElement adornedElement, BitmapImage image)
            : base(adornedElement)
        {
            ImageBrush brush = new ImageBrush();
            brush.ImageSource = image;
            // create Rectangle
            child = new Rectangle();
            // BitmapImage Width and Height are in device-independent units, derived from the pixel
            // size and the image's DPI.
            child.Width = image.Width;
            child.Height = image.Height;
            child.Fill = brush;
        }

        /// <summary>
        /// The single child is the rectangle, which GetVisualChild returns for any index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The translation is added after the layer's own transform, so the offsets are applied
            // in layer coordinates on top of the adorned element's position.
            result.Children.Add(new TranslateTransform(LeftOffset, TopOffset));
            return result;
        }
        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(constraint);
            return child.DesiredSize;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }
        protected override Visual GetVisualChild(int index)
        {
            return child;
        }
        private void UpdatePosition()
        {
            AdornerLayer adornerLayer = this.Parent as AdornerLayer;
            if (adornerLayer != null)
            {
                adornerLayer.Update(AdornedElement);
            }
        }
    }
}
