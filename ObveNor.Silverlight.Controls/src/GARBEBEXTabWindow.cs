#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ObveNor.Silverlight.Controls.DragDrop;

#endregion

namespace ObveNor.Silverlight.Controls
{
  [TemplateVisualState(GroupName = "WindowDisplayMode", Name = "Normal")]
  [TemplateVisualState(GroupName = "WindowDisplayMode", Name = "Docked")]
  [TemplateVisualState(GroupName = "WindowDisplayMode", Name = "NoUI")]
  [ContentProperty("Children")]
  public class GARBEBEXTabWindow : WindowBase, IDragDropTarget
  {
    #region Constructor

    public GARBEBEXTabWindow()
    {
      this.DefaultStyleKey = typeof(GARBEBEXTabWindow);
    }

    #endregion

    #region Overrides

    protected override void OnLoaded()
    {
      base.OnLoaded();

      // Shows the last tab on load, the same rule used after removals.
      if (Children.Any())
        this.UpdateToContentItem(Children.Last() as GARBEBEXTabItem);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Updates the CurrentContent property to the one specified in item.
    /// </summary>
    /// <param name="item">The item to retrieve the content from.</param>
    internal void UpdateToContentItem(GARBEBEXTabItem item)
    {
      // Also throws when the cast at the caller fails because the child is not a GARBEBEXTabItem.
      if (item == null) throw new ArgumentNullException("item");

      // Skips the assignment when the content is already shown, so no change notification fires;
      // an item without content shows none.
      if (!Equals(item.Content, this.CurrentContent))
      {
        this.CurrentContent = item.Content;
      }
    }

    /// <summary>
    /// Swaps the specified items within the collection.
    /// </summary>
    /// <param name="source">The source item.</param>
    /// <param name="target">The target item.</param>
    internal void SwapItems(GARBEBEXTabItem source, GARBEBEXTabItem target)
    {
      if (source == null) throw new ArgumentNullException("source");
      if (target == null) throw new ArgumentNullException("target");

      int indexSource = Children.IndexOf(source);
      int indexTarget = Children.IndexOf(target);

      if ((indexSource == -1) || (indexTarget == -1))
        throw new GARBEBEXControlException("GARBEBEXWindowItem not found in collection of parent container.");

      // first remove source item to let the collection have target items at the same position

      this.RemoveChild(source);

      // After removing source the list is one shorter, so an index equal to Count means target was
      // last and source goes to the end. Otherwise source takes target's old index, which puts it
      // after target when it came before it, and before target when it came after it.
      if (indexTarget == this.Children.Count)
        this.AddChild(source);
      else
        this.InsertChild(indexTarget, source);
    }

    /// <summary>
    /// Removes all children from the current instance and adds them to the target.
    /// </summary>
    /// <param name="target">The target to add all the children to.</param>
    internal void MoveItems(GARBEBEXTabWindow target)
    {
      if (target == null) throw new ArgumentNullException("target");

      // CurrentContent is cleared first because every child leaves this window; the target picks
      // its content as each child is added.
      this.CurrentContent = null;

      // Takes the first child each round because RemoveChild changes the collection, so a foreach
      // over Children is not possible here.
      while (this.Children.Any())
      {
        var child = this.Children.First();
        this.RemoveChild(child);
        target.AddChild(child);
      }
    }

    #endregion

    #region Overrides

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (e.NewItems != null)
      {
        // Only the last of the added items is shown, so adding a batch selects its final tab.
        this.UpdateToContentItem(e.NewItems[e.NewItems.Count - 1] as GARBEBEXTabItem);
      }

      if (e.OldItems != null)
      {
        // remove refs of the IsChecked field
        foreach (var i in e.OldItems.OfType<GARBEBEXTabItem>())
          i.SetCheckedState(false);

        // restore CurrentContent
        if (Children.Any())
        {
          // After a removal the last remaining tab becomes the shown and checked one, whichever
          // tab was removed.
          this.UpdateToContentItem(Children.Last() as GARBEBEXTabItem);
          var tabItem = Children.LastOrDefault() as GARBEBEXTabItem;

          if (tabItem != null) tabItem.SetCheckedState(true);
        }
        else
        {
          // With no tabs left there is nothing to show.
          this.CurrentContent = null;
        }
      }

      base.OnCollectionChanged(e);
    }

    #endregion

    #region IDragDropTarget Members

    public override IEnumerable<DropZoneBase> GetDropZones(object sourceData)
    {
      var dropZones = new List<DropZoneBase>();

      var transform = TransformToVisual(LayoutContext.RootVisual);
      var position = transform.Transform(new Point(0, 0));
      var targetBounds = new Rect(position.X, position.Y, ActualWidth, ActualHeight);

      // The header drop zone exists only while docked or floating and attaching is allowed.
      if ((this.VisualState == WindowLayoutState.Docked) || (this.VisualState == WindowLayoutState.Floating))
      {
        if (AllowAttachTo)
        {
          // test whether hovering is over window header bar
          if (sourceData is GARBEBEXTabWindow)
          {
            dropZones.Add(new UpperHighlightingDropZone(this,
              targetBounds,
              new Thickness(0, 10, 0, 0)));
          }
        }
      }

      // Base drop zones are added after the header zone.
      dropZones.AddRange(base.GetDropZones(sourceData));
      return dropZones;
    }

    #region AllowAttachTo DP

    public bool AllowAttachTo
    {
      get { return (bool)GetValue(AllowAttachToProperty); }
      set { SetValue(AllowAttachToProperty, value); }
    }

    public static readonly DependencyProperty AllowAttachToProperty =
        DependencyProperty.Register("AllowAttachTo", typeof(bool), typeof(GARBEBEXTabWindow), new PropertyMetadata(true));

    #endregion

    #region AllowDetachFrom DP

    public bool AllowDetachFrom
    {
      get { return (bool)GetValue(AllowDetachFromProperty); }
      set { SetValue(AllowDetachFromProperty, value); }
    }

    public static readonly DependencyProperty AllowDetachFromProperty =
        DependencyProperty.Register("AllowDetachFrom", typeof(bool), typeof(GARBEBEXTabWindow), new PropertyMetadata(true));

    #endregion

    #region AllowReorder DP

    public bool AllowReorder
    {
      get { return (bool)GetValue(AllowReorderProperty); }
      set { SetValue(AllowReorderProperty, value); }
    }

    public static readonly DependencyProperty AllowReorderProperty =
      DependencyProperty.Register("AllowReorder", typeof(bool), typeof(GARBEBEXTabWindow), new PropertyMetadata(true));

    #endregion

    #region IDragDropTarget Members

    public override void OnDrop(DropZoneBase dropZone, object dropData)
    {
      var sourceWindow = dropData as GARBEBEXTabWindow;

      if ((sourceWindow != null) && (dropZone is UpperHighlightingDropZone))
      {
        // The source window is detached from its container before its tabs move, so it no longer
        // appears in the layout once it is empty.
        sourceWindow.ContainerContext.RemoveChild(sourceWindow);
        sourceWindow.MoveItems(this);
      }

      base.OnDrop(dropZone, dropData);
    }

    #endregion

    #endregion
  }
}
