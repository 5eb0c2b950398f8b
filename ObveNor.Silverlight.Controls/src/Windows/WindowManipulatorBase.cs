/*
 * Extends the drag-and-drop manager so registered windows can be moved by dragging and resized by
 * up to eight edge and corner grips. Registering a window hooks each grip's mouse-down and records
 * the grip against its window in ClickTargetLookup; unregistering undoes both. A press runs
 * through FinalizeLeftMouseButtonDown, which either brings a dragged window to the front or starts
 * a resize, then captures the click point and listens on the root panel for release or leave.
 * FinalizeMouseButtonUp ends the gesture and raises the matching completion event. The resize
 * transforms turn pointer movement into width, height and translation, never below 50.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObveNor.Silverlight.Controls.DragDrop;
using ObveNor.Silverlight.Controls.Draggable;

namespace ObveNor.Silverlight.Controls.Windows
{
    public abstract class WindowManipulatorBase : DragDropManager
    {
        /// <summary>
        /// Cursor chosen by the last grip pressed. FinalizeLeftMouseButtonDown puts it on
        /// RootPanel, and resize completion resets it to the arrow.
        /// </summary>
        private Cursor _currentCursor;

        /// <summary>
        /// Raises the handler with this manager as sender, if anyone subscribed. A null win is
        /// passed on as is.
        /// </summary>
        private void OnWindowEvent(EventHandler<WindowManipulationEventArgs> handler, IWindow win)
        {
            if (handler != null) handler(this, new WindowManipulationEventArgs(win));
        }

        /// <summary>
        /// Base drag events are relayed as window events. args.Source is cast with as, so a source
        /// that is not an IWindow arrives as a null window.
        /// </summary>
        protected WindowManipulatorBase(Panel rootPanel) : base(rootPanel)
        {
            DragStarted +=
                (sender, args) => OnWindowEvent(WindowDragStart, args.Source as IWindow);
            DragCompleted +=
                (sender, args) => OnWindowEvent(WindowDragComplete, args.Source as IWindow);
        }

        /// <summary>
        /// Registers the window as both drag source and drop target. It then wires each grip that
        /// is not null and maps the grip to the window in ClickTargetLookup; the press and release
        /// paths use that map to find the window from the element pressed. Returns true on every
        /// path shown here.
        /// </summary>
        public bool RegisterWindow(IWindow window)
        {
            RegisterDragDropSource(window);
            RegisterDragDropTarget(window);

            if (window.WidthResizerRight != null)
            {
                window.WidthResizerRight.MouseLeftButtonDown += WidthResizerRightMouseLeftButtonDown;
                ClickTargetLookup.Add(window.WidthResizerRight, window);
            }
            if (window.HeightResizerBottom != null)
            {
                window.HeightResizerBottom.MouseLeftButtonDown +=
                    HeightResizerBottomMouseLeftButtonDown;
                ClickTargetLookup.Add(window.HeightResizerBottom, window);
            }
            if (window.WidthResizerLeft != null)
            {
                window.WidthResizerLeft.MouseLeftButtonDown += WidthResizerLeftMouseLeftButtonDown;
                ClickTargetLookup.Add(window.WidthResizerLeft, window);
            }
            if (window.HeightResizerTop != null)
            {
                window.HeightResizerTop.MouseLeftButtonDown += HeightResizerTopMouseLeftButtonDown;
                ClickTargetLookup.Add(window.HeightResizerTop, window);
            }
            if (window.ResizerTopLeft != null)
            {
                window.ResizerTopLeft.MouseLeftButtonDown += ResizerTopLeftMouseLeftButtonDown;
                ClickTargetLookup.Add(window.ResizerTopLeft, window);
            }
            if (window.ResizerTopRight != null)
            {
                window.ResizerTopRight.MouseLeftButtonDown += ResizerTopRightMouseLeftButtonDown;
                ClickTargetLookup.Add(window.ResizerTopRight, window);
            }
            if (window.ResizerBottomLeft != null)
            {
                window.ResizerBottomLeft.MouseLeftButtonDown += ResizerBottomLeftMouseLeftButtonDown;
                ClickTargetLookup.Add(window.ResizerBottomLeft, window);
            }
            if (window.ResizerBottomRight != null)
            {
                window.ResizerBottomRight.MouseLeftButtonDown +=
                    ResizerBottomRightMouseLeftButtonDown;
                ClickTargetLookup.Add(window.ResizerBottomRight, window);
            }
            return true;
        }

        /// <summary>
        /// Registers the window, then appends a translation by the given offsets to its DragElement
        /// so it starts shifted. Example: offsets (-5, 30) are clamped to (0, 30).
        /// </summary>
        public bool RegisterWindow(IWindow window, double xOffset, double yOffset)
        {
            var registered = RegisterWindow(window);
            if (!registered) return registered;

            // make sure the scroll offsets are positive 
            // to avoid negative transforms
            xOffset = xOffset < 0 ? 0 : xOffset;
            yOffset = yOffset < 0 ? 0 : yOffset;

            // An existing transform that is not a group becomes the new group's first child. The
            // offset then composes after it instead of replacing it.
            TransformGroup tg = window.DragElement.RenderTransform as TransformGroup;
            if (tg == null)
            {
                tg = new TransformGroup();
                tg.Children.Add(window.DragElement.RenderTransform);
            }

            var tsN = new TranslateTransform
            {
                X = xOffset
                , Y = yOffset
            };

            tg.Children.Add(tsN);
            window.DragElement.RenderTransform = tg;

            return registered;
        }

        /// <summary>
        /// Reverses RegisterWindow: detaches each grip's handler and drops its lookup entry,
        /// skipping grips that are null.
        /// </summary>
        public void UnregisterWindow(IWindow window)
        {
            UnRegisterDragDropSource(window);
            UnRegisterDragDropTarget(window);

            if (window.WidthResizerRight != null)
            {
                window.WidthResizerRight.MouseLeftButtonDown -= WidthResizerRightMouseLeftButtonDown;                
                ClickTargetLookup.Remove(window.WidthResizerRight);
            }
            if (window.HeightResizerBottom != null)
            {
                window.HeightResizerBottom.MouseLeftButtonDown -=
                    HeightResizerBottomMouseLeftButtonDown;
                ClickTargetLookup.Remove(window.HeightResizerBottom);
            }
            if (window.WidthResizerLeft != null)
            {
                window.WidthResizerLeft.MouseLeftButtonDown -= WidthResizerLeftMouseLeftButtonDown;
                ClickTargetLookup.Remove(window.WidthResizerLeft);
            }
            if (window.HeightResizerTop != null)
            {
                window.HeightResizerTop.MouseLeftButtonDown -= HeightResizerTopMouseLeftButtonDown;
                ClickTargetLookup.Remove(window.HeightResizerTop);
            }
            if (window.ResizerTopLeft != null)
            {
                window.ResizerTopLeft.MouseLeftButtonDown -= ResizerTopLeftMouseLeftButtonDown;
                ClickTargetLookup.Remove(window.ResizerTopLeft);
            }
            if (window.ResizerTopRight != null)
            {
                window.ResizerTopRight.MouseLeftButtonDown -= ResizerTopRightMouseLeftButtonDown;
                ClickTargetLookup.Remove(window.ResizerTopRight);
            }
            if (window.ResizerBottomLeft != null)
            {
                window.ResizerBottomLeft.MouseLeftButtonDown -= ResizerBottomLeftMouseLeftButtonDown;
                ClickTargetLookup.Remove(window.ResizerBottomLeft);
            }
            if (window.ResizerBottomRight != null)
            {
                window.ResizerBottomRight.MouseLeftButtonDown -=
                    ResizerBottomRightMouseLeftButtonDown;
                ClickTargetLookup.Remove(window.ResizerBottomRight);
            }
        }

        /// <summary>
        /// Unregisters every window first, so its resizers' handlers are detached with its handle's.
        /// </summary>
        public override void Dispose()
        {
            // ToList snapshots the windows first, because GetRegisteredWindows reads
            // ClickTargetLookup lazily and UnregisterWindow removes entries from it inside this
            // loop.
            foreach (var window in GetRegisteredWindows().ToList())
                UnregisterWindow(window);
            base.Dispose();
        }

        /// <summary>
        /// Lets subclasses raise WindowDragStart with this manager as sender.
        /// </summary>
        protected void OnWindowDragStart(IWindow win)
        {
            OnWindowEvent(WindowDragStart, win);
        }

        public event EventHandler<WindowManipulationEventArgs> WindowDragStart;

        public event EventHandler<WindowManipulationEventArgs> WindowDragComplete;

        /// <summary>
        /// Raised from FinalizeLeftMouseButtonDown only when the pressed window has ResizeEnabled
        /// set; WindowResizeComplete follows on the matching mouse-up.
        /// </summary>
        public event EventHandler<WindowManipulationEventArgs> WindowResizeStart;

        public event EventHandler<WindowManipulationEventArgs> WindowResizeComplete;

        /// <summary>
        /// Pre-incremented on every drag start, so the most recently grabbed window gets a Z index
        /// above every other window's and draws in front.
        /// </summary>
        protected int ZOrder { get; set; }

        /// <summary>
        /// Exposes _currentCursor to subclasses. The resize-complete path resets it to the arrow
        /// through this property.
        /// </summary>
        protected Cursor CurrentCursor
        {
            get { return _currentCursor; }
            set { _currentCursor = value; }
        }

        /// <summary>
        /// Each grip handler picks the cursor and transform delegate for its edge or corner, then
        /// shares FinalizeLeftMouseButtonDown. Corners pair top-left with bottom-right (SizeNWSE)
        /// and top-right with bottom-left (SizeNESW).
        /// </summary>
        private void WidthResizerRightMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeWE;
            CurrentTransformDelegate = TransformRight;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        private void HeightResizerBottomMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeNS;
            CurrentTransformDelegate = TransformDown;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        private void WidthResizerLeftMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeWE;
            CurrentTransformDelegate = TransformLeft;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        private void HeightResizerTopMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeNS;
            CurrentTransformDelegate = TransformUp;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        private void ResizerBottomRightMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeNWSE;
            CurrentTransformDelegate = TransformDownRight;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        private void ResizerBottomLeftMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeNESW;
            CurrentTransformDelegate = TransformDownLeft;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        private void ResizerTopRightMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeNESW;
            CurrentTransformDelegate = TransformUpRight;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        private void ResizerTopLeftMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _currentCursor = Cursors.SizeNWSE;
            CurrentTransformDelegate = TransformUpLeft;
            FinalizeLeftMouseButtonDown(sender as FrameworkElement, e);
        }

        /// <summary>
        /// Lets the base start a drag only for an element mapped to a window whose DragEnabled is
        /// true. Any other press returns without calling the base.
        /// </summary>
        protected override void DragMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null) return;
            var win = ClickTargetLookup[element] as IWindow;
            if (win == null) return;
            if (!win.DragEnabled)
            {
                return;
            }

            base.DragMouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// Shared end of every press, drag or resize. The caller must set CurrentTransformDelegate
        /// first, since it alone decides which branch runs, and CapturedElement and ClickPoint are
        /// set in both branches.
        /// </summary>
        protected override void FinalizeLeftMouseButtonDown(FrameworkElement element, MouseEventArgs e)
        {
            var win = ClickTargetLookup[element] as IWindow;
            if (win == null) return;

            // Any transform other than TransformDrag is a resize; a window with resizing disabled
            // disarms it and stops here, before the cursor or mouse handlers are set.
            if (CurrentTransformDelegate != TransformDrag)
            {
                if (!win.ResizeEnabled)
                {
                    CurrentTransformDelegate = null;
                    return;
                }

                OnWindowEvent(WindowResizeStart, win);
            }
            else
            {
                // set Z based on the dragdelegate
                // put front most
                Canvas.SetZIndex(win.DragElement, ++ZOrder);

                base.FinalizeLeftMouseButtonDown(element, e);

                OnWindowEvent(WindowDragStart, win);
            }

            // override cursor and capture mouse point
            // so that resize doesn't jump
            RootPanel.Cursor = _currentCursor;
            CapturedElement = element;
            ClickPoint = e.GetPosition(element);

            // capture mouse movements off the host
            RootPanel.MouseLeftButtonUp += RootPanelMouseLeftButtonUp;
            RootPanel.MouseLeave += RootPanelMouseLeave;
        }

        /// <summary>
        /// Corner transforms chain one horizontal and one vertical edge. TransformLeft and
        /// TransformUp add translations to g, so they receive it; TransformRight and TransformDown
        /// only set a size and ignore g, so they get null.
        /// </summary>
        protected void TransformUpLeft(FrameworkElement target, Point xy, TransformGroup g)
        {
            TransformLeft(target, xy, g);
            TransformUp(target, xy, g);
        }

        protected void TransformDownLeft(FrameworkElement target, Point xy, TransformGroup g)
        {
            TransformLeft(target, xy, g);
            TransformDown(target, xy, null);
        }

        protected void TransformUpRight(FrameworkElement target, Point xy, TransformGroup g)
        {
            TransformRight(target, xy, null);
            TransformUp(target, xy, g);
        }

        protected void TransformDownRight(FrameworkElement target, Point xy, TransformGroup g)
        {
            TransformRight(target, xy, null);
            TransformDown(target, xy, null);
        }

        protected void TransformRight(FrameworkElement target, Point xy, TransformGroup g)
        {
            // Width follows the pointer plus 2, floored at 50: xy.X 120 gives 122, and xy.X 30
            // gives 50.
            target.Width = 50 < xy.X + 2 ? xy.X + 2 : 50;
        }

        protected void TransformDown(FrameworkElement target, Point xy, TransformGroup g)
        {
            // Same rule for height: xy.Y 80 gives 82, and any xy.Y below 48 gives 50.
            target.Height = 50 < xy.Y + 2 ? xy.Y + 2 : 50;
        }

        /// <summary>
        /// Moving the left edge translates and resizes the window in opposite directions. Example:
        /// Width 200, ClickPoint.X 4 and xy.X -16 give a shift of -20 and Width 220. With xy.X 180
        /// the sum 200 - 176 = 24 falls under the floor, so Width becomes 50 and the shift is reset
        /// to 150.
        /// </summary>
        protected void TransformLeft(FrameworkElement target, Point xy, TransformGroup g)
        {
            TranslateTransform tsN = new TranslateTransform
                                         {
                                             X = xy.X - ClickPoint.X
                                         };

            // Each call appends one more TranslateTransform to g, so g must not be null and
            // earlier moves stay in the group.
            g.Children.Add(tsN);

            var newWidth = target.Width + -tsN.X > 50 ? target.Width + -tsN.X : 50;
            // At the floor of 50 the window shifts only by what its width changed.
            if (target.Width + -tsN.X < 50) tsN.X = target.Width - 50;

            target.Width = newWidth;
            target.RenderTransform = g;
        }

        /// <summary>
        /// Vertical counterpart of TransformLeft; here a null target or g throws
        /// ArgumentNullException. Example: Height 300, ClickPoint.Y 5 and xy.Y 45 give a shift of
        /// 40 and Height 260.
        /// </summary>
        protected void TransformUp(FrameworkElement target, Point xy, TransformGroup g)
        {
            if (target == null)
            {
                throw new System.ArgumentNullException("target");
            }
            if (g == null)
            {
                throw new System.ArgumentNullException("g");
            }
            TranslateTransform tsN = new TranslateTransform
                                         {
                                             Y = xy.Y - ClickPoint.Y
                                         };

            g.Children.Add(tsN);

            var newHeight = target.Height + -tsN.Y > 50 ? target.Height + -tsN.Y : 50;
            if (target.Height + -tsN.Y < 50) tsN.Y = target.Height - 50;

            target.Height = newHeight;
            target.RenderTransform = g;
        }

        /// <summary>
        /// Ends the gesture on mouse-up. A drag raises WindowDragComplete and leaves cleanup to the
        /// base. A resize detaches the root panel handlers itself and ignores any exception. Its
        /// finally block then raises WindowResizeComplete, disarms the delegate and restores the
        /// arrow cursor even if detaching throws.
        /// </summary>
        internal override void FinalizeMouseButtonUp()
        {
            if (CurrentTransformDelegate == TransformDrag)
            {
                // ContainsKey skips the event when the captured element is no longer mapped, for
                // example after its window was unregistered.
                if (ClickTargetLookup.ContainsKey(CapturedElement))
                    OnWindowEvent(WindowDragComplete, (IWindow) ClickTargetLookup[CapturedElement]);
                base.FinalizeMouseButtonUp();
            }
            else
            {
                try
                {
                    RootPanel.MouseLeftButtonUp -= RootPanelMouseLeftButtonUp;
                }
                catch
                {
                }

                try
                {
                    try
                    {
                        RootPanel.MouseLeave -= RootPanelMouseLeave;
                    }
                    catch
                    {
                        // ignore
                    }
                }
                finally
                {
                    if (ClickTargetLookup.ContainsKey(CapturedElement))
                        OnWindowEvent(WindowResizeComplete, (IWindow) ClickTargetLookup[CapturedElement]);
                    CurrentTransformDelegate = null;
                    RootPanel.Cursor = Cursors.Arrow;
                    CurrentCursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// A window appears once for each element mapped to it, so Distinct collapses the
        /// duplicates and OfType drops mapped values that are not windows. The result is lazy and
        /// reflects the lookup at the time it is enumerated.
        /// </summary>
        public IEnumerable<IWindow> GetRegisteredWindows()
        {
            return ClickTargetLookup.Values.Distinct().OfType<IWindow>();
        }

        /// <summary>
        /// Window mapped to CapturedElement, which every press sets, or null when the mapped value
        /// is not an IWindow.
        /// </summary>
        public IWindow LastDraggedWindow
        {
            get { return ClickTargetLookup[CapturedElement] as IWindow; }
        }
    }
}
