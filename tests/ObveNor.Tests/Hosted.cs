using System.Linq;
using System.Windows;
using Host;
using ObveNor.Silverlight.Controls;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObveNor.Tests
{
    /// <summary>
    /// An app started through the host's routine. Each start is a new plug-in, so the library's
    /// process-wide registry and log start empty, as they would in a new plug-in.
    /// </summary>
    internal sealed class Hosted
    {
        private readonly HostSession _session;

        private Hosted(string app)
        {
            GARBEBEXLayoutPanel.PersistentControlRegistry.Clear();
            Logger.Clear();
            _session = HostSession.Start(app);
            Assert.DoesNotContain("error:", _session.StartOutput);
            Tree = _session.StartOutput;
        }

        public static Hosted SLend() { return new Hosted("ObveNor.SLend"); }

        public static Hosted MenuOnly() { return new Hosted("MenuOnly"); }

        /// <summary>The tree as last printed.</summary>
        public string Tree { get; private set; }

        public Application Application { get { return _session.Application; } }

        /// <summary>Runs the commands, one a line, and gives what the host printed; no command may fail.</summary>
        public string Run(params string[] commands)
        {
            var output = string.Concat(commands.Select(_session.Run));
            Assert.DoesNotContain("error:", output);
            return output;
        }

        /// <summary>Prints the tree again and gives it.</summary>
        public string Print()
        {
            return Tree = Run("tree");
        }

        public T Find<T>(string target) where T : class
        {
            return _session.Find(target) as T;
        }

        /// <summary>The line of the printed tree that shows the element.</summary>
        public string LineOf(string target)
        {
            var tree = Print();
            var element = _session.Find(target);
            return tree.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => element != null && _session.Find(l.Split(' ')[0]) == element);
        }
    }
}
