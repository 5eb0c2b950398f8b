/*
 * Code-behind for the debug panel. A new view is created for each import, while all views share
 * one DebugViewModel. On first load it finds or creates that view model, binds to it, and starts a
 * ten-tick timer that writes into TimerDebug. Its click handlers close the window around a button,
 * add a numbered tab window to the enclosing layout, and flip the toolbar's orientation.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ObveNor.Silverlight.Controls;
using ObveNor.SLend.ViewModels;
using ObveNor.Silverlight.Helpers.MEF;
using ObveNor.Silverlight.Helpers.UX;

namespace ObveNor.SLend.Views
{
    [Export(typeof(Debug))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class Debug
    {
        [Import("DynamicDebug", typeof(object))]
        public object VM
        {
            get; set;
        }
        public Debug()
        {
            InitializeComponent();
            // Bound to the view model only when the view loads, not in the constructor, so the MEF
            // import has a chance to fill VM first.
            Loaded += DebugLoaded;

        }

        /// <summary>
        /// The first tick comes after one second and the rest follow every second. o counts from 0,
        /// so "Finished" replaces "Tick: 9" on the tenth tick, and the timer stops there.
        /// </summary>
        private void DoTimerTest()
        {
            IDisposable timer = null;

            // The timer ticks off the UI thread, so every property write goes through
            // UIThread.Invoke before bindings see it.
            timer = Observable.Timer(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1))
                .Subscribe(o =>
                               {
                                   UIThread.Invoke(() =>
                                                       {
                                                           ((DebugViewModel) VM).TimerDebug = "Tick: " + o;
                                                       });
                                   if (o >= 9)
                                   {
                                       UIThread.Invoke(() => ((DebugViewModel) VM).TimerDebug = "Finished");
                                       timer.Dispose();
                                   }
                               }, e => timer.Dispose());
        }

        private void DebugLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself, so the view-model setup and the timer run at most once per view
            // instance, even if the view is loaded again.
            Loaded -= DebugLoaded;

            if (VM == null)
            {
                // In the designer no container is available, so a bare view model without MainVM
                // is used instead.
                var designMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(Application.Current.RootVisual);
                if (!designMode)
                {
                    // Fetches the shared instance and sets MainVM explicitly, so the theme command
                    // has the main view model even though the import was not satisfied.
                    VM = ContainerContext.Current.Container.GetExportedValue<object>("DynamicDebug");
                    ((DebugViewModel)VM).MainVM = ContainerContext.Current.Container.GetExportedValue<MainPageViewModel>("LorveRen.SLend.ViewModels.MainPageViewModel");
                }
                else
                {
                    VM = new DebugViewModel();

                }
            }

            ((DebugViewModel)VM).View = this;
            DataContext = VM;

            // Each first load starts its own timer, and all of them write to the same shared
            // TimerDebug.
            DoTimerTest();
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;

            if (b == null) return;

            // The nearest ContainerBase ancestor is the window to close. Its own ContainerBase
            // ancestor is the owner that removes it, so a window with no container above it stays
            // open.
            var window = b.FindParentByType<ContainerBase>();
            if (window == null) return;
            var parent = window.FindParentByType<ContainerBase>();

            if (parent == null) return;

            
            parent.RemoveChild(window);
        }

        /// <summary>
        /// Static, so the numbering is shared across all debug views. The first window added is
        /// "Tab Window 6" with "Content 6".
        /// </summary>
        private static int _contentID = 6;
        private void AddWindowClick(object sender, RoutedEventArgs e)
        {
            var layout = this.FindParentByType<GARBEBEXLayoutPanel>();

            if (layout == null) return;
            var grid = new Grid();

            var ellipse = new Ellipse { Fill = new SolidColorBrush(Colors.Orange) };

            var tb = new TextBlock
            {
                Text = string.Format("Content {0}",_contentID),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 24
            };

            grid.Children.Add(ellipse);
            grid.Children.Add(tb);

            // The post-increment uses the same number as the text block, then advances the counter
            // for the next window.
            var ti = new GARBEBEXTabItem { Title = string.Format("Tab Window {0}", _contentID++), Content = grid };

            // A fresh GUID gives every added window a distinct WindowID.
            var tw = new GARBEBEXTabWindow { WindowID = Guid.NewGuid().ToString() };
            tw.Children.Add(ti);
            

            layout.Children.Add(tw);
            
        }

        /// <summary>
        /// Only the first GARBEBEXToolBar found under the layout is toggled.
        /// </summary>
        private void ChangeToolbarOrientationClick(object sender, RoutedEventArgs e)
        {
            var layout = this.FindParentByType<GARBEBEXLayoutPanel>();

            if (layout == null) return;

            var toolbar = layout.FindElement<GARBEBEXToolBar>();

            if (toolbar == null) return;

            // Only Horizontal and Vertical are swapped.
            toolbar.Orientation = toolbar.Orientation == Orientation.Horizontal
                                      ? Orientation.Vertical
                                      : Orientation.Horizontal;


        }
    }
}
