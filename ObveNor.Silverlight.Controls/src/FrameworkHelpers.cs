/*
 * Extension methods that detach controls from their containers and put them back, using
 * PreviousContainerContext and stored properties to rebuild the layout. Removing a tab item
 * records its window's grid definitions, position and size on the tab item. When that window is
 * left empty, it is removed as well and the tab item is repointed at where the window came from.
 * Restoring a tab item either reinserts it into its old tab window or wraps it in a new tab
 * window, which Restore(WindowBase) puts back into a stack panel or floats in the LayoutContext.
 */
using System;
using System.Windows;

namespace ObveNor.Silverlight.Controls
{
    public static class FrameworkHelpers
    {
        /// <summary>
        /// Detaches the control only when it has a ContainerContext; with none it is returned
        /// unchanged.
        /// </summary>
        public static ControlBase Remove(this ControlBase control)
        {
            if (control.ContainerContext != null)
                control.ContainerContext.RemoveChild(control);
            return control;
        }

        /// <summary>
        /// The cast selects the ControlBase overload; without it this call would bind to this same
        /// method and recurse.
        /// </summary>
        public static WindowBase Remove(this WindowBase control)
        {
            ((ControlBase)control).Remove();
            return control;
        }

        /// <summary>
        /// A menu is closed rather than detached from a container.
        /// </summary>
        public static Menu Remove(this Menu control)
        {
            control.CloseMenu();
            return control;
        }
        
        /// <summary>
        /// Precondition: the tab item must sit in its ContainerContext's Children, otherwise it
        /// throws before anything changes.
        /// </summary>
        public static GARBEBEXTabItem Remove(this GARBEBEXTabItem control)
        {
            if(!control.IsChildOfContainerContext())
                throw new GARBEBEXControlException(
                    "Expected control to be a child its' ContainerContext, or ContainerContext may be null.");
            // RemoveChild must leave PreviousContainerContext pointing at the container just left,
            // since the following lines reach the tab item's window through it.
            control.ContainerContext.RemoveChild(control);

            //which will be the windowbase
            control.StoreWindowProperties(control.PreviousContainerContext.ContainerContext as WindowBase);

            // When the window has no tabs left it is removed too. The tab item takes over the
            // window's own previous context if that was a GARBEBEXStackPanel, so Restore can
            // rebuild a window in that panel. Otherwise the context is cleared and Restore will
            // float a new window instead.
            if (control.PreviousContainerContext.ContainerContext.Children.Count == 0)
            {
                control.PreviousContainerContext.ContainerContext.Remove();

                if (control.PreviousContainerContext.ContainerContext.PreviousContainerContext.ContainerContext is GARBEBEXStackPanel)
                {
                    control.PreviousContainerContext = control.PreviousContainerContext.ContainerContext.PreviousContainerContext;
                }
                else
                {
                    control.PreviousContainerContext = null;
                }
            }

            return control;
        }

        /// <summary>
        /// With no previous context the window floats: it is set to Floating and added to
        /// LayoutContext, which must be non-null or this throws.
        /// </summary>
        public static WindowBase Restore(this WindowBase control)
        {
            if (control.PreviousContainerContext == null)
            {
                var layoutContext = control.LayoutContext;
                if(layoutContext==null)
                    throw new GARBEBEXControlException("Expected LayoutContext to be non-null.");
                control.VisualState = WindowLayoutState.Floating;
                layoutContext.AddChild(control);
            }
            else
            {
                // Append when the saved Index is past the current child count or the item was
                // last, else insert at Index. Example: Index 4 with 3 children left appends; Index
                // 1 with 3 children, not last, inserts at position 1.
                if (control.PreviousContainerContext.Index > control.PreviousContainerContext.ContainerContext.Children.Count || control.PreviousContainerContext.WasLastItemInContainer )
                {
                        control.PreviousContainerContext.ContainerContext.AddChild(control);
                }
                else
                {
                        control.PreviousContainerContext.ContainerContext.InsertChild(control.PreviousContainerContext.Index,control);
                }
            }
            return control;
        }

        public static GARBEBEXTabItem Restore(this GARBEBEXTabItem control)
        {
            // A missing previous context, or a previous tab window that no longer has a
            // ContainerContext, leaves nothing to rejoin. So a new tab window with a fresh Guid as
            // WindowID is built around the tab item, given its stored size, position and grid
            // definitions and its LayoutContext, and placed by Restore(WindowBase).
            if (control.PreviousContainerContext == null ||(control.PreviousContainerContext.ContainerContext.ContainerContext==null))
            {
                var newContainerWindow = new GARBEBEXTabWindow()
                                            {
                                                WindowID = Guid.NewGuid().ToString()
                                            };
                newContainerWindow.AssignStoredWindowProperties(control).AddChild(control);
                newContainerWindow.LayoutContext = control.LayoutContext;
                newContainerWindow.Restore();
            }
            else
            {
                // The previous context is a stack panel when Remove also removed the emptied
                // window; the new window inherits that context so Restore(WindowBase) puts it back
                // in the panel by the index rule.
                if (control.PreviousContainerContext.ContainerContext is GARBEBEXStackPanel)
                {
                    var newContainerWindow = new GARBEBEXTabWindow()
                    {
                        WindowID = Guid.NewGuid().ToString()
                    };
                    newContainerWindow.AssignStoredWindowProperties(control).AddChild(control);
                    newContainerWindow.LayoutContext = control.LayoutContext;
                    newContainerWindow.PreviousContainerContext = control.PreviousContainerContext;
                    newContainerWindow.Restore();
                }
                else
                {
                    // The old tab window still exists, so the tab item rejoins it directly by the
                    // same index rule as Restore(WindowBase); any other container type throws.
                    if(control.PreviousContainerContext.ContainerContext is GARBEBEXTabWindow)
                    {
                        if(control.PreviousContainerContext.Index > control.PreviousContainerContext.ContainerContext.Children.Count || control.PreviousContainerContext.WasLastItemInContainer)
                        {
                            control.PreviousContainerContext.ContainerContext.AddChild(control);
                        }
                        else
                        {
                            control.PreviousContainerContext.ContainerContext.InsertChild(control.PreviousContainerContext.Index,control);
                        }
                        return control;
                    }
                    
                    throw new GARBEBEXControlException("Previous ContainerContext for GARBEBEXTabItem is not of expected Type");
                }
        
            }
            return control;
        }

        /// <summary>
        /// Short-circuits on a null ContainerContext, so a detached control gives false instead of
        /// throwing.
        /// </summary>
        public static bool IsChildOfContainerContext(this ControlBase control)
        {
            return control.ContainerContextSet() && control.ContainerContext.Children.Contains(control);
        }

        #region Private Helpers

        /// <summary>
        /// Copies the window's grid definitions, its position relative to the LayoutContext's
        /// RootVisual as Canvas.Left and Canvas.Top, and its width and height onto the control; a
        /// window without a ContainerContext stores nothing.
        /// </summary>
        private static ControlBase StoreWindowProperties(this ControlBase control, WindowBase targetWindow)
        {
            if (targetWindow.ContainerContextSet())
            {
                control.StoreProperty(GARBEBEXStackPanel.ColumnDefinitionProperty, GARBEBEXStackPanel.GetColumnDefinition(targetWindow), true);
                control.StoreProperty(GARBEBEXStackPanel.RowDefinitionProperty, GARBEBEXStackPanel.GetRowDefinition(targetWindow), true);
                var position = targetWindow.GetPosition(control.LayoutContext.RootVisual);
                control.StoreProperty(System.Windows.Controls.Canvas.LeftProperty, position.X, true);
                control.StoreProperty(System.Windows.Controls.Canvas.TopProperty, position.Y, true);
                control.StoreProperty(FrameworkElement.WidthProperty, targetWindow.Width, true);
                control.StoreProperty(FrameworkElement.HeightProperty, targetWindow.Height, true);
            }
            return control;
        }

        /// <summary>
        /// Reads back what StoreWindowProperties saved. Grid definitions are copied into new
        /// definition objects carrying only Width or Height, so the window never holds the stored
        /// instance. The stored Canvas.Left and Canvas.Top become XOffset and YOffset.
        /// </summary>
        private static WindowBase AssignStoredWindowProperties(this WindowBase control, ControlBase controlToRestoreFrom)
        {
            var attachedColumnDefinition = controlToRestoreFrom.RetrieveProperty<System.Windows.Controls.ColumnDefinition>(GARBEBEXStackPanel.ColumnDefinitionProperty);
            var attachedRowDefinition = controlToRestoreFrom.RetrieveProperty<System.Windows.Controls.RowDefinition>(GARBEBEXStackPanel.RowDefinitionProperty);

            if (attachedColumnDefinition != null)
            {
                var columnDefinition = new System.Windows.Controls.ColumnDefinition
                {
                    Width = attachedColumnDefinition.Width
                };
                GARBEBEXStackPanel.SetColumnDefinition(control, columnDefinition);
            }
            if (attachedRowDefinition != null)
            {
                var rowDefinition = new System.Windows.Controls.RowDefinition
                {
                    Height = attachedRowDefinition.Height
                };
                GARBEBEXStackPanel.SetRowDefinition(control, rowDefinition);
            }
            control.XOffset = controlToRestoreFrom.RetrieveProperty<double>(System.Windows.Controls.Canvas.LeftProperty);
            control.YOffset = controlToRestoreFrom.RetrieveProperty<double>(System.Windows.Controls.Canvas.TopProperty);
            control.Width = controlToRestoreFrom.RetrieveProperty<double>(FrameworkElement.WidthProperty);
            control.Height = controlToRestoreFrom.RetrieveProperty<double>(FrameworkElement.HeightProperty);
            return control;
        }

        private static bool ContainerContextSet(this ControlBase control)
        {
			return control.ContainerContext != null;
        }

        #endregion
    }
}
