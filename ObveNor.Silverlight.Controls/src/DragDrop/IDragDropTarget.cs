/*
 * Lets an element accept drops: it offers zones for given data, then gets enter, leave and drop
 * calls.
 */
using System.Collections.Generic;

namespace ObveNor.Silverlight.Controls.DragDrop
{
    public interface IDragDropTarget
    {
        IEnumerable<DropZoneBase> GetDropZones(object dropData);
        void OnDragDropEnter(DropZoneBase dropZone);
        void OnDragDropLeave();
        void OnDrop(DropZoneBase dropZone, object dropData);
    }
}
