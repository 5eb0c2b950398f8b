using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ObveNor.Silverlight.Controls.Common;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// Base of the library's controls: knows the container and the layout panel it sits in, runs
    /// OnLoaded/OnUnLoaded from Loaded/Unloaded and keeps values stored for a later restore.
    /// </summary>
    public class ControlBase : Control
    {
        private readonly Dictionary<DependencyProperty, object> _storedProperties = new Dictionary<DependencyProperty, object>();

        public ControlBase()
        {
            Loaded += (sender, e) => OnLoaded();
            Unloaded += (sender, e) => OnUnLoaded();
        }

        public event EventHandler Selected;

        public ContainerBase ContainerContext { get; set; }

        public PreviousContainerContextInfo PreviousContainerContext { get; set; }

        /// <summary>
        /// The layout panel the control was last loaded in; it is kept after the control is removed,
        /// since Restore reads it.
        /// </summary>
        public GARBEBEXLayoutPanel LayoutContext { get; set; }

        /// <summary>
        /// A control loaded in a layout panel belongs in its persistent registry, so it can be found
        /// again after it was removed.
        /// </summary>
        protected virtual void OnLoaded()
        {
            var layout = this.FindParentByType<GARBEBEXLayoutPanel>();
            if (layout == null) return;
            LayoutContext = layout;
            GARBEBEXLayoutPanel.PersistentControlRegistry.Add(this);
        }

        protected virtual void OnUnLoaded()
        {
        }

        protected void OnSelected()
        {
            if (Selected != null)
                Selected(this, EventArgs.Empty);
        }

        public void StoreProperty(DependencyProperty property, object value, bool overwrite)
        {
            if (overwrite || !_storedProperties.ContainsKey(property))
                _storedProperties[property] = value;
        }

        /// <summary>
        /// Gives the stored value, the property's default when nothing was stored, or the type's
        /// default when the value is not of that type.
        /// </summary>
        public T RetrieveProperty<T>(DependencyProperty property)
        {
            object value;
            if (!_storedProperties.TryGetValue(property, out value)) value = property.GetMetadata(GetType()).DefaultValue;
            return value is T ? (T)value : default(T);
        }
    }
}
