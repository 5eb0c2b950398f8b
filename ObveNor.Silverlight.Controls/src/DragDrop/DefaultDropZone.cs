/*
 * Drop zone that makes its hot spot hit-testable and does nothing on enter, leave or drop, so only
 * the base class behaviour applies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObveNor.Silverlight.Controls.DragDrop
{
    public class DefaultDropZone : DropZoneBase
    {
        /// <summary>
        /// HotSpot must be a Grid or this cast throws; a transparent brush, unlike a null
        /// background, lets the empty area receive mouse events.
        /// </summary>
        public DefaultDropZone(IDragDropTarget source, Rect dimensions, Thickness dropZoneOffsets)
            : base(source, dimensions, dropZoneOffsets)
        {
            ((Grid) HotSpot).Background = new SolidColorBrush(Colors.Transparent);
        }

        #region Overrides of DropZoneBase

        protected override void OnDropZoneEntered()
        {
            
        }

        /// <summary>
        /// Called when [drop zone leave].
        /// </summary>
        protected override void OnDropZoneLeave()
        {
        }

        /// <summary>
        /// Called when [drop zone dropped].
        /// </summary>
        protected override void OnDropZoneDropped()
        {
        }

        #endregion
    }
}
