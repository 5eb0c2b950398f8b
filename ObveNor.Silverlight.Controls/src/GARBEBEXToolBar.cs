/*
 * A toolbar window that sizes its items and separators for its orientation and, while floating,
 * sizes itself to fit them. Orientation changes, loads, collection changes and AddChild each
 * re-run the orientation pass, which sets child sizes, and the dimension pass, which sets the
 * toolbar's own size. The NoUI state is replaced by Floating. If the template is applied again
 * after the first load, the children are moved out, the window is unregistered, the base template
 * is applied, and the children are re-added and the window registered again.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ObveNor.Silverlight.Controls.Windows;
using System.Linq;
using System.Collections.Generic;

namespace ObveNor.Silverlight.Controls {
	/// <summary>
	/// A Toolbar for a windowing environment
	/// </summary>
	[ContentProperty("Children")]
	[TemplateVisualState(Name = "NoUI", GroupName = "WindowDisplayMode")]
	[TemplateVisualState(Name = "Docked", GroupName = "WindowDisplayMode")]
	[TemplateVisualState(Name = "Normal", GroupName = "WindowDisplayMode")]
	public class GARBEBEXToolBar : WindowBase, IOrientingControl {
		const double DefaultToolbarItemSize = 55;
		/// <summary>
		/// Identifies the Orientation dependency property.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty =
			DependencyProperty.Register("Orientation", typeof(Orientation), typeof(GARBEBEXToolBar), new PropertyMetadata(Orientation.Horizontal, OnOrientationChanging));

		/// <summary>
		/// Identifies the ToolbarItemSize dependency property.
		/// </summary>
		public static readonly DependencyProperty ToolbarItemSizeProperty =
			DependencyProperty.Register("ToolbarItemSize", typeof(double), typeof(GARBEBEXToolBar), new PropertyMetadata(DefaultToolbarItemSize));

		/// <summary>
		/// Separates the first template application from later re-templating, which needs the
		/// children moved and the window re-registered.
		/// </summary>
		bool _firstLoadOccurred;

		/// <summary>
		/// Initializes a new instance of the GARBEBEXToolBar control.
		/// </summary>
		public GARBEBEXToolBar() {
			DefaultStyleKey = typeof(GARBEBEXToolBar);
		}

		void UpdateToolbarDimensions() {
			// Only a floating toolbar resizes itself.
			if (VisualState != WindowLayoutState.Floating) return;
			var separators = Children.Where(o => o is GARBEBEXToolBarSeparator);
			var items = Children.Where(o => o is GARBEBEXToolBarItem);
			// Each separator counts 10, each item ToolbarItemSize, plus 10; with 2 separators, 4
			// items and size 55 the length is 20 + 220 + 10 = 250, so a Horizontal toolbar becomes
			// 60 wide and 250 tall.
			double length = separators.Count() * 10 + items.Count() * ToolbarItemSize + 10;
			Width = (Orientation == Orientation.Horizontal) ? (ToolbarItemSize + 5) : length;
			Height = (Orientation == Orientation.Horizontal) ? length : (ToolbarItemSize + 5);
		}

		void UpdateToolbarOrientation() {
			var separators = Children.Where(o => o is GARBEBEXToolBarSeparator);
			var items = Children.Where(o => o is GARBEBEXToolBarItem);
			// Vertical gives separators 1 wide and one item tall; Horizontal swaps this. Items are
			// always made square.
			if (Orientation == Orientation.Vertical) {
				foreach (var separator in separators) {
					separator.Width = 1;
					separator.Height = ToolbarItemSize;
					separator.Margin = new Thickness(3, 3, 3, 3);
				}
			} else {
				foreach (var separator in separators) {
					separator.Width = ToolbarItemSize;
					separator.Height = 1;
					separator.Margin = new Thickness(3, 3, 3, 3);
				}
			}
			foreach (var item in items) {
				item.Width = item.Height = ToolbarItemSize;
			}
		}

		/// <summary>
		/// The orientation pass runs first, so children have their sizes before the toolbar's size
		/// is computed.
		/// </summary>
		private static void OnOrientationChanging(DependencyObject d, DependencyPropertyChangedEventArgs e){
			var tb = d as GARBEBEXToolBar;
			if (tb == null) return;
			tb.UpdateToolbarOrientation();
			tb.UpdateToolbarDimensions();
		}


		/// <summary>
		/// Gets or sets the Orientation of the toolbar. This is a dependency property.
		/// </summary>
		public Orientation Orientation {
			get { return (Orientation) GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the size in pixels of the toolbar items. This is a dependency property.
		/// </summary>
		public double ToolbarItemSize {
			get { return (double) GetValue(ToolbarItemSizeProperty); }
			set { SetValue(ToolbarItemSizeProperty, value); }
		}

		protected override void OnLoaded() {
			base.OnLoaded();
			UpdateToolbarOrientation();
			UpdateToolbarDimensions();
			if(!_firstLoadOccurred)_firstLoadOccurred = true;
		}

		/// <summary>
		/// NoUI sets VisualState to Floating directly, so the base handling is skipped for that
		/// state.
		/// </summary>
		protected override void SetVisualState(WindowLayoutState newState) {
			if (newState == WindowLayoutState.NoUI) {
				VisualState = WindowLayoutState.Floating;
			} else {
				base.SetVisualState(newState);
			}
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			base.OnCollectionChanged(e);
			UpdateToolbarDimensions();
			UpdateToolbarOrientation();
		}

		public override void AddChild(ControlBase childToAdd) {
			base.AddChild(childToAdd);
			UpdateToolbarDimensions();
			UpdateToolbarOrientation();
		}

		public override void OnApplyTemplate() {
			if (_firstLoadOccurred) {
				// Children are copied to a list before Clear so they can be re-added to the new
				// template.
				List<ControlBase> children = Children.ToList();
				Children.Clear();
				// Unregistering before base.OnApplyTemplate and registering again afterwards keeps
				// the window manipulator and dock events tied to the new template parts.
				LayoutContext.WindowManipulator.UnregisterWindow(this);
				UnRegisterDockEvents();
				base.OnApplyTemplate();
				foreach (var c in children) {
					AddChild(c);
				}
				// DragHandle is cleared before InitializeControlReferences runs against the new
				// template.
				DragHandle = null;
				InitializeControlReferences();
				LayoutContext.WindowManipulator.RegisterWindow(this);
				RegisterDockEvents();
			} else {
				base.OnApplyTemplate();
			}
		}

	}
	/// <summary>
	/// A plain styled control; the toolbar's orientation pass sets its width, height and margin.
	/// </summary>
	public class GARBEBEXToolBarSeparator : ControlBase {
		public GARBEBEXToolBarSeparator() {
			DefaultStyleKey = typeof(GARBEBEXToolBarSeparator);
		}
	}
	/// <summary>
	/// The toolbar's orientation pass makes each item a square of ToolbarItemSize; its XAML content
	/// goes to CurrentContent.
	/// </summary>
	[ContentProperty("CurrentContent")]
	public class GARBEBEXToolBarItem : ControlBase {

		public GARBEBEXToolBarItem() {
			DefaultStyleKey = typeof(GARBEBEXToolBarItem);
		}

		/// <summary>
		/// Gets or sets the control content. This is a dependency property.
		/// </summary>
		public object CurrentContent {
			get { return GetValue(CurrentContentProperty); }
			set { SetValue(CurrentContentProperty, value); }
		}
		/// <summary>
		/// Identifies the CurrentContent dependency property.
		/// </summary>
		public static readonly DependencyProperty CurrentContentProperty =
			DependencyProperty.Register("CurrentContent", typeof(object), typeof(GARBEBEXToolBarItem), new PropertyMetadata(null));
	}
}
