/*
 * Code-behind for the exported main page view. On load it binds to the imported main page view
 * model, and its close button removes the nearest enclosing WindowBase.
 */
using System.ComponentModel.Composition;
using System.Windows;
using ObveNor.Silverlight.Controls;
using System.ComponentModel.Composition.Hosting;
using ObveNor.SLend.ViewModels;
using ObveNor.Silverlight.Helpers.MEF;

namespace ObveNor.SLend.Views
{
    [Export("MainPageView", typeof(MainPage))]
    public partial class MainPage
    {
        [Import("LorveRen.SLend.ViewModels.MainPageViewModel", typeof(MainPageViewModel))]
        public MainPageViewModel VM { get; set; }

        public MainPage()
        {
            InitializeComponent();
            Loaded += MainPageLoaded;
        }

        private void MainPageLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on every load, so if VM has not been imported by then, DataContext is set to
            // null.
            DataContext = VM;
        }

        private void ButtonCloseWindowClick(object sender, RoutedEventArgs e)
        {
            var b = sender as System.Windows.Controls.Button;

            if (b == null) return;

            var win = b.FindParentByType<WindowBase>();

            // A button outside any WindowBase does nothing.
            if (win == null) return;
            win.Remove();
        }
    }
}
