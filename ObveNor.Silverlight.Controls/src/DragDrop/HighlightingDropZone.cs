using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace ObveNor.Silverlight.Controls.DragDrop
{
    /// <summary>
    /// Full-border highlight drawn around the whole target when the pointer is over it.
    /// </summary>
    public class HighlightingDropZone : DropZoneBase
    {
		private const double DefaultBorderThickness = 3.0;
        
        /// <summary>
        /// The negative margin equal to the border thickness pulls the 3 px border outward, so it
        /// surrounds the target instead of covering its edges.
        /// </summary>
        private readonly Border _targetVisual = new System.Windows.Controls.Border
                                      {
                                          Background = null,
                                          BorderThickness = new Thickness(DefaultBorderThickness),
                                          BorderBrush = new SolidColorBrush(Color.FromArgb(255, 0, 255, 0)),
                                          Margin = new Thickness(-DefaultBorderThickness),
                                          IsHitTestVisible = false,
                                          Visibility = Visibility.Collapsed
                                      };

		/// <summary>
		/// Initializes a new instance of the <see cref="HighlightingDropZone"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="dimensions">The dimensions of the target (or owner) of the zone.</param>
		/// <param name="dropZoneOffsets">The drop zone offsets.</param>
    	public HighlightingDropZone(IDragDropTarget source, Rect dimensions, Thickness dropZoneOffsets) : base(source, dimensions, dropZoneOffsets)
        {
            Init();
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="HighlightingDropZone"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="dimensions">The dimensions of the target (or owner) of the zone.</param>
		/// <param name="dropZoneOffsets">The drop zone offsets.</param>
		/// <param name="highlightBrush">The highlight brush.</param>
        public HighlightingDropZone(IDragDropTarget source, Rect dimensions, Thickness dropZoneOffsets, Brush highlightBrush) : base(source, dimensions, dropZoneOffsets)
        {
            // A custom brush replaces the default green border; the brush is set before Init runs.
            this._targetVisual.BorderBrush = highlightBrush;
            this.Init();
        }

        private void Init()
        {
            (HotSpot as Grid).Background = new SolidColorBrush(Colors.Transparent);
            // The thickness and margin are set again here so they always match
            // DefaultBorderThickness.
            _targetVisual.BorderThickness = new Thickness(DefaultBorderThickness);
            _targetVisual.Margin = new Thickness(-DefaultBorderThickness);
            (HotSpot as Grid).Children.Add(_targetVisual);
        }

        protected override void OnDropZoneEntered()
        {
            this._targetVisual.Visibility = Visibility.Visible;
        }

        protected override void OnDropZoneLeave()
        {
            this._targetVisual.Visibility = Visibility.Collapsed;
        }

        protected override void OnDropZoneDropped()
        {
            // A drop hides the border exactly as leaving does.
            this.OnDropZoneLeave();
        }
    }
}
