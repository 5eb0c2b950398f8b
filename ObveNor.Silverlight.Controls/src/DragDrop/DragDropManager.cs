/*
 * Adds drag-and-drop on top of the base's draggable behaviour. Registered sources become
 * draggables. Pressing on one builds an overlay canvas of drop zones gathered from every other
 * registered target, and captures the dragged data in a shared field. Releasing over a zone tears
 * down the overlay, notifies the data (when it is itself a source) and the zone's owning source,
 * then ends the drag. Releasing elsewhere or leaving the root panel tears down the overlay and
 * discards the data.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObveNor.Silverlight.Controls.Draggable;

#endregion

namespace ObveNor.Silverlight.Controls.DragDrop
{
    public class DragDropManager : DraggableBase
    {
        private readonly HashSet<IDragDropSource> _sources;
        private readonly HashSet<IDragDropTarget> _targets;
        /// <summary>
        /// Overlay that holds the drop zone UI; a Transparent background, rather than none, lets it
        /// receive mouse input.
        /// </summary>
        private readonly Canvas _dropTargetLayout;
        /// <summary>
        /// Data of the source being dragged. GenerateDropTargets sets it, and it is cleared on
        /// drop, on release or when the mouse leaves.
        /// </summary>
        private object _currentDragDropData;
        public DragDropManager(Panel rootPanel) : base(rootPanel)
        {
            _sources = new HashSet<IDragDropSource>();
            _targets = new HashSet<IDragDropTarget>();
            _dropTargetLayout = new Canvas {Background = new SolidColorBrush(Colors.Transparent)};
        }

        private bool _showDropTargets;

        public bool ShowDropTargets
        {
            get { return _showDropTargets; }
            set { _showDropTargets = value; }
        }

        protected override void DragMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var me = sender as FrameworkElement;
            if (me == null) return;
            // Only clicked elements that are also drag-drop sources go on to build drop targets;
            // any other element returns here without starting a drag.
            var src = ClickTargetLookup[me] as IDragDropSource;
            if (src == null) return;

	        GenerateDropTargets(src);
            base.DragMouseLeftButtonDown(sender, e);
        }

        protected override void RootPanelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RemoveDropTargets();
            _currentDragDropData = null;
            base.RootPanelMouseLeftButtonUp(sender, e);
        }

        protected override void RootPanelMouseLeave(object sender, MouseEventArgs e)
        {
            RemoveDropTargets();
            _currentDragDropData = null;
            base.RootPanelMouseLeave(sender, e);
        }

        private void DropZoneMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps ordinary bubbling handlers from also treating it as
            // a plain release.
            e.Handled = true;
            RemoveDropTargets();
            var dropZone = sender as DropZoneBase;
            OnDropped(dropZone);
            // Ends the drag through the base release logic after the drop has been reported.
            base.RootPanelMouseLeftButtonUp(sender, e);
        }

        protected virtual void OnDropped(DropZoneBase whichZone)
        {
            if(whichZone == null) throw new ArgumentNullException("whichZone");
            // A dragged value that is itself a source learns which source's zone accepted it;
            // after that the zone's owning source receives the zone and the data.
            if (_currentDragDropData is IDragDropSource)
            {
                (_currentDragDropData as IDragDropSource).OnDropped(whichZone.Source);
            }
            whichZone.Source.OnDrop(whichZone, _currentDragDropData);
            _currentDragDropData = null;
        }

        protected void GenerateDropTargets(IDragDropSource source)
        {
            // Tears down an overlay that is still attached, so zones are not added twice.
            if (RootPanel.Children.Contains(_dropTargetLayout)) RemoveDropTargets();
            _currentDragDropData = source.DragDropData;

            (from item in _targets
             where !source.Equals(item)
             select item).
                ToObservable().
                Subscribe(ddTarget => (
                                 from dt in ddTarget.GetDropZones(source.DragDropData)
                                 select dt
                             ).ToObservable().
                                 Subscribe(
                                    dropZone =>
                                           {
                                               if (ShowDropTargets)
                                               {
                                                   // Shows zones as translucent light grey: alpha 150
                                                   // out of 255 over RGB 200, 200, 200.
                                                   const byte grey = 200;
                                                   dropZone.HotSpot.Background =
                                                       new SolidColorBrush(Color.FromArgb(150, grey, grey, grey));
                                               }
                                               dropZone.MouseLeftButtonUp +=
                                                   DropZoneMouseLeftButtonUp;
                                               // Each zone's UI goes onto the shared overlay;
                                               // RemoveDropTargets unhooks the handler attached
                                               // just above.
                                               _dropTargetLayout.Children.Add(dropZone.DropZoneUI);
                                           }
                                     )
                );

            // The overlay is added as the last child, which places it above the panel's other
            // children.
            RootPanel.Children.Add(_dropTargetLayout);
        }

        protected void RemoveDropTargets()
        {
            if (RootPanel.Children.Contains(_dropTargetLayout)) RootPanel.Children.Remove(_dropTargetLayout);
            if (!_dropTargetLayout.Children.Any()) return;
            // Unhooks the drop handler and disposes each DropZoneBase child before all children
            // are cleared.
            _dropTargetLayout.Children.OfType<DropZoneBase>().ToObservable().Subscribe(
                dpi =>
                    {
                        dpi.MouseLeftButtonUp -= DropZoneMouseLeftButtonUp;
                        dpi.Dispose();
                    });
            _dropTargetLayout.Children.Clear();
        }

        public void RegisterAllDragDropParticipants(UIElement startingWith)
        {
            // Searches the element tree from startingWith and registers each source and target
            // that is not already in its set.
            SilverlightHelpers.FindAllElementsByType<IDragDropSource>(startingWith).Where(
                o => !_sources.Contains(o)).Subscribe(s =>
                     RegisterDragDropSource(s));
            SilverlightHelpers.FindAllElementsByType<IDragDropTarget>(startingWith).Where(
                o => !_targets.Contains(o)).Subscribe(t =>
                     RegisterDragDropTarget(t));
        }

        public void RegisterDragDropTarget(IDragDropTarget dragDropTarget)
        {
            if (dragDropTarget == null) throw new ArgumentNullException("dragDropTarget");
            _targets.Add(dragDropTarget);
        }

        public void UnRegisterDragDropTarget(IDragDropTarget dragDropTarget)
        {
            if (dragDropTarget == null) throw new ArgumentNullException("dragDropTarget");
            if (_targets.Contains(dragDropTarget)) _targets.Remove(dragDropTarget);
        }

        public void RegisterDragDropSource(IDragDropSource dragDropSource)
        {
            if (dragDropSource == null) throw new ArgumentNullException("dragDropSource");
            _sources.Add(dragDropSource);
            // Registering with the base makes the source draggable, so a press on it reaches
            // DragMouseLeftButtonDown.
            RegisterDraggable(dragDropSource);
        }

        public void UnRegisterDragDropSource(IDragDropSource dragDropSource)
        {
            if (dragDropSource == null) throw new ArgumentNullException("dragDropSource");
            // Unknown sources are ignored, and the base draggable registration is left untouched.
            if (_sources.Contains(dragDropSource))
            {
                _sources.Remove(dragDropSource);
                UnRegisterDraggable(dragDropSource);
            }
        }
    }
}
