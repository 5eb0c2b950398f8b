// The host's routine, shared by the command line and the tests: starts an app as the plug-in would, prints
// its element tree and delivers pointer input (see README for the commands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Host
{
    public sealed class HostSession
    {
        private readonly StringWriter _output = new StringWriter();
        private readonly List<UIElement> _lastTree = new List<UIElement>();
        private List<UIElement> _pointerPath = new List<UIElement>();
        private UIElement _pressed;
        private Point _pointer;
        private bool _pointerMoved;

        private HostSession() { }

        public Application Application { get; private set; }

        /// <summary>What the start printed: errors, if any, and the tree.</summary>
        public string StartOutput { get; private set; }

        private UIElement Root { get { return Application.RootVisual; } }

        /// <summary>Creates the app's Application class, raises Startup, shows the root visual and runs the
        /// dispatcher until it is idle.</summary>
        public static HostSession Start(string appAssemblyName)
        {
            var session = new HostSession();
            Deployment.Reset(session._output);
            var assembly = Assembly.Load(new AssemblyName(appAssemblyName));
            var appType = assembly.GetTypes().First(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract);
            session.StartOutput = session.Capture(() =>
            {
                session.Application = (Application)Activator.CreateInstance(appType);
                session.Application.RaiseStartup();
                Deployment.Current.Dispatcher.RunUntilIdle();
                session.PrintTree();
            });
            return session;
        }

        /// <summary>Runs one command line and the dispatcher until it is idle; gives what was printed.</summary>
        public string Run(string line)
        {
            return Capture(() =>
            {
                var trimmed = line.Trim();
                var space = trimmed.IndexOf(' ');
                var command = space < 0 ? trimmed : trimmed.Substring(0, space);
                var argument = space < 0 ? string.Empty : trimmed.Substring(space + 1).Trim();
                Execute(command, argument);
                Deployment.Current.Dispatcher.RunUntilIdle();
            });
        }

        private string Capture(Action action)
        {
            // An exception from the app is printed and the session goes on; in Silverlight it
            // would reach Application.UnhandledException instead.
            try
            {
                action();
            }
            catch (Exception e)
            {
                var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                _output.WriteLine("error: " + error);
            }
            var text = _output.ToString();
            _output.GetStringBuilder().Clear();
            return text;
        }

        private void Execute(string command, string argument)
        {
            switch (command)
            {
                case "":
                    return;
                case "tree":
                    PrintTree();
                    return;
                case "wait":
                    Deployment.Current.Dispatcher.RunFor(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture)));
                    return;
                case "move":
                    var xy = argument.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    _pointer = new Point(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
                    _pointerMoved = true;
                    // The move goes to the pressed element, or else the root, without hit-testing
                    // the point; Silverlight sends MouseMove to the element under the pointer
                    // unless one has captured the mouse.
                    Bubble(_pressed != null && IsOnScreen(_pressed) ? _pressed : Root, MouseEventKind.Move, new MouseEventArgs());
                    return;
            }
            var target = Find(argument);
            if (target == null)
            {
                _output.WriteLine("unknown target: " + argument);
                return;
            }
            switch (command)
            {
                case "click":
                    if (Press(target, MouseEventKind.LeftButtonDown)) Press(target, MouseEventKind.LeftButtonUp);
                    break;
                case "down":
                    Press(target, MouseEventKind.LeftButtonDown);
                    break;
                case "up":
                    Press(target, MouseEventKind.LeftButtonUp);
                    break;
                case "enter":
                    Enter(target);
                    break;
                case "leave":
                    Leave(target);
                    break;
                default:
                    _output.WriteLine("unknown command: " + command);
                    break;
            }
        }

        /// <summary>The element's N in the last printed tree, or -1.</summary>
        public int IndexInLastTree(UIElement element)
        {
            return _lastTree.IndexOf(element);
        }

        /// <summary>The element for T: @N of the last printed tree, an x:Name, or a shown text, first in tree
        /// order.</summary>
        public UIElement Find(string target)
        {
            target = target.Trim();
            if (target.Length > 1 && target.StartsWith("\"") && target.EndsWith("\"")) target = target.Substring(1, target.Length - 2);
            int index;
            if (target.StartsWith("@") && int.TryParse(target.Substring(1), out index))
                return index >= 0 && index < _lastTree.Count ? _lastTree[index] : null;
            var all = Walk(Root).ToList();
            return all.FirstOrDefault(e => e is FrameworkElement && ((FrameworkElement)e).Name == target)
                   ?? all.FirstOrDefault(e => ShownText(e) == target);
        }

        private static IEnumerable<UIElement> Walk(UIElement element)
        {
            yield return element;
            foreach (var child in element.VisualChildren)
                foreach (var e in Walk(child)) yield return e;
        }

        private bool IsOnScreen(UIElement element) { return LayoutManager.IsLive(element); }

        /// <summary>A control has no look of its own: the pointer on it is on its template's root.</summary>
        private static UIElement HitElement(UIElement target)
        {
            while (target is Control && target.VisualChildren.Any()) target = target.VisualChildren.First();
            return target;
        }

        private bool Refused(UIElement target)
        {
            for (var e = target; e != null; e = e.VisualParent)
            {
                if (e.Visibility == Visibility.Collapsed || !e.IsHitTestVisible)
                {
                    _output.WriteLine("refused: " + Describe(target) + (e == target ? " is " : " lies under " + Describe(e) + ", ")
                                      + (e.Visibility == Visibility.Collapsed ? "collapsed" : "not hit-test visible"));
                    return true;
                }
            }
            if (IsOnScreen(target)) return false;
            _output.WriteLine("refused: " + Describe(target) + " is not on screen");
            return true;
        }

        private bool Press(UIElement target, MouseEventKind kind)
        {
            var source = HitElement(target);
            if (Refused(source)) return false;
            if (!_pointerMoved) _pointer = target.RootPosition;
            MovePointer(PathTo(target));
            if (kind == MouseEventKind.LeftButtonDown) _pressed = source;
            Bubble(source, kind, new MouseButtonEventArgs());
            if (kind == MouseEventKind.LeftButtonUp) _pointerMoved = false;
            return true;
        }

        private void Bubble(UIElement source, MouseEventKind kind, MouseEventArgs args)
        {
            args.Position = _pointer;
            for (var e = source; e != null; e = e.VisualParent)
            {
                e.RaiseMouse(kind, args);
                // Bubbling stops at the first handled element; Silverlight still calls handlers
                // added with handledEventsToo on the elements above.
                if (UIElement.IsHandled(args)) break;
            }
        }

        /// <summary>The pointer moves onto the target: the elements it leaves get MouseLeave (innermost first),
        /// those it comes into get MouseEnter (outermost first), each element alone.</summary>
        private void Enter(UIElement target)
        {
            if (!Refused(HitElement(target))) MovePointer(PathTo(target));
        }

        /// <summary>The elements the pointer is in when it is on the target.</summary>
        private static List<UIElement> PathTo(UIElement target)
        {
            var path = new List<UIElement>();
            for (var e = target; e != null; e = e.VisualParent) path.Insert(0, e);
            for (var e = target; e is Control && e.VisualChildren.Any();) path.Add(e = e.VisualChildren.First());
            return path;
        }

        /// <summary>The pointer leaves the target for its parent.</summary>
        private void Leave(UIElement target)
        {
            if (!_pointerPath.Contains(target)) _pointerPath = PathTo(target);
            MovePointer(_pointerPath.TakeWhile(e => e != target).ToList());
        }

        private void MovePointer(List<UIElement> path)
        {
            var old = _pointerPath;
            _pointerPath = path;
            foreach (var e in old.Where(e => !path.Contains(e)).Reverse()) e.RaiseMouse(MouseEventKind.Leave, new MouseEventArgs { Position = _pointer });
            foreach (var e in path.Where(e => !old.Contains(e))) e.RaiseMouse(MouseEventKind.Enter, new MouseEventArgs { Position = _pointer });
        }

        /// <summary>One element a line, indented by depth: @N Type #name "text" [State] at X,Y W×H z=N collapsed no-hit.</summary>
        public void PrintTree()
        {
            _lastTree.Clear();
            if (Root != null) Print(Root, 0);
        }

        private void Print(UIElement element, int depth)
        {
            _lastTree.Add(element);
            _output.Write(new string(' ', depth * 2));
            _output.WriteLine(Describe(element));
            foreach (var child in element.VisualChildren) Print(child, depth + 1);
        }

        private string Describe(UIElement element)
        {
            var index = _lastTree.IndexOf(element);
            var text = (index < 0 ? "@?" : "@" + index) + " " + element.GetType().Name;
            var framework = element as FrameworkElement;
            if (framework != null && !string.IsNullOrEmpty(framework.Name)) text += " #" + framework.Name;
            var shown = ShownText(element);
            if (!string.IsNullOrEmpty(shown)) text += " \"" + shown + "\"";
            if (element.VisualStateName != null) text += " [" + element.VisualStateName + "]";
            var offset = element.Offset;
            if (offset.X != 0 || offset.Y != 0) text += " at " + Number(offset.X) + "," + Number(offset.Y);
            if (framework != null && (!double.IsNaN(framework.Width) || !double.IsNaN(framework.Height)))
                text += " " + Number(framework.Width) + "×" + Number(framework.Height);
            if (element.HasLocalValue(Canvas.ZIndexProperty)) text += " z=" + Canvas.GetZIndex(element);
            if (element.Visibility == Visibility.Collapsed) text += " collapsed";
            if (!element.IsHitTestVisible) text += " no-hit";
            return text;
        }

        private static string Number(double value)
        {
            return double.IsNaN(value) ? "auto" : value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>What an element shows: a TextBlock's text, a Text or Title (menu items, menus, tabs), a
        /// button's caption.</summary>
        public static string ShownText(UIElement element)
        {
            var textBlock = element as TextBlock;
            if (textBlock != null) return textBlock.Text;
            var button = element as Button;
            if (button != null) return button.Content as string;
            var property = element.GetType().GetProperty("Text") ?? element.GetType().GetProperty("Title");
            return property != null && property.PropertyType == typeof(string) ? (string)property.GetValue(element) : null;
        }
    }
}
