namespace ObveNor.Silverlight.Controls.Draggable
{
    
    using System;

    public class DraggableException
        : Exception
    {
        private readonly string _message;
        private readonly IDraggable _draggable;

        /// <summary>
        /// Initializes a new instance of the <see cref="DraggableException" /> class.
        /// </summary>
        /// <param name="draggable">The draggable.</param>
        /// <param name="message">The message.</param>
        public DraggableException(IDraggable draggable, string message)
        {
            this._message = message;
            this._draggable = draggable;
        }

        /// <summary>
        /// Returns the element given to the constructor, which accepts null.
        /// </summary>
        public IDraggable Draggable
        {
            get { return this._draggable; }
        }

        /// <summary>
        /// Overridden because the base Exception never receives the message; returns the stored
        /// text unchanged, null included.
        /// </summary>
        public override string Message
        {
            get { return this._message; }
        }
    }
}
