/*
 * Puts a window into the dragging state on demand. It raises the window's z-order, switches the
 * shared transform delegate to dragging, notifies the window and the base class, captures the
 * handle and hooks root-panel mouse-up and mouse-leave handlers. Drop targets are built later,
 * after a short delay.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObveNor.Silverlight.Controls.Draggable;
using ObveNor.Silverlight.Controls.DragDrop;
using ObveNor.Silverlight.Controls.Windows;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// Implements the logic associated with manipulating windows and window layout (docking)
    /// </summary>
    internal class GARBEBEXWindowManipulator : Windows.WindowManipulatorBase
    {
        /// <summary>
        /// Time between forcing a drag and building drop targets.
        /// </summary>
        private readonly TimeSpan _dropTargetDelay = TimeSpan.FromSeconds(0.3);
        public GARBEBEXWindowManipulator(Panel rootPanel)
            : base(rootPanel)
        {
        }

        /// <summary>
        /// dragHandle must be a key in ClickTargetLookup whose value is an IWindow, or the lookup
        /// or cast throws.
        /// </summary>
        internal void ForceWindowDragState(FrameworkElement dragHandle, Point offset)
        {
            //determine the right ZOrder for the window (put "on-top")
            Canvas.SetZIndex(ClickTargetLookup[dragHandle].DragElement, ++ZOrder);

            //set the cursor
            CurrentCursor = Cursors.Arrow;

            CurrentTransformDelegate = TransformDrag;

            var window = (IWindow)ClickTargetLookup[dragHandle];
            window.OnDragStarted();
            OnWindowDragStart(window);

            RootPanel.Cursor = CurrentCursor;
            CurrentTransformDelegate = TransformDrag;
            CapturedElement = dragHandle;
            ClickPoint = SilverlightHelpers.GetPosition(dragHandle, RootPanel);
            // Adds the offset to the handle's position and clamps each axis at zero; for example,
            // X 10 with offset -15 gives 0.
            ClickPoint = new Point(ClickPoint.X + offset.X < 0 ? 0 : ClickPoint.X + offset.X, ClickPoint.Y + offset.Y < 0 ? 0 : ClickPoint.Y + offset.Y);
            RootPanel.MouseLeftButtonUp += RootPanelMouseLeftButtonUp;
            RootPanel.MouseLeave += RootPanelMouseLeave;

            // Fires once after the delay on the dispatcher; the as-cast gives null when the window
            // is not a drag source.
            Observable.Timer(_dropTargetDelay).ObserveOnDispatcher().Subscribe(c => GenerateDropTargets(ClickTargetLookup[dragHandle] as IDragDropSource));
        }
    }
}
