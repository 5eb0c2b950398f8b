/*
 * Gives drag-and-drop drop zones a shared base. The constructor places a default Grid over the
 * target rectangle and uses it as both the hot spot and the displayed UI. Mouse enter, leave and
 * left-button-up on the current hot spot first call the subclass hook, then re-raise the event
 * with this zone as sender. Setting HotSpot moves these handlers from the old element to the new
 * one, and Dispose detaches them from whichever element is current.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObveNor.Silverlight.Controls.DragDrop
{
	public abstract class DropZoneBase
    {
        private FrameworkElement _hotSpot;
        private FrameworkElement _dropZoneUI;
        /// <summary>
        /// Created with the instance, so the constructor always has an element to position;
        /// subclasses may later replace HotSpot while DropZoneUI keeps this Grid.
        /// </summary>
        private readonly Grid _defaultHotSpot = new Grid();

        internal event MouseButtonEventHandler MouseLeftButtonUp;
        internal event MouseEventHandler MouseEnter;
        internal event MouseEventHandler MouseLeave;

        protected abstract void OnDropZoneEntered();
        protected abstract void OnDropZoneLeave();
        protected abstract void OnDropZoneDropped();

		/// <summary>
		/// An all-zero Thickness for zones created without offsets.
		/// </summary>
		internal static readonly Thickness NoOffsets = new Thickness(0, 0, 0, 0);

        protected DropZoneBase(IDragDropTarget source, Rect dimensions, Thickness dropZoneOffsets)
        {
            Source = source;
            TargetDimensions = dimensions;
            DropZoneOffsets = dropZoneOffsets;

            HotSpot = _defaultHotSpot;
            // The Canvas attached positions take effect only when the UI sits in a Canvas; the
            // size matches the target rectangle exactly.
            Canvas.SetLeft(HotSpot, dimensions.Left);
            Canvas.SetTop(HotSpot, dimensions.Top);
            HotSpot.Width = dimensions.Width;
            HotSpot.Height = dimensions.Height;

            DropZoneUI = HotSpot;
        }

        protected internal IDragDropTarget Source { get; private set; }
        protected Rect TargetDimensions { get; private set; }
        protected Thickness DropZoneOffsets { get; private set; }

        protected internal FrameworkElement HotSpot 
        {
        	get
			{
				return this._hotSpot;
			}
        	set
			{
				// A null value is ignored, so the current hot spot keeps its handlers.
				if (value == null) return;

				if (this._hotSpot != null)
				{
					// Detaching first stops the old element from still forwarding mouse events to
					// this zone.
					ClearHotSpotEvents();
				}

				this._hotSpot = value;
				SetHotSpotEvents();
			}
        }

        protected internal FrameworkElement DropZoneUI 
        {
        	get
			{
				return this._dropZoneUI;
			}
        	protected set
			{
				this._dropZoneUI = value;
			}
        }

        private void SetHotSpotEvents()
        {
            if (HotSpot == null) return;
            HotSpot.MouseEnter += HotSpotMouseEnter;
            HotSpot.MouseLeave += HotSpotMouseLeave;
            HotSpot.MouseLeftButtonUp += HotSpotMouseLeftButtonUp;
        }

        private void ClearHotSpotEvents()
        {
            if (HotSpot == null) return;
            HotSpot.MouseEnter -= HotSpotMouseEnter;
            HotSpot.MouseLeave -= HotSpotMouseLeave;
            HotSpot.MouseLeftButtonUp -= HotSpotMouseLeftButtonUp;
        }

        private void HotSpotMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The subclass hook runs before listeners are told, so they see the visual state
            // already updated.
            OnDropZoneDropped();
            if (MouseLeftButtonUp != null)
                MouseLeftButtonUp(this, e);
        }

        private void HotSpotMouseLeave(object sender, MouseEventArgs e)
        {
            OnDropZoneLeave();
            if (MouseLeave != null)
                MouseLeave(this, e);
        }

        private void HotSpotMouseEnter(object sender, MouseEventArgs e)
        {
            OnDropZoneEntered();
            if (MouseEnter != null)
                MouseEnter(this, e);
        }

		/// <summary>
		/// Only the current hot spot is unhooked; the external events keep their subscribers.
		/// </summary>
		public void Dispose()
		{
            ClearHotSpotEvents();
		} 
    }
}
