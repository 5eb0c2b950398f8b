/*
 * Handles menu selections in the page's code-behind. Each handler builds a message naming the
 * selected item and adds it to the view model's shared Messages collection. It then schedules that
 * message's removal four seconds later on the UI dispatcher. The constructor takes the view model
 * from DataContext and gives it a reference back to the page.
 */
using System;
using System.Windows.Controls;
using ObveNor.Silverlight.Controls;

namespace MenuOnly
{
    public partial class MainPage : UserControl
    {
        ViewModel _vm;

        public MainPage()
        {
            InitializeComponent();

            // Read after InitializeComponent so any DataContext declared in markup is already set;
            // the as cast leaves _vm null when it is not a ViewModel.
            _vm             = DataContext as ViewModel;
            if (_vm != null)
                _vm.View    = this;
        }

        void MenuItem_Selected(object sender, EventArgs e)
        {
            var message     = String.Format("MenuItem '{0}' was selected using a MenuItem level event handler.", (sender as MenuItem).Text);

            _vm.Messages.Add(message);
            
            // The timer fires once after four seconds; ObserveOnDispatcher moves the removal onto
            // the UI thread, where the bound collection must be changed.
            Observable.Timer(TimeSpan.FromSeconds(4))
                .ObserveOnDispatcher()
                .Subscribe(t => _vm.Messages.Remove(message));
        }

        private void Menu_MenuItemSelected(object sender, MenuItemSelectedEventArgs e)
        {
            var message = String.Format("MenuItem '{0}' was selected using a Menu level event handler.", e.SelectedMenuItem.Text);

            _vm.Messages.Add(message);

            Observable.Timer(TimeSpan.FromSeconds(4))
                .ObserveOnDispatcher()
                .Subscribe(t => _vm.Messages.Remove(message));
        }
    }
}
