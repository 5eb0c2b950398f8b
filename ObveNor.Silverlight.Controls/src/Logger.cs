#region Using Directives
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
#endregion

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// A static class for logging activity.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// field to hold list of log entries
        /// </summary>
        private static readonly ObservableCollection<string> Logentries = new ObservableCollection<string>();

        /// <summary>
        /// Clears the log entries.
        /// </summary>
        public static void Clear()
        {
            Entries.Clear();
        }

        /// <summary>
        /// Adds a log entry to the end of the list.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="logEntry">The log entry.</param>
        public static void AddEntry(string source, string logEntry)
        {
            // An empty source gives the bare entry: ("", "moved") becomes "moved" and ("Grid",
            // "moved") becomes "(Grid) moved". A null source is not empty and gives "() moved".
            Entries.Add((source == string.Empty) ? string.Format("{0}", logEntry) : string.Format("({0}) {1}", source, logEntry));
        }

        /// <summary>
        /// Inserts a log entry at the front of the list.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="logEntry">The log entry.</param>
        public static void InsertEntry(string source, string logEntry)
        {
            // Index 0 keeps the newest inserted entry first.
            Entries.Insert(0, (source == string.Empty) ? string.Format("{0}", logEntry) : string.Format("({0}) {1}", source, logEntry));
        }

        /// <summary>
        /// Gets the entries.
        /// </summary>
        /// <value>The entries.</value>
        public static ObservableCollection<string> Entries
        {
            // The one shared live collection is returned, so bindings see every change and callers
            // can also edit it.
            get { return Logentries; }
        }
    }
}
