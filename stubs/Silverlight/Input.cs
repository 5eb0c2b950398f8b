// Stand-in for Silverlight: mouse event arguments and cursors.
namespace System.Windows.Input
{
    /// <summary>
    /// Pointer positions are kept relative to the root. GetPosition subtracts only the target's
    /// summed Canvas offsets and translates, so rotations are ignored, unlike Silverlight.
    /// </summary>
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
        internal Cursor() { }
    }

    public static class Cursors
    {
        public static readonly Cursor Arrow = new Cursor();
        public static readonly Cursor SizeWE = new Cursor();
        public static readonly Cursor SizeNS = new Cursor();
        public static readonly Cursor SizeNWSE = new Cursor();
        public static readonly Cursor SizeNESW = new Cursor();
    }
}
