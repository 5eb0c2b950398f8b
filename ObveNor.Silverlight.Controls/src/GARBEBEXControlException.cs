/*
 * An exception whose Message returns exactly the text given to its constructor.
 */
using System;

namespace ObveNor.Silverlight.Controls
{
    internal class GARBEBEXControlException: Exception
    {
        private readonly string _message;

        public GARBEBEXControlException(string message)
        {
            _message = message;
        }
        /// <summary>
        /// Needed because the base constructor never receives the text.
        /// </summary>
        public override string Message
        {
            get
            {
                return _message;
            }
        }
    }
}
