namespace ObveNor.Silverlight.Controls {
  /// <summary>
  /// Represents a menu item that is only used for viewing inside of a menu, does nothing but display layout, separating groups of related elements
  /// </summary>
  public class MenuItemSeparator : MenuItem {
    /// <summary>
    /// Initializes a new instance of the <see cref="MenuItemSeparator"/> class.
    /// </summary>
    public MenuItemSeparator() {
      // The separator gets its own style instead of the MenuItem template.
      DefaultStyleKey = typeof(MenuItemSeparator);
    }
    /// <summary>
    /// Overrides the menu item base loading since separators need none
    /// </summary>
    protected override void OnLoaded() {
    }
  }
}
