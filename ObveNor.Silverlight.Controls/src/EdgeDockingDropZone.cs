/*
 * Builds a drop zone that docks against one edge of the target, chosen by InsertType. The
 * constructor creates a transparent Grid as the mouse-sensitive strip and a grey, semi-transparent
 * Border as the highlight. It adds both to the base Grid that serves as DropZoneUI and makes the
 * strip the new HotSpot. For Top and Bottom the strip is 10% of the target height, clamped to
 * 5..40, and the highlight is 25% of it; Left and Right do the same with widths. Entering the
 * strip shows the highlight, and leaving or dropping collapses it.
 */
using ObveNor.Silverlight.Controls.DragDrop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObveNor.Silverlight.Controls
{
	internal class EdgeDockingDropZone : GARBEBEXDropZoneBase
	{
		private readonly InsertType _insertType;
		private readonly Grid _hotSpot;
		private readonly Border _highlightingBorder;

		/// <summary>
		/// Initializes a new instance of the <see cref="EdgeDockingDropZone"/> class.
		/// </summary>
		/// <param name="insertType">Type of the drop zone.</param>
		/// <param name="source">The source.</param>
		/// <param name="dimensions">The dimensions of the target (or owner) of the zone.</param>
		/// <param name="dropZoneOffsets">The drop zone offsets.</param>
		public EdgeDockingDropZone(InsertType insertType, IDragDropTarget source, Rect dimensions, Thickness dropZoneOffsets)
			: base(source, dimensions, dropZoneOffsets)
		{
			// A Transparent background, unlike null, makes the whole Grid take part in hit
			// testing, so it receives mouse events.
			_hotSpot = new Grid { Background = new SolidColorBrush(Colors.Transparent) };

			// Not hit-testable, so the highlight never takes mouse input away from the strip.
			_highlightingBorder = new Border
			                        {
			                        	Background = new SolidColorBrush(Color.FromArgb(TargetVisualTransparancy, 200, 200, 200)),
			                        	BorderThickness = new Thickness(0),
			                        	BorderBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0)),
			                        	IsHitTestVisible = false,
			                        	Visibility = Visibility.Collapsed
			                        };

			_insertType = insertType;
			InitUIProperties();
		}

		#region Internal Properties
		internal InsertType InsertType { get { return _insertType; } }
		#endregion Internal Properties

		#region Private Methods

		private void InitUIProperties()
		{
			// DropZoneUI is the base class's default Grid; if it is not a Grid, nothing is built
			// and the default hot spot stays.
			var panel = DropZoneUI as Grid;
			if (panel == null) return;

			// With no background the full-size base Grid stops catching the mouse, so only the
			// strip reacts.
			panel.Background = null;
			panel.Children.Add(_highlightingBorder);
			// Added after the highlight, so the strip sits above it in z-order.
			panel.Children.Add(_hotSpot);
			// Moves the mouse handlers from the default Grid onto the strip.
			HotSpot = _hotSpot;

			switch (_insertType)
			{
				case InsertType.Top:

					// Example: target height 300 gives 30, which stays; 600 gives 60, clamped to
					// 40; 20 gives 2, raised to 5. The margin moves the strip in from the edge by
					// the top offset.
					_hotSpot.Height = AdjustedTargetSize(TargetDimensions.Height * DropTargetRelativeSize);
					_hotSpot.VerticalAlignment = VerticalAlignment.Top;
					_hotSpot.HorizontalAlignment = HorizontalAlignment.Stretch;
					_hotSpot.Margin = new Thickness(0, DropZoneOffsets.Top, 0, 0);

					// The highlight is not clamped: a 300-high target gives 75, drawn with a
					// 3-wide line along its top edge only.
					_highlightingBorder.Height = TargetDimensions.Height * TargetVisualRelativeSize;
					_highlightingBorder.VerticalAlignment = VerticalAlignment.Top;
					_highlightingBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
					_highlightingBorder.BorderThickness = new Thickness(0, DefaultBorderThickness, 0, 0);

					break;
				case InsertType.Bottom:

					_hotSpot.Height = AdjustedTargetSize(TargetDimensions.Height*DropTargetRelativeSize);
					_hotSpot.VerticalAlignment = VerticalAlignment.Bottom;
					_hotSpot.HorizontalAlignment = HorizontalAlignment.Stretch;
					_hotSpot.Margin = new Thickness(0, 0, 0, DropZoneOffsets.Bottom);

					_highlightingBorder.Height = TargetDimensions.Height * TargetVisualRelativeSize;
					_highlightingBorder.VerticalAlignment = VerticalAlignment.Bottom;
					_highlightingBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
					_highlightingBorder.BorderThickness = new Thickness(0, 0, 0, DefaultBorderThickness);

					break;
				case InsertType.Left:

					// The same sizing applied to widths: a 120-wide target gives a strip 12 wide
					// and a highlight 30 wide.
					_hotSpot.Width = AdjustedTargetSize(TargetDimensions.Width * DropTargetRelativeSize);
					_hotSpot.VerticalAlignment = VerticalAlignment.Stretch;
					_hotSpot.HorizontalAlignment = HorizontalAlignment.Left;
					_hotSpot.Margin = new Thickness(DropZoneOffsets.Left, 0, 0, 0);

					_highlightingBorder.Width = TargetDimensions.Width * TargetVisualRelativeSize;
					_highlightingBorder.VerticalAlignment = VerticalAlignment.Stretch;
					_highlightingBorder.HorizontalAlignment = HorizontalAlignment.Left;
					_highlightingBorder.BorderThickness = new Thickness(DefaultBorderThickness, 0, 0, 0);

					break;
				case InsertType.Right:

					_hotSpot.Width = AdjustedTargetSize(TargetDimensions.Width * DropTargetRelativeSize);
					_hotSpot.VerticalAlignment = VerticalAlignment.Stretch;
					_hotSpot.HorizontalAlignment = HorizontalAlignment.Right;
					// Each case offsets the strip only on its own edge and leaves the other sides
					// at zero.
					_hotSpot.Margin = new Thickness(0, 0, DropZoneOffsets.Right, 0);

					_highlightingBorder.Width = TargetDimensions.Width * TargetVisualRelativeSize;
					_highlightingBorder.VerticalAlignment = VerticalAlignment.Stretch;
					_highlightingBorder.HorizontalAlignment = HorizontalAlignment.Right;
					_highlightingBorder.BorderThickness = new Thickness(0, 0, DefaultBorderThickness, 0);

					break;
			}
		}

		protected override void OnDropZoneEntered()
		{
			_highlightingBorder.Visibility = Visibility.Visible;
		}

		protected override void OnDropZoneLeave()
		{
			_highlightingBorder.Visibility = Visibility.Collapsed;
		}

		protected override void OnDropZoneDropped()
		{
			// A drop hides the highlight just as leaving does.
			_highlightingBorder.Visibility = Visibility.Collapsed;			
		}

		#endregion Private Methods
	}
}
