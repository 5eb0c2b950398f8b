using System.Windows;
using ObveNor.Silverlight.Controls.Draggable;
using ObveNor.Silverlight.Controls.DragDrop;

namespace ObveNor.Silverlight.Controls.Windows
{
    /// <summary>
    /// generic window container type
    /// </summary>
    public interface IWindow : IDragDropSource, IDragDropTarget
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="IWindow"/> is resizable.
        /// </summary>
        /// <value><c>true</c> if resizable; otherwise, <c>false</c>.</value>
        bool ResizeEnabled { get; }

        /// <summary>
        /// Gets the height resize handle.
        /// </summary>
        /// <value>The height resize handle.</value>
        FrameworkElement HeightResizerTop { get; }

        /// <summary>
        /// Gets the height resize handle.
        /// </summary>
        /// <value>The height resize handle.</value>
        FrameworkElement HeightResizerBottom { get; }

        /// <summary>
        /// Gets the width resize handle.
        /// </summary>
        /// <value>The width resize handle.</value>
        FrameworkElement WidthResizerLeft { get; }

        /// <summary>
        /// Gets the width resize handle.
        /// </summary>
        /// <value>The width resize handle.</value>
        FrameworkElement WidthResizerRight { get; }

        /// <summary>
        /// Gets the top left corner resizer.
        /// </summary>
        /// <value>The top left corner resizer.</value>
        FrameworkElement ResizerTopLeft { get; }

        /// <summary>
        /// Gets the top right corner resizer.
        /// </summary>
        /// <value>The top right corner resizer.</value>
        FrameworkElement ResizerTopRight { get; }

        /// <summary>
        /// Gets the bottom right corner resizer.
        /// </summary>
        /// <value>The bottom right corner resizer.</value>
        FrameworkElement ResizerBottomRight { get; }

        /// <summary>
        /// Gets the bottom left corner resizer.
        /// </summary>
        /// <value>The bottom left corner resizer.</value>
        FrameworkElement ResizerBottomLeft { get; }

        /// <summary>
        /// Gets the minimum width of the window.
        /// </summary>
        /// <value>The minimum width of the window.</value>
        double MinimumWindowWidth { get; }

        /// <summary>
        /// Gets the minimum height of the window.
        /// </summary>
        /// <value>The minimum height of the window.</value>
        double MinimumWindowHeight { get; }
    }
}
