// Stand-in for Silverlight: mouse event arguments and cursors.
namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        /// <summary>The pointer, in the root's coordinates.</summary>
        internal Point Position { get; set; }

        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return Position;
            var origin = relativeTo.RootPosition;
            return new Point(Position.X - origin.X, Position.Y - origin.Y);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class Cursor
    {
        private readonly string _name;
        internal Cursor(string name) { _name = name; }
        public override string ToString() { return _name; }
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor("Arrow");
        public static readonly Cursor SizeWE = new Cursor("SizeWE");
        public static readonly Cursor SizeNS = new Cursor("SizeNS");
        public static readonly Cursor SizeNWSE = new Cursor("SizeNWSE");
        public static readonly Cursor SizeNESW = new Cursor("SizeNESW");
    }
}
