using System;
using System.Windows;

namespace ObveNor.Silverlight.Helpers.UX
{
    public static class UIThread
    {
        /// <summary>
        /// Runs the action on the UI thread: at once when called there, else through its dispatcher.
        /// </summary>
        public static void Invoke(Action action)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
