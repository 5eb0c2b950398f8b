using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
namespace ObveNor.Silverlight.Controls {
  /// <summary>
  /// Represents a control that can be selected in the menu, which has the ability to fire off a command or as well as contain a sub menu
  /// </summary>
  [TemplatePart(Name = SubMenuIdentifier, Type = typeof(Grid))]
  [TemplatePart(Name = MenuItemRoot, Type = typeof(Grid))]
  [ContentProperty("SubMenu")]
  public class MenuItem : MenuBase {
    /// <summary>
    /// String Template Part identifying the submenu identifier
    /// </summary>
    const string SubMenuIdentifier = "gridSubMenuIdentifier";
    /// <summary>
    /// String Template Part identifying the menu item root container
    /// </summary>
    const string MenuItemRoot = "gridMenuItemWrapper";
    /// <summary>
    /// Identifies whether the control is doing its first load up. To be used in on loaded to detect first load
    /// </summary>
    bool _firstLoad;
    /// <summary>
    /// Identifies whether the mouse is currently hovering over the submenu
    /// </summary>
    bool _mouseInSubMenu;
    /// <summary>
    /// Reference to the submenu identifier in the template
    /// </summary>
    Grid _subMenuIdentifier;
    /// <summary>
    /// Reference to the menu item root container in the template
    /// </summary>
    Grid _menuItemRoot;
    /// <summary>
    /// The pending close of the sub menu, started when the mouse leaves this item
    /// </summary>
    IDisposable _pendingClose;

    /// <summary>
    /// Initializes a new instance of the <see cref="MenuItem"/> class.
    /// </summary>
    public MenuItem() {
      DefaultStyleKey = typeof(MenuItem);
    }
    /// <summary>
    /// Called when loaded.
    /// </summary>
    protected override void OnLoaded() {
      // The marker is recomputed on every load, so a SubMenu assigned between loads shows up.
      base.OnLoaded();
      //Set whether the submenu identifier should be visible. We do this by having a Submenu identifier present in our template that is collapsed if we have no submenu
      _subMenuIdentifier.Visibility = SubMenu != null ? Visibility.Visible : Visibility.Collapsed;
      // The state is reapplied on every load because OnUnLoaded forces "Normal", which would
      // otherwise leave a disabled item looking enabled when it is shown again.
      VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
      // The handlers below are attached only once. OnLoaded runs again each time the item is
      // loaded, and a second set of handlers would run the command twice on one click.
      if (_firstLoad) return;
      //From here on, only executes if this is the first time this control has been loaded.
      _firstLoad = true;
      //Resond to changes in enabled so we can change the visual state accordingly
      IsEnabledChanged += (_, args) => VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
      //Monitor for clicking on menu item
      _menuItemRoot.MouseLeftButtonUp += (_, __) => {
        //Only respond to this event if this item doesn't have a sub menu (otherwise it's functioning like a button which is invalid)
        if (SubMenu != null) return;
        //Respond to this item being selected so submenu's can close themselves, this also shuts down all other menu's that are already open.
        OnSelected();
        //Handle command if applicable
        // With no CommandParameter set, the item itself is what the command is asked about and passed.
        var parameter = CommandParameter ?? this;
        if (Command != null && Command.CanExecute(parameter)) {
          Command.Execute(parameter);
        }
        // A parent that is not a Menu gives null here, and the parent notification is skipped.
        var menu = ParentMenuElement as Menu;
        //Respond to clicking on this item if our parent is a menu. If this is a submenu item things are already handled since this is not a submenu, but just a clickable item that will be efficiently passed on to the perant
        if (menu != null) menu.OnMenuItemSelected(this);
        // The strip reset runs last, after OnSelected, the item's command and the parent menu's
        // notification.
        GARBEBEXMenuStrip.ResetGARBEBEXMenuStrip(this);
      };
      //We only have hooking to do here if we do have a sub menu
      if (SubMenu != null) {
        // The submenu points back at this item, not at the menu holding it.
        SubMenu.ParentMenuElement = this;
        //When a sub item is moused over it's gotta' keep its grubby little hands off the menu button so it doesn't get shut down.
        SubMenu.MouseEnter += (_, __) => _mouseInSubMenu = true;
        //Alert that the mouse has left the sub menu.
        SubMenu.MouseLeave += (_, __) => _mouseInSubMenu = false;
      }
      //Monitor for the mouse entering this item so any other open submenu closes and our own submenu opens
      _menuItemRoot.MouseEnter += (_, __) => {
        //Cancel a close started by leaving this item, so the sub menu stays open while the mouse is back on it
        if (_pendingClose != null) _pendingClose.Dispose();
        //Close submenu that is currently open
        if (((Menu)ParentMenuElement).CurrentSubMenu != null && ((Menu)ParentMenuElement).CurrentSubMenu != SubMenu) {
          ((Menu)ParentMenuElement).CurrentSubMenu.Remove();
        }
        //Only respond to this if we have a submenu
        if (SubMenu != null) ShowSubMenu();
      };
      //Monitor for submenu's being closed if this menu has a sub menu after 0.3 seconds. If the mouse is in the sub menu by then, nothing should happen.
      _menuItemRoot.MouseLeave += (_, __) => _pendingClose = Observable.Timer(TimeSpan.FromSeconds(.3)).ObserveOnDispatcher().Subscribe(o => {
        //Make sure we have a sub menu and the mouse isn't in it
        if (SubMenu != null && !_mouseInSubMenu) {
          // This runs 0.3 seconds after leaving the item, which gives the mouse time to reach the
          // submenu and set _mouseInSubMenu first. ObserveOnDispatcher brings the callback back to
          // the UI thread. Entering this item again cancels the timer.
          HideSubMenu();
        }
      });
    }
    /// <summary>
    /// Called when unloaded.
    /// </summary>
    protected override void OnUnLoaded() {
      base.OnUnLoaded();
      // This resets the state so the next OnLoaded starts from "Normal".
      VisualStateManager.GoToState(this, "Normal", true);
    }
    /// <summary>
    /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
    /// </summary>
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      //Grab references to our submenu identifier and menu item root in their respective areas in our template.
      _subMenuIdentifier = GetTemplateChild(SubMenuIdentifier) as Grid;
      // The template must supply both parts as Grids. The as-casts give null otherwise, and
      // OnLoaded uses both fields without a null check.
      _menuItemRoot = GetTemplateChild(MenuItemRoot) as Grid;
    }
    /// <summary>
    /// Shows the sub menu.
    /// </summary>
    void ShowSubMenu() {
      //Get my menus position so we can open it in the sub menu location so it doesn't seem to just appear out of no where
      var position = SilverlightHelpers.GetPosition(this, Application.Current.RootVisual);
      //Get my actual width so we make the sub menu show up just to the right of us
      var width = ActualWidth;
      //If the menu layer already contains the menu we're supposed to be adding, return.
      if (GARBEBEXMenuStripContext.MenuLayer.Children.Contains(SubMenu)) return;
      //This only applies if the menu layer is actually a grid. If it's not, it will be because the user has hindered it in some way shape or form
      var grid = GARBEBEXMenuStripContext.MenuLayer as Grid;
      // The span only applies when the layer is a Grid. Any other panel gets the submenu with no
      // span set.
      if (grid != null) {
        //Span the column and row of whatever layer the user chooses so that our menu can appear over-top of everything else on the screen.
        Grid.SetColumnSpan(SubMenu, 99);
        // Grid clamps a span to the rows and columns it has, so 99 covers the whole of any layer
        // with up to 99 of each.
        Grid.SetRowSpan(SubMenu, 99);
      }
      //Add the sub menu to the layer that either the developer has specified or the default layer
      GARBEBEXMenuStripContext.MenuLayer.Children.Add(SubMenu);
      //Set the sub menu into position
      SilverlightHelpers.AbsoluteTransformPositionTo(SubMenu, new Point(position.X + width - 3, position.Y), Application.Current.RootVisual);
      //Set my sub menu to our current sub menu so the hierarchy is persevered for closing. The parent is always of type menu if we're trying to do this
      var parentMenu = ParentMenuElement as Menu;
      // Recording the open submenu lets a sibling's MouseEnter close it and lets CloseMenu cascade
      // into it. A parent that is not a Menu makes parentMenu null, and this line then throws.
      parentMenu.CurrentSubMenu = SubMenu;
    }
    /// <summary>
    /// Hides the sub menu.
    /// </summary>
    void HideSubMenu() {
      //If the layer the user specified or our default layer contains our sub menu, we should hide it.
      if (GARBEBEXMenuStripContext.MenuLayer.Children.Contains(SubMenu)) {
        // Removal only happens while the layer still holds the submenu, so a late timer or a
        // repeated call does nothing.
        SubMenu.Remove();
        //Remove the current submenu since we're removing our submenu
        var parentMenu = ParentMenuElement as Menu;
        // This is cleared so sibling hovers and CloseMenu don't act on a submenu that is no longer
        // shown.
        parentMenu.CurrentSubMenu = null;
      }
    }
    /// <summary>
    /// Adornment to associate with this menu item, such as a checkmark, square or radio button
    /// </summary>
    public static readonly DependencyProperty AdornmentProperty = DependencyProperty.Register("Adornment", typeof(object), typeof(MenuItem), new PropertyMetadata(null));
    /// <summary>
    /// Gets or sets whatever is associated as an adornment inside of this menu item.
    /// </summary>
    /// <value>The adornment.</value>
    public object Adornment { get { return GetValue(AdornmentProperty); } set { SetValue(AdornmentProperty, value); } }
    /// <summary>
    /// Identifies the Text dependency property.
    /// </summary>
    /// <returns>The identifier for the <see cref="P:ObveNor.Silverlight.Controls.MenuItem.Text"/> dependency property.</returns>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MenuItem), new PropertyMetadata("undefined"));
    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>The text.</value>
    public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
    /// <summary>
    /// Identifies the AcceleratorKeys dependency property.
    /// </summary>
    /// <returns>The identifier for the <see cref="P:ObveNor.Silverlight.Controls.MenuItem.AcceleratorKeys"/> dependency property.</returns>
    public static readonly DependencyProperty AcceleratorKeysProperty = DependencyProperty.Register("AcceleratorKeys", typeof(string), typeof(MenuItem), new PropertyMetadata(null));
    /// <summary>
    /// Gets or sets the AcceleratorKeys to associate with the menu item.
    /// </summary>
    /// <value>The option keys.</value>
    public string AcceleratorKeys { get { return (string)GetValue(AcceleratorKeysProperty); } set { SetValue(AcceleratorKeysProperty, value); } }
    /// <summary>
    /// Identifies the SubMenu dependency property.
    /// </summary>
    /// <returns>The identifier for the <see cref="P:ObveNor.Silverlight.Controls.MenuItem.SubMenu"/> dependency property.</returns>
    public static readonly DependencyProperty SubMenuProperty = DependencyProperty.Register("SubMenu", typeof(Menu), typeof(MenuItem), new PropertyMetadata(null));
    /// <summary>
    /// Gets or sets the sub menu. This will only exist if the menu is displayed as a selectable item of a sub menu.
    /// </summary>
    /// <value>The sub menu.</value>
    public Menu SubMenu { get { return (Menu)GetValue(SubMenuProperty); } set { SetValue(SubMenuProperty, value); } }
    /// <summary>
    /// Identifies the Command dependency property.
    /// </summary>
    /// <returns>The identifier for the <see cref="P:ObveNor.Silverlight.Controls.MenuItem.Command"/> dependency property.</returns>
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuItem), new PropertyMetadata(null));
    /// <summary>
    /// Gets or sets the command.
    /// </summary>
    /// <value>The command.</value>
    public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
    /// <summary>
    /// Identifies the CommandParameter dependency property.
    /// </summary>
    /// <returns>The identifier for the <see cref="P:ObveNor.Silverlight.Controls.MenuItem.CommandParameter"/> dependency property.</returns>
    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(MenuItem), new PropertyMetadata(null));
    /// <summary>
    /// Gets or sets the command parameter.
    /// </summary>
    /// <value>The command parameter.</value>
    public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
  }
}
