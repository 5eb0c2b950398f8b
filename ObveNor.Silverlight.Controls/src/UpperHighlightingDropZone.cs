/*
 * Builds a drop zone that lays a translucent, green-bordered overlay over its target while a
 * dragged item is inside the zone. The constructor creates the overlay and a strip along the top.
 * Init then places both in the base's DropZoneUI panel and hands the strip to the base as HotSpot.
 * The enter, leave and drop overrides only show or collapse the overlay.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObveNor.Silverlight.Controls.DragDrop;

namespace ObveNor.Silverlight.Controls
{
    internal class UpperHighlightingDropZone : GARBEBEXDropZoneBase
    {
        private readonly Border _highlightingBorder;
        private readonly Grid _hotSpot;

        public UpperHighlightingDropZone(IDragDropTarget source, Rect dimensions, Thickness dropZoneOffsets) 
            : base(source, dimensions, dropZoneOffsets)
        {
            // Hit testing is off so the overlay never takes pointer input from what lies beneath
            // it. It stays collapsed until the zone is entered.
            _highlightingBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(TargetVisualTransparancy, 200, 200, 200)),
                BorderThickness = new Thickness(DefaultBorderThickness),
                BorderBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0)),
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed
            };
            // A transparent brush, unlike a null one, keeps the otherwise empty grid hit-testable
            // in Silverlight.
            _hotSpot = new Grid
            {
                Background = new SolidColorBrush(Colors.Transparent),
                VerticalAlignment = VerticalAlignment.Top
            };
            Init();
        }

        private void Init()
        {
            ((Panel)DropZoneUI).Background = null;
            // Strip height is the target height scaled by DropTargetRelativeSize and then passed
            // through AdjustedTargetSize. The top margin moves the strip down by the zone's top
            // offset.
            _hotSpot.Height = AdjustedTargetSize(TargetDimensions.Height*DropTargetRelativeSize);
            _hotSpot.Margin = new Thickness(0, DropZoneOffsets.Top, 0, 0);

            ((Panel)DropZoneUI).Children.Add(_highlightingBorder);
            ((Panel) DropZoneUI).Children.Add(_hotSpot);

            HotSpot = _hotSpot;
        }

        protected override void OnDropZoneEntered()
        {
            _highlightingBorder.Visibility = Visibility.Visible;
        }

        protected override void OnDropZoneLeave()
        {
            _highlightingBorder.Visibility = Visibility.Collapsed;
        }

        protected override void OnDropZoneDropped()
        {
            _highlightingBorder.Visibility = Visibility.Collapsed;
        }
    }
}
