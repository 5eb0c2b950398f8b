namespace ObveNor.Silverlight.Controls.Draggable
{
    
    using System;

    public class DraggableException
        : Exception
    {
        private readonly string _message;
        private readonly IDraggable _win;

        /// <summary>
        /// Initializes a new instance of the <see cref="DraggableException" /> class.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="message">The message.</param>
        public DraggableException(IDraggable window, string message)
        {
            this._message = message;
            this._win = window;
        }

        /// <summary>
        /// Returns the element given to the constructor, which accepts null.
        /// </summary>
        public IDraggable Draggable
        {
            get { return this._win; }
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
