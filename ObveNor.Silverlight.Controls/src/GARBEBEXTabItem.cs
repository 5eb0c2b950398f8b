/*
 * A tab header control that keeps its own checked state and coordinates with sibling tabs in its
 * parent tab window. Checking one tab unchecks all its peers and raises it above them on a shared,
 * ever-growing z-index counter. Pressing on a tab in a window with more than one tab starts a
 * drag. While the button is held, hovering over a peer swaps the two tabs if reordering is
 * allowed. Leaving the window's drag handle instead moves the tab into a new window, if detaching
 * is allowed. Releasing the button ends the drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ObveNor.Silverlight.Controls
{
    #region TabItem

    [TemplateVisualState(Name = "UnChecked", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Checked", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseEnter", GroupName = "CommonStates")]
    [ContentProperty("Content")]
    public class GARBEBEXTabItem : ControlBase
    {
        /// <summary>
        /// Static, so every tab item in the application draws from one counter; each newly checked
        /// tab gets the next value and so stacks above all earlier ones.
        /// </summary>
        private static int _zindex;
        private bool _isChecked;
        #region DependencyProperty registration

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                "Title",
                typeof(string),
                typeof(GARBEBEXTabItem),
                new PropertyMetadata("no title")
                );

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register(
                "CloseButtonVisibility",
                typeof(Visibility),
                typeof(GARBEBEXTabItem),
                new PropertyMetadata(Visibility.Collapsed, OnCloseButtonVisbilityChanging)
                );

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                "Content",
                typeof(object),
                typeof(GARBEBEXTabItem),
                new PropertyMetadata(null)
                );

        #endregion

        public GARBEBEXTabItem()
            : base()
        {
            DefaultStyleKey = typeof(GARBEBEXTabItem);
        }

        /// <summary>
        /// Every item checks itself when loaded, which unchecks its peers, so the most recently
        /// loaded tab ends up selected.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            SetCheckedState(true);
        }

        private GARBEBEXTabWindow ParentWindow
        {
            get { return ContainerContext as GARBEBEXTabWindow; }
        }

        /// <summary>
        /// Yields every tab item in the parent window except this one, or nothing when the item has
        /// no tab window as its container.
        /// </summary>
        private IObservable<GARBEBEXTabItem> GetPeers()
        {
            if (ParentWindow == null) return Observable.Empty<GARBEBEXTabItem>();
            return ParentWindow.FindAllElementsByType<GARBEBEXTabItem>()
                .Where(p => !p.Equals(this));
        }

        #region Drag Event Subscriptions

        /// <summary>
        /// Drag handlers stay attached only between a left-button press and the next release or
        /// drag-handle exit; ClearDragEvents removes exactly the handlers added here.
        /// </summary>
        private void SetDragEvents()
        {
            if (ParentWindow == null) return;
            if (ParentWindow.AllowReorder)
            {
                // Hooking PeerMouseEnter on each peer means merely moving over another tab during
                // the drag swaps their positions.
                GetPeers().Subscribe(p => p.MouseEnter += PeerMouseEnter);
            }
            ParentWindow.DragHandle.MouseLeave += ChromeMouseLeave;
            ParentWindow.DragHandle.MouseLeftButtonUp += ChromeMouseLeftButtonUp;
        }

        private void ClearDragEvents()
        {
            if (ParentWindow == null) return;
            if (ParentWindow.AllowReorder)
            {
                GetPeers().Subscribe(p => p.MouseEnter -= PeerMouseEnter);
            }
            ParentWindow.DragHandle.MouseLeave -= ChromeMouseLeave;
            ParentWindow.DragHandle.MouseLeftButtonUp -= ChromeMouseLeftButtonUp;
        }

        #endregion

        private void ChromeMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClearDragEvents();
        }

        private void ChromeMouseLeave(object sender, MouseEventArgs e)
        {
            // Detaching runs first so the handlers are removed from the current window's peers and
            // drag handle before the tab is moved.
            ClearDragEvents();
            if (!((GARBEBEXTabWindow)ContainerContext).AllowDetachFrom) return;
            // The new window copies the old window's column width and row height from the stack
            // panel's attached definitions, so it takes the same size slot.
            ColumnDefinition c = GARBEBEXStackPanel.GetColumnDefinition(ContainerContext);
            RowDefinition r = GARBEBEXStackPanel.GetRowDefinition(ContainerContext);
            GARBEBEXTabWindow newWindow = new GARBEBEXTabWindow { WindowID = Guid.NewGuid().ToString() };
            if (c != null)
            {
                ColumnDefinition newCol = new ColumnDefinition { Width = c.Width };
                GARBEBEXStackPanel.SetColumnDefinition(newWindow, newCol);
            }
            if (r != null)
            {
                RowDefinition newRow = new RowDefinition { Height = r.Height };
                GARBEBEXStackPanel.SetRowDefinition(newWindow, newRow);
            }
            // The tab must leave its current window before it can be added as the child of the new
            // one.
            this.Remove();
            newWindow.AddChild(this);
            newWindow.AddAndDrag(LayoutContext);
        }

        private void PeerMouseEnter(object sender, MouseEventArgs e)
        {
            GARBEBEXTabItem item = sender as GARBEBEXTabItem;
            if (item == null) return;
            ((GARBEBEXTabWindow)ContainerContext).SwapItems(this, item);
        }

        /// <summary>
        /// The peer-unchecking branch runs only on an unchecked-to-checked transition, e.g.
        /// _isChecked false with isChecked true. Re-checking a checked tab or unchecking any tab
        /// just sets the visual state. Peers are called with false, so they never recurse back into
        /// this branch.
        /// </summary>
        internal void SetCheckedState(bool isChecked)
        {
            if (!(_isChecked || !isChecked))
            {
                GetPeers().Subscribe(i => i.SetCheckedState(false));
                Canvas.SetZIndex(this, _zindex += 1);
            }
            _isChecked = isChecked;
            VisualStateManager.GoToState(this, _isChecked ? "Checked" : "UnChecked", false);
        }

        #region Wrapped Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        #endregion

        /// <summary>
        /// Mirrors the changed value back into the CLR property from the static change callback.
        /// </summary>
        private static void OnCloseButtonVisbilityChanging(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((GARBEBEXTabItem)o).CloseButtonVisibility = (Visibility)e.NewValue;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts only exist after the template is applied, so the current checked
            // state is reapplied here.
            VisualStateManager.GoToState(this, _isChecked ? "Checked" : "UnChecked", false);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (ParentWindow == null) return;
            if (ParentWindow.Children.Count > 1)
            {
                SetDragEvents();
            }
            // The press is marked handled even when the tab is already checked. In that case it
            // only arms the drag and does not re-select or refresh the window's content.
            e.Handled = true;
            if (_isChecked) return;
            SetCheckedState(true);
            // The window is told to show this tab's content only after the peers have been
            // unchecked.
            ParentWindow.UpdateToContentItem(this);
            OnSelected();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            ClearDragEvents();
            e.Handled = true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Hover visuals apply only to unchecked tabs, so the Checked state is never
            // overwritten by MouseEnter or UnChecked.
            if(!_isChecked) VisualStateManager.GoToState(this, "MouseEnter", false);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if(!_isChecked) VisualStateManager.GoToState(this, "UnChecked", false);
            base.OnMouseLeave(e);
        }
    }

    #endregion
}
