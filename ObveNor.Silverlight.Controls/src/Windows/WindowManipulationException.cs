/*
 * Exception that carries the affected window and a caller-supplied message, which Message returns.
 */
using System;

namespace ObveNor.Silverlight.Controls.Windows
{
    public class WindowManipulationException : Exception
    {
        readonly string _message;
        readonly IWindow _win;
        public WindowManipulationException(IWindow window,string message)
        {
            _message = message;
            _win = window;
        }
        public IWindow Window
        {
            get { return _win; }
        }
        public override string Message
        {
            // The base Exception constructor never receives the message, so this override is what
            // exposes it; a null message passes through unchanged.
            get { return _message; }
        }
    }
}
