/*
 * A menu bar that shows one title per child Menu and opens the matching Menu as a popup when its
 * title is clicked, or hovered while another menu is open. Whenever the children change, the Menu
 * children are copied into Titles in order and pointed back at the strip. After the first layout
 * pass of the inner ItemsControl, each generated title Grid gets mouse handlers. Opening a menu
 * hides the others, turns off hit testing on the other LayoutContext children and lays a
 * transparent cover button under the popup; clicking the cover or the title wrapper closes
 * everything. Inside a WindowBase, transparent proxy grids are also placed over the other titles.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using ObveNor.Silverlight.Controls.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Expression.Interactivity.Core;

namespace ObveNor.Silverlight.Controls {
	/// <summary>
	/// A GARBEBEXMenuStrip Control
	/// </summary>
	[ContentProperty("Children")]
	[TemplatePart(Name = GARBEBEXMenuStripRoot, Type = typeof(Grid)), TemplatePart(Name = GARBEBEXMenuStripTitleWrapper, Type = typeof(Grid)), TemplatePart(Name = GARBEBEXMenuStripContentPresenter, Type = typeof(ContentPresenter))]
	public class GARBEBEXMenuStrip : MenuBase {
		#region Private Members
		/// <summary>
		/// The template must name its parts with these string values, which differ from the
		/// constant names; OnApplyTemplate looks them up by these strings.
		/// </summary>
		private const string GARBEBEXMenuStripRoot = "LUCALUCAMenuStripRoot";
		private const string GARBEBEXMenuStripContentPresenter = "LUCALUCAMenuStripContentPresenter";
		private const string GARBEBEXMenuStripTitleWrapper = "LUCALUCAMenuStripTitleWrapper";
		private ItemsControl _ic;
		/// <summary>
		/// Stays false until the LayoutUpdated handler is attached, so a later load can retry if no
		/// ItemsControl was found yet.
		/// </summary>
		private bool _icEventSet;
		/// <summary>
		/// True while a menu opened by this strip is showing; in that state, entering another title
		/// opens its menu instead of only highlighting it.
		/// </summary>
		private bool _hoverShow;
		private Grid _GARBEBEXMenuStripRoot;
		private ContentPresenter _GARBEBEXMenuStripContentPresenter;
		/// <summary>
		/// Set in IcLoaded when the strip sits inside a WindowBase; ShowMenu then also adds proxy
		/// grids.
		/// </summary>
		private bool _isWindowBaseMenu = false;
		private Grid _GARBEBEXMenuStripTitleWrapper;
		#endregion
		#region Public Members
		/// <summary>
		/// The panel that popups and proxies are added to; ShowMenu and HideAllMenus must use the
		/// same panel.
		/// </summary>
		internal Panel MenuLayer { get; private set; }
		/// <summary>
		/// Invisible click catcher placed behind an open menu; clicking it closes the strip's
		/// menus.
		/// </summary>
		readonly Button _cover = new Button();
		/// <summary>
		/// Identifies the ObveNor.Silverlight.Controls.GARBEBEXMenuStrip.Titles dependency property.
		/// </summary>
		public static readonly DependencyProperty TitlesProperty = DependencyProperty.Register("Titles", typeof(ObservableCollection<string>), typeof(GARBEBEXMenuStrip), new PropertyMetadata(null));

		public static readonly DependencyProperty GARBEBEXMenuStripContentProperty = DependencyProperty.Register("GARBEBEXMenuStripContent", typeof(FrameworkElement), typeof(GARBEBEXMenuStrip), new PropertyMetadata(null));
		#endregion
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the GARBEBEXMenuStrip control.
		/// </summary>
		public GARBEBEXMenuStrip() {
			DefaultStyleKey = typeof(GARBEBEXMenuStrip);
			// The dependency property defaults to null, so each instance gets its own collection
			// for UpdateStripLayout to clear and fill.
			Titles = new ObservableCollection<string>();
			Grid.SetRow(_cover, 1);
		}

		#endregion

		protected override void OnLoaded() {
			base.OnLoaded();
			UpdateStripLayout();
			if (LayoutContext != null) {
				MenuLayer = LayoutContext.RootVisual;
				Grid.SetRow(_cover, 1);
			}
			// The style's template is only a transparent Grid, so the cover takes clicks without
			// drawing anything.
			var st = (Style) System.Windows.Markup.XamlReader.Load(@"<Style xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"" x:Key=""invisiblePlainButton"" TargetType=""Button""><Setter Property=""Template""><Setter.Value><ControlTemplate TargetType=""Button""><Grid Background=""Transparent""></Grid></ControlTemplate></Setter.Value></Setter></Style>");
			_cover.Style = st;
			Grid.SetColumn(_cover, 99);
			// A large row span lets the cover stretch to the last row of whatever grid hosts it.
			Grid.SetRowSpan(_cover, 99);
			// Title grids exist only after the ItemsControl generates them, so wiring waits for
			// its LayoutUpdated event.
			if (_icEventSet) return;
			_ic = SilverlightHelpers.FindElement<ItemsControl>(this);
			if (_ic == null) return;
			_ic.LayoutUpdated += IcLayoutUpdated;
			_icEventSet = true;
		}

		private void IcLayoutUpdated(object sender, EventArgs e) {
			// LayoutUpdated fires on every layout pass; unsubscribing first makes IcLoaded run
			// once.
			_ic.LayoutUpdated -= IcLayoutUpdated;
			IcLoaded();
		}

		private void UpdateStripLayout() {
			// Rebuilt from scratch in CorrectChildren order, so a title's index in Items equals
			// its Menu's index in CorrectChildren.
			Titles.Clear();

			CorrectChildren.ToObservable().Subscribe(c => {
				Titles.Add((c as Menu).Title);
				// Setting the parent lets FindGARBEBEXMenuStrip walk up from any nested menu to
				// this strip.
				c.ParentMenuElement = this;
			});
		}

		/// <summary>
		/// Only Menu children, copied to a list; the index i captured by the title handlers refers
		/// to this list.
		/// </summary>
		private IEnumerable<MenuBase> CorrectChildren {
			get { return Children.Where(o => o is Menu).ToList(); }
		}

		private void IcLoaded() {
			if (SilverlightHelpers.FindParentByType<WindowBase>(this) != null) {
				_isWindowBaseMenu = true;
				// Row 0 makes the cover span the title row too, which is why the proxy grids are
				// then needed to reach the other titles.
				Grid.SetRow(_cover, 0);
			}
			_GARBEBEXMenuStripTitleWrapper.MouseLeftButtonDown += (_, __) => {
				_hoverShow = false;
				HideAllMenus();
			};
			// Each grid's TextBlock text is looked up in Items to find its menu; with titles
			// "File" and "Edit", the "Edit" grid gets i = 1 and opens the second Menu child. With
			// duplicate titles, IndexOf returns the first position.
			_ic.FindAllElementsByType<System.Windows.Controls.Grid>().Subscribe(c => {
				var t = c.FindElement<TextBlock>().Text;
				int i = _ic.Items.IndexOf(t);
				c.MouseEnter += (d, __) => {
					if (_hoverShow) {
						ShowMenu(c, CorrectChildren.ElementAt(i) as Menu, true);
					} else {
						ExtendedVisualStateManager.GoToElementState(c, "Hover", true);
					}
				};
				c.MouseLeave += (d, __) => ExtendedVisualStateManager.GoToElementState(c, "Normal", true);
				c.MouseLeftButtonDown += (d, args) => {
					ShowMenu(c, CorrectChildren.ElementAt(i) as Menu, true);
					// Marking the event handled stops it from bubbling to ancestor handlers such
					// as the title wrapper's, which hides all menus.
					args.Handled = true;
				};
			});
		}

		/// <summary>
		/// The popup goes at the title's root position offset by (-1, -2); a title at (40, 0) puts
		/// the menu at (39, -2). The cover goes into the first Grid of LayoutContext when there is
		/// one, otherwise into MenuLayer.
		/// </summary>
		private void ShowMenu(FrameworkElement menuParent, Menu menuToShow, bool hideOtherMenus) {
			if (hideOtherMenus) HideAllMenus();
			var pos = menuParent.GetPosition(Application.Current.RootVisual);
			var f = new Point(pos.X - 1, pos.Y - 2);
			Panel m = (LayoutContext!=null) ? LayoutContext.FindElement<Grid>(): MenuLayer;
			ChangeLayoutHitTest(false);
			m.Children.Add(_cover);
			// CoverClick removes this subscription when it fires.
			_cover.Click += CoverClick;
			MenuLayer.Children.Add(menuToShow);
			menuToShow.AbsoluteTransformPositionTo(f, Application.Current.RootVisual);
			_hoverShow = true;
			if (_isWindowBaseMenu) AddProxyMenuUI(menuToShow);
		}

		private void AddProxyMenuUI(Menu currentMenu) {
			// On the dispatcher, a transparent grid 22 high and as wide as the title text is
			// placed 7 to the right of each other title, so a title at (60, 0) gets a proxy at
			// (67, 0). The proxy reuses the title's handlers, and its "proxy" tag lets
			// HideAllMenus remove it.
			_ic.FindAllElementsByType<System.Windows.Controls.Grid>().ObserveOnDispatcher().Subscribe(c => {
				var t = c.FindElement<TextBlock>();
				int i = _ic.Items.IndexOf(t.Text);
				var mi = CorrectChildren.ElementAt(i) as Menu;
				if (mi.Equals(currentMenu)) return;
				var pos = c.GetPosition(Application.Current.RootVisual);

				var f = new Point(pos.X + 7, pos.Y);
				var gr = new System.Windows.Controls.Grid { Background = new SolidColorBrush(Colors.Transparent), Width = t.ActualWidth, Height = 22, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Tag = "proxy" };
				gr.MouseEnter += (d, __) => {
					if (_hoverShow) {
						ShowMenu(c, CorrectChildren.ElementAt(i) as Menu, true);
					} else {
						ExtendedVisualStateManager.GoToElementState(c, "Hover", true);
					}
				};
				gr.MouseLeave += (d, __) => ExtendedVisualStateManager.GoToElementState(c, "Normal", true);
				gr.MouseLeftButtonDown += (d, args) => {
					ShowMenu(c, CorrectChildren.ElementAt(i) as Menu, true);
					args.Handled = true;
				};
				MenuLayer.Children.Add(gr);
				gr.AbsoluteTransformPositionTo(f, Application.Current.RootVisual);
			});
		}

		private void ChangeLayoutHitTest(bool setting) {
			if (LayoutContext!=null) {
				// Other strips are skipped, so their titles stay clickable while this strip's menu
				// is open.
				LayoutContext.Children.ToObservable().Where(o => !(o is GARBEBEXMenuStrip)).Subscribe(o => o.IsHitTestVisible = setting);
			}
		}

		private void CoverClick(object sender, System.Windows.RoutedEventArgs e) {
			// Unsubscribing here balances the subscription in ShowMenu, so one cover click resets
			// the strip once.
			_cover.Click -= CoverClick;
			ResetGARBEBEXMenuStrip(this);
		}

		private void HideAllMenus() {
			// Only menus owned by this strip and the proxy grids are removed. They are removed at once
			// from a copy of the list, so the layer is not changed while it is being enumerated and a
			// menu that ShowMenu adds right after is not already in the layer.
			MenuLayer.Children.Where(o => (o is MenuBase && (o as MenuBase).GARBEBEXMenuStripContext.Equals(this)) || (o is Grid && ((o as Grid).Tag is string && (o as Grid).Tag.ToString() == "proxy")) ).ToList().ForEach(o => MenuLayer.Children.Remove(o));
			// The cover is looked up in the same panel ShowMenu chose, and hit testing is restored
			// afterwards.
			Panel m = (LayoutContext!=null) ? LayoutContext.FindElement<Grid>(): MenuLayer;
			if (m.Children.Contains(_cover)) m.Children.Remove(_cover);
			ChangeLayoutHitTest(true);
		}

		/// <summary>
		/// Static so a nested menu can close the whole strip it belongs to; clearing _hoverShow
		/// makes hover highlight again instead of opening.
		/// </summary>
		internal static void ResetGARBEBEXMenuStrip(MenuBase source) {
			var m = FindGARBEBEXMenuStrip(source);
			m._hoverShow = false;
			m.HideAllMenus();
		}

		/// <summary>
		/// Follows ParentMenuElement links upward and returns null when the chain ends without
		/// reaching a strip.
		/// </summary>
		internal static GARBEBEXMenuStrip FindGARBEBEXMenuStrip(MenuBase source) {
			if (source is GARBEBEXMenuStrip) {
				return source as GARBEBEXMenuStrip;
			} else if (source.ParentMenuElement!=null) {
				return FindGARBEBEXMenuStrip(source.ParentMenuElement);
			}
			return null;
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			// MenuLayer starts as the template root grid; OnLoaded switches it to
			// LayoutContext.RootVisual when a layout context exists.
			MenuLayer = _GARBEBEXMenuStripRoot = GetTemplateChild(GARBEBEXMenuStripRoot) as Grid;
			_GARBEBEXMenuStripContentPresenter = GetTemplateChild(GARBEBEXMenuStripContentPresenter) as ContentPresenter;
			_GARBEBEXMenuStripTitleWrapper = GetTemplateChild(GARBEBEXMenuStripTitleWrapper) as Grid;
		}

		/// <summary>
		/// Called whenever the contents of the Children collection have changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			// Titles are rebuilt before the base class handles the change.
			UpdateStripLayout();
			base.OnCollectionChanged(e);
		}

		/// <summary>
		/// Gets or sets the ObservableCollection containing the Titles of the menus.
		/// </summary>
		public ObservableCollection<string> Titles {
			get { return (ObservableCollection<string>) GetValue(TitlesProperty); }
			set { SetValue(TitlesProperty, value); }
		}

		public FrameworkElement GARBEBEXMenuStripContent {
			get { return (FrameworkElement) GetValue(GARBEBEXMenuStripContentProperty); }
			set { SetValue(GARBEBEXMenuStripContentProperty, value); }
		}
	}
}
