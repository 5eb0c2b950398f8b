/*
 * Supplies the data and command behind the menu page: a Messages collection and a MenuItemSelected
 * command that reacts to the chosen item's Text. Two texts trigger special actions and add no
 * message; any other text adds a message that is removed four seconds later.
 */
using System;
using System.Windows.Browser;
using System.Windows.Input;
using ObveNor.Silverlight.Controls;
using ObveNor.Silverlight.Controls.Commanding;
using System.Collections.ObjectModel;
using System.Linq;

namespace MenuOnly
{
    public class ViewModel
    {
        ICommand _menuItemSelected = null;

        ObservableCollection<string> _messages = new ObservableCollection<string>();

        public ObservableCollection<string> Messages
        {
            get { return _messages; }
            set { _messages = value; }
        }

        /// <summary>
        /// Set by the MainPage constructor; nothing in this class reads it.
        /// </summary>
        internal MainPage View { get; set; }

        public ICommand MenuItemSelected
        {
            get
            {
                // Creates the command on first read and returns that same instance afterwards.
                return (_menuItemSelected != null) ?
                    _menuItemSelected :
                    _menuItemSelected = new CommandBinding<MenuItem>(DoMenuItemSelected);
            }
        }
        void DoMenuItemSelected(MenuItem selectedMenuItem)
        {
            // Matching is on exact display text, so renaming an item changes which branch runs.
            switch (selectedMenuItem.Text)
            {
                case "About GARBEBEX Studios":
                    // Opens the link in a new browser window through the HTML bridge.
                    HtmlPage.Window.Navigate(new Uri("http://www.studio.example/"), "_blank");
                    return;

                case "Toggle Window":
                    // Finds the GARBEBEXWindow whose WindowID is "testWindow"; SingleOrDefault
                    // yields null when none matches and throws if several do.
                    var garbebex_window = GARBEBEXLayoutPanel.PersistentControlRegistry.Where(o => o is GARBEBEXWindow && ((GARBEBEXWindow)o).WindowID == "testWindow").SingleOrDefault() as GARBEBEXWindow;

                    if (garbebex_window != null)
                    {
                        // A non-null ContainerContext counts as the window being shown, so it is
                        // removed; otherwise it is restored.
                        if (garbebex_window.ContainerContext != null)
                            garbebex_window.Remove();
                        else
                            garbebex_window.Restore();
                    }
                    return;
            }

            var msg = String.Format("MenuItem '{0}' was selected using a Menu Command Binding.", selectedMenuItem.Text);

            Messages.Add(msg);

            // msg is captured so exactly this string is removed when the timer fires.
            Observable.Timer(TimeSpan.FromSeconds(4))
                .ObserveOnDispatcher()
                .Subscribe(e => Messages.Remove(msg));
        }
    }
}
