// Stand-in for Silverlight: the application, its dispatcher (a queue the host runs on its one UI thread),
// the host's layout passes (templates, LayoutUpdated, Loaded/Unloaded), the browser and the designer.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public sealed class StartupEventArgs : EventArgs { }

    public class Application
    {
        private UIElement _rootVisual;

        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public UIElement RootVisual
        {
            get { return _rootVisual; }
            set
            {
                _rootVisual = value;
                LayoutManager.Touch(value);
            }
        }

        public event StartupEventHandler Startup;

        internal void RaiseStartup()
        {
            if (Startup != null) Startup(this, new StartupEventArgs());
        }

        /// <summary>Reads "/Assembly;component/path.xaml" from that assembly's resources onto the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var text = resourceLocator.OriginalString.TrimStart('/');
            var split = text.IndexOf(";component/", StringComparison.Ordinal);
            var assembly = Reflection.Assembly.Load(text.Substring(0, split));
            var root = XamlParser.ReadResource(assembly, text.Substring(split + ";component/".Length));
            if (root == null) throw new IOException("XAML resource " + resourceLocator + " not found.");
            XamlParser.Load(root, assembly, component);
        }
    }

    public sealed class Deployment
    {
        private static Deployment _current = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current { get { return _current; } }
        public Dispatcher Dispatcher { get { return _dispatcher; } }

        /// <summary>A new plug-in instance: a new application, dispatcher and screen, on the calling thread.</summary>
        internal static void Reset(TextWriter output)
        {
            _current = new Deployment();
            LayoutManager.Reset();
            HostOutput.Writer = output;
        }
    }

    /// <summary>Where the stand-in reports what a browser would do and errors of queued work.</summary>
    internal static class HostOutput
    {
        internal static TextWriter Writer = Console.Out;
    }

    /// <summary>Each layout pass raises Unloaded on the elements that left the tree under the root visual,
    /// applies the templates of those that joined it, raises LayoutUpdated on every element on screen that
    /// listens, then Loaded on the joined elements. An element moved within one pass is unloaded and loaded.</summary>
    internal static class LayoutManager
    {
        private static List<UIElement> _touched = new List<UIElement>();
        private static List<FrameworkElement> _leaving = new List<FrameworkElement>();
        private static List<FrameworkElement> _listeners = new List<FrameworkElement>();
        private static bool _queued;

        internal static void Reset()
        {
            _touched = new List<UIElement>();
            _leaving = new List<FrameworkElement>();
            _listeners = new List<FrameworkElement>();
            _queued = false;
        }

        internal static void Touch(UIElement element)
        {
            if (element == null) return;
            _touched.Add(element);
            Queue();
        }

        internal static void Leave(UIElement element)
        {
            var framework = element as FrameworkElement;
            if (framework != null && framework.IsLoaded) _leaving.Add(framework);
            foreach (var child in element.VisualChildren) Leave(child);
            Queue();
        }

        internal static void ListenToLayout(FrameworkElement element)
        {
            if (!_listeners.Contains(element)) _listeners.Add(element);
        }

        internal static bool IsLive(UIElement element)
        {
            var root = Application.Current != null ? Application.Current.RootVisual : null;
            if (root == null) return false;
            var top = element;
            while (top.VisualParent != null) top = top.VisualParent;
            return top == root;
        }

        private static void Queue()
        {
            if (_queued) return;
            _queued = true;
            Deployment.Current.Dispatcher.BeginInvoke(new Action(Pass));
        }

        private static void Pass()
        {
            _queued = false;
            var leaving = _leaving.Distinct().ToList();
            _leaving.Clear();
            foreach (var element in leaving.Where(e => e.IsLoaded))
            {
                element.IsLoaded = false;
                element.RaiseUnloaded();
            }
            var touched = _touched.Distinct().Where(IsLive).ToList();
            _touched.Clear();
            var loading = new List<FrameworkElement>();
            foreach (var element in touched) Collect(element, loading);
            foreach (var listener in _listeners.ToList().Where(l => l.HasLayoutListeners && IsLive(l)))
                listener.RaiseLayoutUpdated();
            foreach (var element in loading.Distinct().Where(e => !e.IsLoaded && IsLive(e)))
            {
                element.IsLoaded = true;
                element.RaiseLoaded();
            }
            if (loading.Count > 0) Queue();
        }

        private static void Collect(UIElement element, List<FrameworkElement> loading)
        {
            var control = element as Control;
            if (control != null) control.EnsureTemplate();
            var framework = element as FrameworkElement;
            if (framework != null && !framework.IsLoaded) loading.Add(framework);
            foreach (var child in element.VisualChildren) Collect(child, loading);
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>A queue of work that the host runs on its one UI thread.</summary>
    public sealed class Dispatcher
    {
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private readonly Thread _thread = Thread.CurrentThread;

        public bool CheckAccess() { return Thread.CurrentThread == _thread; }

        public void BeginInvoke(Action a)
        {
            _queue.Enqueue(a);
            _signal.Set();
        }

        /// <summary>Runs queued work until none is left.</summary>
        internal void RunUntilIdle()
        {
            Action work;
            while (_queue.TryDequeue(out work)) Run(work);
        }

        /// <summary>Runs queued work as it comes for the given time.</summary>
        internal void RunFor(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            for (var left = time; left > TimeSpan.Zero; left = end - DateTime.UtcNow)
            {
                RunUntilIdle();
                _signal.WaitOne(left);
            }
            RunUntilIdle();
        }

        private static void Run(Action work)
        {
            try
            {
                work();
            }
            catch (Exception e)
            {
                var error = e is Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                HostOutput.Writer.WriteLine("error: " + error);
            }
        }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        private static readonly HtmlWindow TheWindow = new HtmlWindow();
        public static HtmlWindow Window { get { return TheWindow; } }
    }

    /// <summary>Prints the address and target it is asked to open; opens nothing.</summary>
    public sealed class HtmlWindow
    {
        public void Navigate(Uri navigateToUri, string target)
        {
            HostOutput.Writer.WriteLine("browser: navigate " + navigateToUri + " target " + target);
        }
    }
}

namespace System.ComponentModel
{
    using System.Windows;

    public static class DesignerProperties
    {
        /// <summary>The host is no designer.</summary>
        public static bool GetIsInDesignMode(DependencyObject element) { return false; }
    }
}

namespace System.Reactive.Linq
{
    using System.Windows;

    public static class DispatcherObservable
    {
        /// <summary>Delivers each notification through the dispatcher of the UI thread.</summary>
        public static IObservable<T> ObserveOnDispatcher<T>(this IObservable<T> source)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            return Observable.Create<T>(observer => source.Subscribe(
                value => dispatcher.BeginInvoke(() => observer.OnNext(value)),
                error => dispatcher.BeginInvoke(() => observer.OnError(error)),
                () => dispatcher.BeginInvoke(observer.OnCompleted)));
        }
    }
}
