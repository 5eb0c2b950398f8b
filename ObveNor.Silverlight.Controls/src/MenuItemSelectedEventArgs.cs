/*
 * Event data naming the chosen menu item, set in the constructor and read-only after.
 */
using System;

namespace ObveNor.Silverlight.Controls
{
    public class MenuItemSelectedEventArgs : EventArgs
    {
        public MenuItemSelectedEventArgs(MenuItem selectedMenuItem)
        {
            SelectedMenuItem = selectedMenuItem;
        }

        public MenuItem SelectedMenuItem { get; private set; }
    }
}
