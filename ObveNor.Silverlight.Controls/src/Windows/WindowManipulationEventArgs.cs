/*
 * Event data naming the window an event concerns, fixed at construction.
 */
using System;

namespace ObveNor.Silverlight.Controls.Windows
{
    public class WindowManipulationEventArgs:EventArgs
    {
        public WindowManipulationEventArgs(IWindow window)
        {
            Source = window;
        }

        public IWindow Source { get; private set; }
    }
}
