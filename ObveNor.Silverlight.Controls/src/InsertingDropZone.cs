/*
 * Builds a drop zone that marks an insertion line inside the target instead of an edge. The
 * constructor creates a grey, semi-transparent background Border over the whole target, a thin
 * green outlined Border as the line, and a transparent Grid as the hot spot. It stacks them in the
 * base Grid that is DropZoneUI and hands the mouse handlers to that Grid. When isHorizontal is
 * true, the line and hot spot are narrow strips 2 and 5 wide spanning the target height; otherwise
 * they are 2 and 5 high, spanning its width. Entering shows both borders, and leaving or dropping
 * collapses both.
 */
using ObveNor.Silverlight.Controls.DragDrop;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObveNor.Silverlight.Controls
{
	internal class InsertingDropZone : GARBEBEXDropZoneBase
	{
		private const double DefaultThickness = 5.0;
		private const double DefaultHighlightThickness = 2.0;

		/// <summary>
		/// True lays the line and hot spot across the target's height; false lays them across its
		/// width.
		/// </summary>
		private readonly bool _isHorizontal;
		private readonly Border _backgroundBorder;
		private readonly Border _insertingBorderHighlight;
		private readonly Grid _hotSpot;

		public InsertingDropZone(IDragDropTarget source, Rect dimensions, bool isHorizontal, Thickness dropZoneOffsets)
			: base(source, dimensions, dropZoneOffsets)
		{

			// Uses the shared transparency, so the target stays visible through the grey.
			_backgroundBorder = new Border
				                   	{
				                   		Background = new SolidColorBrush(Color.FromArgb(TargetVisualTransparancy, 200, 200, 200)),
				                   		BorderThickness = new Thickness(0),
				                   		IsHitTestVisible = false,
				                   		Visibility = Visibility.Collapsed
				                   	};

			// Neither border is hit-testable, which leaves entering and leaving to the hot spot
			// Grid.
			_insertingBorderHighlight = new Border
				                     	{
				                     		Background = new SolidColorBrush(Colors.Transparent),
				                     		BorderThickness = new Thickness(1),
				                     		BorderBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0)),
				                     		IsHitTestVisible = false,
				                     		Visibility = Visibility.Collapsed
				                     	};

			// A Transparent background, unlike null, lets the small Grid receive mouse events over
			// its whole area.
			_hotSpot = new Grid {Background = new SolidColorBrush(Colors.Transparent)};

			_isHorizontal = isHorizontal;
			InitUIProperties();
		}


		private void InitUIProperties()
		{
			var panel = DropZoneUI as Grid;
			if (panel == null) return;

			// With no background the full-size base Grid stops catching the mouse, so only the
			// thin hot spot reacts.
			panel.Background = null;

			panel.Children.Add(_backgroundBorder);
			panel.Children.Add(_insertingBorderHighlight);
			// Added last, so the hot spot is topmost.
			panel.Children.Add(_hotSpot);

			// Moves the mouse handlers from the default Grid onto the thin hot spot.
			HotSpot = _hotSpot;

			if (_isHorizontal)
			{
				// Example: for a 200x100 target the line is 2 wide and 100 tall, the hot spot 5 by
				// 100, and the background 200x100.
				_insertingBorderHighlight.Height = TargetDimensions.Height;
				_insertingBorderHighlight.Width = DefaultHighlightThickness;
				_insertingBorderHighlight.HorizontalAlignment = HorizontalAlignment.Center;
				_insertingBorderHighlight.VerticalAlignment = VerticalAlignment.Stretch;

				_hotSpot.Height = TargetDimensions.Height;
				_hotSpot.Width = DefaultThickness;
				_hotSpot.HorizontalAlignment = HorizontalAlignment.Center;
				_hotSpot.HorizontalAlignment = HorizontalAlignment.Stretch;	

				_backgroundBorder.Height = TargetDimensions.Height;
				_backgroundBorder.Width = TargetDimensions.Width;
				_backgroundBorder.HorizontalAlignment = HorizontalAlignment.Center;
				_backgroundBorder.VerticalAlignment = VerticalAlignment.Stretch;
			}
			else
			{
				// Example: for a 200x100 target the line is 200 wide and 2 tall, the hot spot 200
				// by 5, and the background 200x100.
				_insertingBorderHighlight.Height = DefaultHighlightThickness;
				_insertingBorderHighlight.Width = TargetDimensions.Width;
				_insertingBorderHighlight.HorizontalAlignment = HorizontalAlignment.Stretch;
				_insertingBorderHighlight.VerticalAlignment = VerticalAlignment.Center;

				_hotSpot.Height = DefaultThickness;
				_hotSpot.Width = TargetDimensions.Width;
				_hotSpot.HorizontalAlignment = HorizontalAlignment.Stretch;
				_hotSpot.HorizontalAlignment = HorizontalAlignment.Center;

				_backgroundBorder.Height = TargetDimensions.Height;
				_backgroundBorder.Width = TargetDimensions.Width;
				_backgroundBorder.HorizontalAlignment = HorizontalAlignment.Stretch;
				_backgroundBorder.VerticalAlignment = VerticalAlignment.Center;
			}
		}

		protected override void OnDropZoneEntered()
		{
			_insertingBorderHighlight.Visibility = Visibility.Visible;
			_backgroundBorder.Visibility = Visibility.Visible;
		}

		protected override void OnDropZoneLeave()
		{
			_insertingBorderHighlight.Visibility = Visibility.Collapsed;
			_backgroundBorder.Visibility = Visibility.Collapsed;
		}

		protected override void OnDropZoneDropped()
		{
			// A drop clears the same visuals as leaving.
			_insertingBorderHighlight.Visibility = Visibility.Collapsed;
			_backgroundBorder.Visibility = Visibility.Collapsed;
		}
	}
}
