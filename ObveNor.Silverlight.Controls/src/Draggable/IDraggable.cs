using System.Windows;

namespace ObveNor.Silverlight.Controls.Draggable
{
    /// <summary>
    /// specifies that a control has draggability
    /// </summary>
    public interface IDraggable
    {
        /// <summary>
        /// Gets whether or not the control has dragging enabled.
        /// </summary>
        /// <value>The drag enabled value.</value>
        bool DragEnabled { get; }

        /// <summary>
        /// Gets the drag handle.
        /// </summary>
        /// <value>The drag handle.</value>
        FrameworkElement DragHandle { get; }

        /// <summary>
        /// Gets the element which will be translated based on drag events
        /// </summary>
        /// <value>The drag element.</value>
        FrameworkElement DragElement { get; }

        /// <summary>
        /// Called when [drag ended].
        /// </summary>
        void OnDragEnded();

        /// <summary>
        /// Called when [drag started].
        /// </summary>
        void OnDragStarted();
    }
}
