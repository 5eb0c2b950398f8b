using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ObveNor.Silverlight.Controls.Draggable
{
    /// <summary>
    /// Provides the base implementation for a class that can register FrameworkElements
    /// as draggable and/or handles for other FrameworkElements.
    /// </summary>
    public abstract class DraggableBase:IDisposable
    {
        #region Fields
        private IDisposable _rxMouseMove;
        private System.Windows.Controls.Panel _rootPanelInternal;
        private readonly Dictionary<FrameworkElement, IDraggable> _clickTargetLookup = new Dictionary<FrameworkElement, IDraggable>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DraggableBase"/> class.
        /// </summary>
        protected DraggableBase()
        {
            // The parameterless constructor requires the app's RootVisual to be a Panel.
            var root = Application.Current.RootVisual as Panel;
            if(root==null)
                throw new DraggableException(null, "Application.Current.RootVisual must be of type Panel if default constructor is used.");
            RootPanel = root;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DraggableBase"/> class.
        /// </summary>
        /// <param name="rootPanel">The root panel.</param>
        protected DraggableBase(Panel rootPanel)
        {
            if (rootPanel == null)
                throw new ArgumentNullException("rootPanel");
            RootPanel = rootPanel;
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when [drag started].
        /// </summary>
        protected event EventHandler<DraggableEventArgs> DragStarted;

        /// <summary>
        /// Occurs when [drag completed].
        /// </summary>
        protected event EventHandler<DraggableEventArgs> DragCompleted;
        #endregion

        #region Event Triggers

        /// <summary>
        /// Called when [drag started] by the DraggableBase class or subclass.
        /// </summary>
        /// <param name="draggable">The window.</param>
        protected virtual void OnDragStarted(IDraggable draggable)
        {
            if (DragStarted != null)
                DragStarted(this, new DraggableEventArgs(draggable));
        }

        /// <summary>
        /// Called when [drag completed] by the DraggableBase class or subclass.
        /// </summary>
        /// <param name="draggable">The window.</param>
        protected virtual void OnDragCompleted(IDraggable draggable)
        {
            if (DragCompleted != null)
                DragCompleted(this, new DraggableEventArgs(draggable));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the click target lookup.
        /// </summary>
        /// <value>The click target lookup.</value>
        protected Dictionary<FrameworkElement, IDraggable> ClickTargetLookup
        {
            get { return _clickTargetLookup; }
        }

        /// <summary>
        /// Gets or sets the click point.
        /// </summary>
        /// <value>The click point.</value>
        protected Point ClickPoint { get; set; }

        /// <summary>
        /// Gets or sets the captured element.
        /// </summary>
        /// <value>The captured element.</value>
        protected FrameworkElement CapturedElement { get; set; }
        /// <summary>
        /// Gets or sets the current transform delegate.
        /// </summary>
        /// <value>The current transform delegate.</value>
        protected TransformDelegate CurrentTransformDelegate { get; set; }

        /// <summary>
        /// Gets or sets the root panel.
        /// </summary>
        /// <value>The root panel.</value>
        protected System.Windows.Controls.Panel RootPanel
        {
            get
            {
                return _rootPanelInternal;
            }
            set
            {
                _rootPanelInternal = value;
                InitializeRootPanel();
            }
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Initializes the root panel.  Only applies when RootPanel is set.
        /// </summary>
        private void InitializeRootPanel()
        {
            // Setting a new root panel ends any drag in progress and replaces the mouse-move
            // subscription so only one panel drives drags.
            CurrentTransformDelegate = null;
            if (_rxMouseMove != null)
                _rxMouseMove.Dispose();

            // Mouse moves are ignored unless a drag delegate is active.
            _rxMouseMove = Observable.FromEventPattern<MouseEventArgs>(RootPanel, "MouseMove")
                .Where(mouseMove => CurrentTransformDelegate != null)
                .Subscribe(RootPanelMouseMove);
            // A panel with no background does not get mouse events over empty space, so a
            // transparent brush is given to it.
            if(RootPanel.Background==null)
                RootPanel.Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Roots the panel mouse move.
        /// </summary>
        /// <param name="args">The <see cref="System.Reactive.EventPattern{MouseEventArgs}"/> instance containing the event data.</param>
        private void RootPanelMouseMove(System.Reactive.EventPattern<MouseEventArgs> args)
        {
            // The handle may have been unregistered during the drag.
            if (!ClickTargetLookup.ContainsKey(CapturedElement))
                return;
            FrameworkElement target = ClickTargetLookup[CapturedElement].DragElement;
            Point xy = args.EventArgs.GetPosition(target);
            // The group built here goes to the delegate; TransformDrag ignores it and adds a
            // translation to the render transform itself.
            var transformGroup = target.RenderTransform as TransformGroup;
            if (transformGroup == null)
            {
                transformGroup = new TransformGroup();
                transformGroup.Children.Add(target.RenderTransform);
            }
            CurrentTransformDelegate.Invoke(target, xy, transformGroup);
        }


        protected delegate void TransformDelegate(FrameworkElement f, Point p, TransformGroup g);

        protected void TransformDrag(FrameworkElement target, Point xy, TransformGroup g)
        {
            // Subtracting the point where the grab began keeps the cursor at the same spot on the
            // element.
            target.RelativeTransformPositionTo(new Point(xy.X - ClickPoint.X, xy.Y - ClickPoint.Y));   
        }


        /// <summary>
        /// Registers the draggable.
        /// </summary>
        /// <param name="draggableToRegister">The draggable to register.</param>
        protected void RegisterDraggable(IDraggable draggableToRegister)
        {
            if (draggableToRegister.DragElement == null)
                throw new DraggableException(draggableToRegister, "Window Element is null or otherwise not defined.");
            
            // With no separate handle, the element itself is the handle; unregistering must use
            // the same key.
            var dragHandle = draggableToRegister.DragHandle ?? draggableToRegister.DragElement;
            // Each handle is registered once, so its handler is never attached twice.
            if (ClickTargetLookup.ContainsKey(dragHandle)) return;
            dragHandle.MouseLeftButtonDown += DragMouseLeftButtonDown;
            ClickTargetLookup.Add(dragHandle, draggableToRegister);
        }


        /// <summary>
        /// Registers the draggable.
        /// </summary>
        /// <param name="draggableToUnRegister">The draggable to un register.</param>
        protected void UnRegisterDraggable(IDraggable draggableToUnRegister)
        {
           
            var dragHandle = draggableToUnRegister.DragHandle ?? draggableToUnRegister.DragElement;
            if (!ClickTargetLookup.ContainsKey(dragHandle)) return;
            dragHandle.MouseLeftButtonDown -= DragMouseLeftButtonDown;
            ClickTargetLookup.Remove(dragHandle);
        }

        /// <summary>
        /// Overridable Handler for DragMouseLeftButtonDown.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected virtual void DragMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set before finalizing; FinalizeLeftMouseButtonDown clears it if dragging is
            // disabled.
            CurrentTransformDelegate = TransformDrag;
            FinalizeLeftMouseButtonDown((FrameworkElement)sender, e);
        }

        /// <summary>
        /// Finalizes the left mouse button down.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected virtual void FinalizeLeftMouseButtonDown(FrameworkElement element, MouseEventArgs e)
        {
            IDraggable draggable = ClickTargetLookup[element];
            if (!draggable.DragEnabled)
            {
                CurrentTransformDelegate = null;
                return;
            }

            CapturedElement = element;
            ClickPoint = e.GetPosition(draggable.DragElement);

            // Release and leave are watched on the root panel so a drag ends even when the pointer
            // is off the handle.
            RootPanel.MouseLeftButtonUp += RootPanelMouseLeftButtonUp;
            RootPanel.MouseLeave += RootPanelMouseLeave;
            OnDragStarted(draggable);
            draggable.OnDragStarted();
        }

        /// <summary>
        /// Handler for RootPanelMouseLeftButtonUp.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected virtual void RootPanelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            FinalizeMouseButtonUp();
            CurrentTransformDelegate = null;
        }

        /// <summary>
        /// Finalizes the mouse button up.
        /// </summary>
        internal virtual void FinalizeMouseButtonUp()
        {
            // Each detach is guarded on its own so a failure in the first still lets the second
            // run and the drag-completed events fire.
            try
            {
                RootPanel.MouseLeftButtonUp -= RootPanelMouseLeftButtonUp;
            }
            catch{}
            try
            {
                RootPanel.MouseLeave -= RootPanelMouseLeave;
            }
            catch{}
            finally
            {
                if (ClickTargetLookup.ContainsKey(CapturedElement))
                {
                    var draggable = ClickTargetLookup[CapturedElement];
                    OnDragCompleted(draggable);
                    draggable.OnDragEnded();
                }
            }
        }

        /// <summary>
        /// Handler for RootPanelMouseLeave.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        protected virtual void RootPanelMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the root panel ends the drag the same way a button release does.
            CurrentTransformDelegate = null;
            FinalizeMouseButtonUp();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Each handle's handler is detached before the lookup is cleared, so a later click on
            // it starts nothing.
            foreach (var handle in ClickTargetLookup.Keys)
                handle.MouseLeftButtonDown -= DragMouseLeftButtonDown;
            ClickTargetLookup.Clear();
            _rxMouseMove.Dispose();
        }

        #endregion
    }
}
