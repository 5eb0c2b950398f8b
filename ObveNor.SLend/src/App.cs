using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ObveNor.Silverlight.Helpers.MEF;
using ObveNor.SLend.Views;

namespace ObveNor.SLend
{
    /// <summary>
    /// The application the plug-in starts: it composes the application's parts and shows the main page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Startup += ApplicationStartup;
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            ContainerContext.Current.Container = new CompositionContainer(new AssemblyCatalog(typeof(App).Assembly));
            RootVisual = ContainerContext.Current.Container.GetExportedValue<MainPage>("MainPageView");
        }
    }
}
