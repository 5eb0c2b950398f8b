/*
 * Adds drop data, preview options and a leave-in-place flag to a draggable, with a callback naming
 * its drop target.
 */
using ObveNor.Silverlight.Controls.Draggable;
using System.Windows;

namespace ObveNor.Silverlight.Controls.DragDrop
{
    public interface IDragDropSource : IDraggable
    {
        bool UsePreview { get; }

        Style PreviewStyle { get; }

        bool LeaveInPlace { get; }

        object DragDropData { get; }

        void OnDropped(IDragDropTarget target);
    }
}
