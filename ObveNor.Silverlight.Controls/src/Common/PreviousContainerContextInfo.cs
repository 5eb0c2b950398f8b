using System;
using System.Linq;

namespace ObveNor.Silverlight.Controls.Common
{
    /// <summary>
    /// This class represents how the control was within it's last context.
    /// We need this information when three things are true:
    /// (1)	The control is no longer connected to an explicit ContainerContext (it is null)
    /// (2)	The control can still receive user input
    /// (3)	Another controller wants to privately control this control/container (the key word here is privately)
    /// </summary>
    public sealed class PreviousContainerContextInfo
    {
        public PreviousContainerContextInfo() {}
        public PreviousContainerContextInfo(ControlBase control)
        {
            // The control must currently sit in a container and be one of its children, otherwise
            // this throws.
            if (control.ContainerContext == null) throw new GARBEBEXControlException("Expected ContainerContext to be non-null.");
            if (!control.ContainerContext.Children.Contains(control)) throw new GARBEBEXControlException("Expected parameter 'control' to be a child of it's ContainerContext.");

            // Any earlier saved context on the control is cleared before a new one is recorded.
            if (control.PreviousContainerContext != null) control.PreviousContainerContext = null;
            this.ContainerContext = control.ContainerContext;
            this.Index = control.ContainerContext.Children.IndexOf(control);
            // For example, a control at index 2 of 3 children is marked as the last item.
            if (this.Index == control.ContainerContext.Children.Count - 1) this.WasLastItemInContainer = true;
        }

        #region Public Properties
        //	Store the Index of the control within its ContainerContext.Children.  We
        //	use this to re-insert the control within the last ContainerContext
        //	if we are reattached to a new ContainerContext and the old context cannot be found.
        public int Index { get; set; }

        //	If this was the last item within it's containers children, then we want to preserve
        //	that in case we are placed in a different context and we need to attachToLastContext.
        //	In the case that we are re-attached to a new context, and the old context cannot be found.
        public bool WasLastItemInContainer { get; set; }

        //	Store our last context so that we can attachToLastContext later if our child does not have
        //	an explicit context.
        public ContainerBase ContainerContext { get; set; }
        #endregion
    }
}
