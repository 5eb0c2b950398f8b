/*
 * Holds the sizing constants and the clamping helper that derived drop zones share, plus
 * DropZoneAction and Data values a caller can attach to a zone. Its hooks are empty, so subclasses
 * override only the ones they need.
 */
using ObveNor.Silverlight.Controls.DragDrop;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ObveNor.Silverlight.Controls
{
	internal abstract class GARBEBEXDropZoneBase : DropZoneBase
	{
		protected const double DropTargetOffset = 5.0;
		protected const double MaxDropTargetSize = 40.0;
		protected const double MinDropTargetSize = 5.0;
		protected const double DropTargetRelativeSize = 0.1;
		protected const double TargetVisualRelativeSize = 0.25;
		protected const double DefaultBorderThickness = 3.0;
		protected const byte TargetVisualTransparancy = 125;

		protected GARBEBEXDropZoneBase(IDragDropTarget source, Rect dimensions, Thickness dropZoneOffsets)
			: base(source, dimensions, dropZoneOffsets) { }

        /// <summary>
        /// Clamps to the 5..40 range: 2 becomes 5, 30 stays 30, 60 becomes 40.
        /// </summary>
        protected static double AdjustedTargetSize(double size)
        {
        	return Math.Max(Math.Min(size, MaxDropTargetSize), MinDropTargetSize);
        }

		internal string DropZoneAction { get; set; }
		internal object Data { get; set; }

		protected override void OnDropZoneEntered()
		{
		}

		protected override void OnDropZoneLeave()
		{
		}

		protected override void OnDropZoneDropped()
		{
		}
	}
}
