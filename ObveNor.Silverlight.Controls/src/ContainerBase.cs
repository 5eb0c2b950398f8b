/*
 * Children live in a private observable collection whose change handler, set up in the
 * constructor, links each incoming child to this container before the change reaches
 * OnCollectionChanged, so an override already sees new children linked. AddChild and InsertChild
 * only pass through to that collection. RemoveChild is the one path that records and clears a
 * child's link. The drag-drop target members do nothing here and offer no drop zones, so
 * subclasses supply that behaviour.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ObveNor.Silverlight.Controls.Common;
using ObveNor.Silverlight.Controls.DragDrop;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// A control holding other controls. Children added in any way get this container as their
    /// ContainerContext; RemoveChild records where the child was before it leaves.
    /// </summary>
    public class ContainerBase : ControlBase, IDragDropTarget
    {
        private readonly ObservableCollection<ControlBase> _children = new ObservableCollection<ControlBase>();

        public ContainerBase()
        {
            _children.CollectionChanged += (sender, e) =>
            {
                // NewItems is null for a Remove or Reset, so only an Add, Insert or Replace sets
                // ContainerContext; removing straight from Children leaves the old link in place.
                if (e.NewItems != null)
                {
                    foreach (ControlBase child in e.NewItems)
                        child.ContainerContext = this;
                }
                OnCollectionChanged(e);
            };
        }

        public ObservableCollection<ControlBase> Children
        {
            get { return _children; }
        }

        public double LastKnownHeight { get; set; }

        public double LastKnownWidth { get; set; }

        public virtual void AddChild(ControlBase childToAdd)
        {
            Children.Add(childToAdd);
        }

        public virtual void InsertChild(int insertAtIndexOf, ControlBase childToInsert)
        {
            Children.Insert(insertAtIndexOf, childToInsert);
        }

        public virtual void RemoveChild(ControlBase childToRemove)
        {
            // The snapshot is taken before Remove, while the child still sits in Children and
            // still points here.
            childToRemove.PreviousContainerContext = new PreviousContainerContextInfo(childToRemove);
            Children.Remove(childToRemove);
            // The collection handler never clears the link, so it is dropped here, after removal.
            childToRemove.ContainerContext = null;
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        public virtual IEnumerable<DropZoneBase> GetDropZones(object dropData)
        {
            // A new empty list each call: nothing can be dropped here unless a subclass overrides
            // this.
            return new List<DropZoneBase>();
        }

        public virtual void OnDragDropEnter(DropZoneBase dropZone)
        {
        }

        public virtual void OnDragDropLeave()
        {
        }

        public virtual void OnDrop(DropZoneBase dropZone, object dropData)
        {
        }
    }
}
