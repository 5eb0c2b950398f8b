using System.Windows;

namespace MenuOnly
{
    /// <summary>
    /// The application the plug-in starts: it shows the main page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            Startup += ApplicationStartup;
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            RootVisual = new MainPage();
        }
    }
}
