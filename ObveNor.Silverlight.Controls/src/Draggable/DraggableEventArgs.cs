/*
 * Carries the draggable item that a drag event concerns; Source is set once, in the constructor.
 */
using System;

namespace ObveNor.Silverlight.Controls.Draggable
{
    public class DraggableEventArgs : EventArgs
    {
        public IDraggable Source { get; private set; }

        public DraggableEventArgs(IDraggable draggable)
        {
            Source = draggable;
        }
    }
}
