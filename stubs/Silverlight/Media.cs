// Stand-in for Silverlight: brushes, colours, transforms, shapes and the visual tree helper. Nothing is
// painted; transforms only move (translates add up, other transforms are kept but do not move).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Windows.Media
{
    /// <summary>
    /// Brushes, colours and shapes only hold values, and nothing is painted. Transforms are reduced
    /// to their summed translates, so a rotation never moves a point, unlike Silverlight.
    /// </summary>
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }

        internal static Color Parse(string text)
        {
            var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null) throw new FormatException("Unknown colour '" + text + "'.");
            return (Color)named.GetValue(null);
        }
    }

    public class Brush { }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public abstract class GeneralTransform
    {
        public Point Transform(Point point)
        {
            // Only the translation is applied, so a RotateTransform, or a group holding one, gives
            // the point back merely shifted. Silverlight applies the full transform.
            var t = System.Windows.Media.Transform.TranslationOf(this as Transform);
            return new Point(point.X + t.X, point.Y + t.Y);
        }
    }

    public abstract class Transform : GeneralTransform
    {

        /// <summary>How far a transform moves things: the sum of its translates.</summary>
        internal static Point TranslationOf(Transform transform)
        {
            var translate = transform as TranslateTransform;
            if (translate != null) return new Point(translate.X, translate.Y);
            var group = transform as TransformGroup;
            if (group == null) return new Point();
            double x = 0, y = 0;
            foreach (var child in group.Children)
            {
                var t = TranslationOf(child);
                x += t.X;
                y += t.Y;
            }
            return new Point(x, y);
        }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public sealed class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public sealed class TransformCollection : List<Transform> { }

    public sealed class TransformGroup : Transform
    {
        private readonly TransformCollection _children = new TransformCollection();
        public TransformCollection Children { get { return _children; } }
    }

    public sealed class PointCollection : List<Point> { }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? 0 : element.VisualChildren.Count();
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).VisualChildren.ElementAt(childIndex);
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element != null ? element.VisualParent : null;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>Takes the element's size in pixels and paints nothing.</summary>
    public sealed class WriteableBitmap
    {
        /// <summary>
        /// The transform argument is ignored and no pixels are rendered; only the element's size is
        /// taken. Silverlight renders the element through the transform.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            var fe = element as FrameworkElement;
            PixelWidth = fe != null ? (int)fe.ActualWidth : 0;
            PixelHeight = fe != null ? (int)fe.ActualHeight : 0;
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), new PropertyMetadata(null));
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), new PropertyMetadata(null));

        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
    }

    public sealed class Ellipse : Shape { }

    public sealed class Polygon : Shape
    {
        private PointCollection _points = new PointCollection();
        public PointCollection Points { get { return _points; } set { _points = value; } }
    }
}
