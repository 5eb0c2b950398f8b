using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// Base of the menu strip, menus and menu items: a collection of child menu parts and the
    /// part it hangs from, up to the owning strip.
    /// </summary>
    public class MenuBase : ControlBase
    {
        private readonly ObservableCollection<MenuBase> _children = new ObservableCollection<MenuBase>();

        public MenuBase()
        {
            _children.CollectionChanged += (sender, e) => OnCollectionChanged(e);
        }

        public ObservableCollection<MenuBase> Children
        {
            get { return _children; }
        }

        public MenuBase ParentMenuElement { get; set; }

        public GARBEBEXMenuStrip GARBEBEXMenuStripContext
        {
            get { return GARBEBEXMenuStrip.FindGARBEBEXMenuStrip(this); }
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        }
    }
}
