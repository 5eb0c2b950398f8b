using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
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

        /// <summary>The host's waits block a pool thread, and the test runner holds others: timers need more.</summary>
        static Hosted()
        {
            System.Threading.ThreadPool.SetMinThreads(16, 16);
        }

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

        /// <summary>"@N" for the element in a freshly printed tree, to name it in a command.</summary>
        public string At(UIElement element)
        {
            Print();
            var index = _session.IndexInLastTree(element);
            Assert.True(index >= 0, "the element is not in the tree");
            return "@" + index;
        }

        /// <summary>Runs a pointer command ("click", "down", "up", "enter", "leave") on the element.</summary>
        public string Do(string command, UIElement element)
        {
            return Run(command + " " + At(element));
        }

        /// <summary>The element and everything under it, in tree order.</summary>
        public static IEnumerable<DependencyObject> Walk(DependencyObject element)
        {
            yield return element;
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                foreach (var e in Walk(VisualTreeHelper.GetChild(element, i))) yield return e;
        }

        public IEnumerable<T> All<T>()
        {
            return Walk(Application.RootVisual).OfType<T>();
        }

        public GARBEBEXLayoutPanel Layout { get { return All<GARBEBEXLayoutPanel>().Single(); } }

        public T Find<T>(string target) where T : class
        {
            return _session.Find(target) as T;
        }
    }
}
