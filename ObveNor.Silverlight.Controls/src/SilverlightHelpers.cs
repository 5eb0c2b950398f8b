/*
 * Visual-tree helpers for moving an element by stacking translate transforms, reading its position
 * against a root, and depth-first searches up and down the tree. Both positioning methods work
 * from the element's top-left corner, found by transforming the origin into the root's
 * coordinates, with Application.Current.RootVisual as the root when none is given.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ObveNor.Silverlight.Controls
{
    public static class SilverlightHelpers
    {
        /// <summary>
        /// The origin, taken as the element's own top-left corner.
        /// </summary>
        private static readonly Point DefaultPoint = new Point(0,0);

        /// <summary>
        /// Each call appends a new TranslateTransform, so moves add up: two calls with (10, 0)
        /// shift the element 20 to the right. A transform that is not a TransformGroup is kept as
        /// the group's first child.
        /// </summary>
        public static void RelativeTransformPositionTo(this FrameworkElement that, Point position)
        {
            var transformGroup = that.RenderTransform as TransformGroup;
            if (transformGroup == null)
            {
                transformGroup = new TransformGroup();
                transformGroup.Children.Add(that.RenderTransform);
            }
            var windowTransform = new TranslateTransform {X = position.X, Y = position.Y};
            transformGroup.Children.Add(windowTransform);
            that.RenderTransform = transformGroup;
        }

        /// <summary>
        /// Moves by the difference between the target and the current top-left: at (30, 40) with
        /// target (100, 50) it appends a translation of (70, 10). Without a root it does nothing.
        /// </summary>
        public static void AbsoluteTransformPositionTo( this FrameworkElement that, Point position, UIElement relativeTo)
        {
            var root = relativeTo ?? Application.Current.RootVisual;
            if (root == null) return;

            var transform = that.TransformToVisual(root);
            var currentPoint = transform.Transform(DefaultPoint);
            that.RelativeTransformPositionTo(new Point(position.X - currentPoint.X, position.Y - currentPoint.Y));
        }

        public static Point GetPosition(this FrameworkElement that, UIElement relativeTo)
        {
            var root = relativeTo ?? Application.Current.RootVisual;
            return root == null ? DefaultPoint : that.TransformToVisual(root).Transform(DefaultPoint);

        }

        /// <summary>
        /// The starting element itself is never tested; returns null once the tree root is passed
        /// with no match.
        /// </summary>
        public static T FindParentByType<T>(this DependencyObject startingElement) where T :class
        {
            var parent = VisualTreeHelper.GetParent(startingElement);
            if (parent == null)
                return default(T);
            if (parent is T)
                return parent as T;
            return FindParentByType<T>(parent);
        }

        /// <summary>
        /// Depth-first in child order, starting element excluded; the first match wins, so a deep
        /// match under an earlier child beats a later sibling.
        /// </summary>
        public static T FindElement<T>(this DependencyObject startingElement) where T : class
        {
            var count = VisualTreeHelper.GetChildrenCount(startingElement);
            for(int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(startingElement, i);
                if (child is T)
                    return child as T;
                var found = FindElement<T>(child);
                if (found != default(T))
                    return found;
            }
            return default(T);
        }

        public static T FindElement<T>(this DependencyObject startingElement, string name) where T : class
        {
            var count = VisualTreeHelper.GetChildrenCount(startingElement);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(startingElement, i);
                if (child is T && ((FrameworkElement) child).Name == name)
                    return child as T;
                var found = FindElement<T>(child, name);
                if (found != default(T))
                    return found;
            }
            return default(T);
        }
        
        /// <summary>
        /// Each subscription walks the tree synchronously inside Subscribe, pushing every match in
        /// depth-first order before completing; the returned disposable does nothing, so the walk
        /// runs to the end.
        /// </summary>
        public static IObservable<T> FindAllElementsByType<T>(this DependencyObject startingElement) where T : class
        {
            return Observable.Create<T>(observer =>
                                {
                                    FindAllElementsByType(startingElement, observer);
                                    observer.OnCompleted();
                                    return () => { };
                                });
        }

        private static void FindAllElementsByType<T>(DependencyObject element, IObserver<T> observer) where T : class
        {
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if(child is T)
                    observer.OnNext(child as T);
                FindAllElementsByType<T>(child, observer);
            }
        }
    }
}
