using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Collections.Specialized;
namespace ObveNor.Silverlight.Controls {
  /// <summary>
  /// Represents a menu that can be added as a submenu item which can contain menu items
  /// </summary>
  [ContentProperty("Children")]
  public class Menu : MenuBase {
    /// <summary>
    /// Width of the longest item text measured so far
    /// </summary>
    double _longestText;
    /// <summary>
    /// Width of the longest accelerator text measured so far
    /// </summary>
    double _longestAcceleratorText;
    /// <summary>
    /// Initializes a new instance of the <see cref="Menu"/> class.
    /// </summary>
    public Menu() {
      DefaultStyleKey = typeof(Menu);
    }
    /// <summary>
    /// Event that notifies that a menu item has been selected.
    /// </summary>
    public event EventHandler<MenuItemSelectedEventArgs> MenuItemSelected;
    /// <summary>
    /// Title to give this menu
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(Menu), new PropertyMetadata("undefined"));
    /// <summary>
    /// Gets or sets the title of this menu
    /// </summary>
    /// <value>The title.</value>
    public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
    /// <summary>
    /// Detects when a new item has been added to our menu
    /// </summary>
    /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
      base.OnCollectionChanged(e);
      // NewItems is null for removals and resets, so nothing is measured and the width stays as it
      // was.
      if (e.NewItems == null) return;
      //Make sure we're only dealing with menu items
      AdjustSizing(e.NewItems.OfType<MenuItem>());
    }
    /// <summary>
    /// Adjusts our sizing to fit all items perfectly
    /// </summary>
    /// <param name="items">The items.</param>
    void AdjustSizing(IEnumerable<MenuItem> items) {
      //Cycle through our items and make sure all have superior text sync'd width
      foreach (var item in items) {
        //Make sure this item references us as parent menu
        item.ParentMenuElement = this;
        // These maxima only grow. Removing or shortening an item never narrows the menu. For
        // example, text 120 and accelerator 40 give a Width of 120 + 40 + 100 = 260.
        var currentTextWidth = GetTextWidth(item.Text, item.FontSize);
        if (currentTextWidth > _longestText) _longestText = currentTextWidth;
        // Items without shortcut text add nothing to the accelerator column.
        if (item.AcceleratorKeys == null) continue;
        var currentAcceleratorTextWidth = GetTextWidth(item.AcceleratorKeys, item.FontSize);
        if (currentAcceleratorTextWidth > _longestAcceleratorText) _longestAcceleratorText = currentAcceleratorTextWidth;
      }
      //There's a 100 width specified on the strip between columns so this gets rid of that native column space so they touch right once a large item pushes them out
      Width = _longestText + _longestAcceleratorText + 100;
    }
    /// <summary>
    /// Called when loaded.
    /// </summary>
    protected override void OnLoaded() {
      // Every child is measured again on each load. Because the maxima are kept, the width can
      // only stay the same or grow.
      base.OnLoaded();
      //Hide or show our title if it's specified
      ChangeTitleVisibility(ShowTitle ? Visibility.Visible : Visibility.Collapsed);
      //Adjust our sizing so that the menu fits properly
      AdjustSizing(Children.OfType<MenuItem>());
    }
    /// <summary>
    /// Closes this menu and its sub items if they are open.
    /// </summary>
    internal void CloseMenu() {
      //Don't attempt to remove if it doesn't exist
      if (GARBEBEXMenuStripContext.MenuLayer.Children.Contains(this)) {
        // Open submenus are closed from the deepest first, through each CurrentSubMenu in turn. A
        // menu not in the layer stops the cascade.
        if (CurrentSubMenu != null) CurrentSubMenu.CloseMenu();
        GARBEBEXMenuStripContext.MenuLayer.Children.Remove(this);
      }
    }
    /// <summary>
    /// Gets or sets the current submenu that is open for this menu.
    /// </summary>
    /// <value>The current submenu.</value>
    internal Menu CurrentSubMenu { get; set; }
    /// <summary>
    /// When the menu item has been selected, this method is executed to execute key callback events, used by either first level menu items or sub menu items
    /// </summary>
    /// <param name="itemSelected">Item selected.</param>
    internal void OnMenuItemSelected(MenuItem itemSelected) {
      // The event fires before the menu's own command. Both come after the clicked item's command
      // has run.
      if (MenuItemSelected != null) MenuItemSelected(this, new MenuItemSelectedEventArgs(itemSelected));
      // With no CommandParameter set, the selected item is what the command is asked about and
      // passed, not this menu.
      var parameter = CommandParameter ?? itemSelected;
      if (Command != null && Command.CanExecute(parameter)) {
        Command.Execute(parameter);
      }
    }
    /// <summary>
    /// Gets the width of the text in our menu so we can dynamically size our menus according to our longest item
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="fontSize">Size of the font.</param>
    /// <returns></returns>
    static double GetTextWidth(string text, double fontSize) {
      //Grab a new temporary text block
      TextBlock newTextBlock = new TextBlock() {
        //Grab the maximum text size per this menu
        FontSize = fontSize,
        //Sync the text into our temporary text block
        Text = text
      };
      //Grab our actual width so we can see what the width of this text actually is as rendered, helps us calculate our menu strip width dynamically
      return newTextBlock.ActualWidth;
    }
    /// <summary>
    /// The command to associate with this menu, will execute itself along with the item the user selects
    /// </summary>
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(Menu), new PropertyMetadata(null));
    /// <summary>
    /// Gets or sets the command.
    /// </summary>
    /// <value>The command.</value>
    public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
    /// <summary>
    /// The command parameter to associate with this menu, will execute on itself or the item the user selects
    /// </summary>
    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(Menu), new PropertyMetadata(null));
    /// <summary>
    /// Gets or sets the command parameter.
    /// </summary>
    /// <value>The command parameter.</value>
    public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
    /// <summary>
    /// Handles changes to the ShowTitle property.
    /// </summary>
    static void OnShowTitleChanging(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var menu = d as Menu;
      if (menu == null) return;
      // The property is registered as bool with a default of true, so this unboxing always sees a
      // bool.
      var showTitle = (bool)e.NewValue;
      //Either make our title visible or not, we show our title by default
      menu.ChangeTitleVisibility(showTitle ? Visibility.Visible : Visibility.Collapsed);
    }
    /// <summary>
    /// Identifies whether the title is visible.
    /// </summary>
    public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(bool), typeof(Menu), new PropertyMetadata(true, OnShowTitleChanging));
    /// <summary>
    /// Gets or sets a value indicating whether to [show title].
    /// </summary>
    /// <value><c>true</c> if [show title]; otherwise, <c>false</c>.</value>
    public bool ShowTitle { get { return (bool)GetValue(ShowTitleProperty); } set { SetValue(ShowTitleProperty, value); } }
    /// <summary>
    /// Changes the title visibility.
    /// </summary>
    /// <param name="visibility">The visibility.</param>
    void ChangeTitleVisibility(Visibility visibility) {
      //Find the border in our template and change its visibility, if we have one.
      var barElement = this.FindElement<Border>("borderTitle");
      // A template without "borderTitle" leaves the title as it is.
      if (barElement != null) barElement.Visibility = visibility;
    }
  }
}
