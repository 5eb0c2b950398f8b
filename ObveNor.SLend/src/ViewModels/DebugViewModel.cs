/*
 * Backs a debug panel as one shared instance exported under the "DynamicDebug" contract. It offers
 * commands that switch the theme through the main view model, flip every GARBEBEXStackPanel's
 * orientation, and show or hide the layout's drop targets. Each command is built on first read and
 * then cached. Drop-target state lives in ToggleDropZones, and its setter keeps ToggleButtonText
 * in step. MainVM must be set before the theme command runs.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObveNor.Silverlight.Controls;
using ObveNor.Silverlight.Controls.Commanding;
using ObveNor.Silverlight.Helpers;
using ObveNor.Silverlight.Helpers.MEF;
using ObveNor.Silverlight.Helpers.UX;
using ObveNor.SLend.Views;
using System.Collections.ObjectModel;

// ReSharper disable LocalizableElement

namespace ObveNor.SLend.ViewModels
{
    [Export("DynamicDebug", typeof(object))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DebugViewModel : ViewModelBase
    {
        private MainPageViewModel _mainVM;
        /// <summary>
        /// The debug view also sets this property itself when it pulls the instance from the
        /// container.
        /// </summary>
        [Import("LorveRen.SLend.ViewModels.MainPageViewModel", typeof(MainPageViewModel))]
        public MainPageViewModel MainVM
        {
            get { return _mainVM; }
            set
            {
                _mainVM = value;
                OnPropertyChanged("MainVM");
            }
        }

        private Debug _view;
        /// <summary>
        /// Set by the debug view when it loads.
        /// </summary>
        internal Debug View
        {
            get { return _view; }
            set
            {
                _view = value;
            }
        }
        private string _timerDebug;

        public string TimerDebug
        {
            get { return _timerDebug; }
            set
            {
                _timerDebug = value;
                OnPropertyChanged("TimerDebug");
            }
        }

        /// <summary>
        /// Reads the logger's entry collection on each get, so bindings see whatever Logger.Entries
        /// currently holds.
        /// </summary>
        public ObservableCollection<string> DebugLog { get { return Logger.Entries; } }

        private ICommand _tabItemTestCommand;
        private void DoTabTest()
        {
        }

        public ICommand TabItemTestCommand
        {
            get { return _tabItemTestCommand ?? (_tabItemTestCommand = new CommandBinding(DoTabTest)); }
        }

        /// <summary>
        /// Starts false, so the first switch goes to ExpressionLight and sets this to true. The
        /// next switch goes back to ExpressionDark, which matches the initial theme URI in
        /// MainPageViewModel.
        /// </summary>
        internal bool ThemeToggle = false;

        private ICommand _switchThemeCommand;

        private void DoThemeSwitch()
        {
            // Demo for loading themes
            if (ThemeToggle)
            {
                MainVM.ChangeTheme("ExpressionDark");
                ThemeToggle = false;

            }
            else
            {
                MainVM.ChangeTheme("ExpressionLight");
                ThemeToggle = true;
            }

        }

        public ICommand SwitchThemeCommand { get { return _switchThemeCommand ?? (_switchThemeCommand = new CommandBinding(DoThemeSwitch)); } }

        private ICommand _switchOrientationTest;

        public ICommand SwitchOrientationTest
        {
            get { return _switchOrientationTest ?? (_switchOrientationTest = new CommandBinding(DoSwitchOrientationTest)); }
        }

        /// <summary>
        /// Walks the tree from the application's root visual, so panels outside that tree are not
        /// touched. Returns without doing anything before the root visual exists.
        /// </summary>
        private static void DoSwitchOrientationTest()
        {
            var root = Application.Current.RootVisual;
            if (root == null) return;

            var stackPanels = root.FindAllElementsByType<GARBEBEXStackPanel>().ToEnumerable();

            // Each panel flips on its own, so panels that differed before still differ afterwards.
            foreach (var panel in stackPanels)
            {
                panel.Orientation = panel.Orientation == GARBEBEXStackPanelOrientation.Horizontal
                                        ? GARBEBEXStackPanelOrientation.Vertical
                                        : GARBEBEXStackPanelOrientation.Horizontal;
            }
        }
        private bool _toggleDropZones = false;
        /// <summary>
        /// Setting this also rewrites ToggleButtonText: true gives "Hide Drop Targets" and false
        /// gives "Show Drop Targets".
        /// </summary>
        public bool ToggleDropZones
        {
            get { return _toggleDropZones; }
            set { _toggleDropZones = value;
                ToggleButtonText = value ? "Hide Drop Targets" : "Show Drop Targets";
                OnPropertyChanged("ToggleDropZones");
            }
        }

        private string _toggleButtonText = "Show Drop Targets";
        public string ToggleButtonText { get { return _toggleButtonText;  } set {  _toggleButtonText = value; OnPropertyChanged("ToggleButtonText");} }

        private ICommand _toggleButtonClick;
        public ICommand ToggleButtonClick { get { return _toggleButtonClick ?? ( _toggleButtonClick = new CommandBinding(DoToggleButtonClick)); } }
        /// <summary>
        /// Static, so it gets the view model back from the container. Because the export is Shared,
        /// that is the same instance the debug view is bound to.
        /// </summary>
        private static void DoToggleButtonClick()
        {
            var vm = ContainerContext.Current.Container.GetExport<object>("DynamicDebug").Value as DebugViewModel;
            var mainPage = ContainerContext.Current.Container.GetExport<MainPage>("MainPageView").Value;

            var panel = mainPage.FindElement<GARBEBEXLayoutPanel>();
            // Returning here leaves ToggleDropZones and the button text unchanged when the main
            // page has no layout panel.
            if (panel == null) return;

            vm.ToggleDropZones = !vm.ToggleDropZones;

            // Visibility follows the newly flipped flag: true shows the drop targets and false
            // collapses them.
            panel.SetDropTargetVisibility(vm.ToggleDropZones ? Visibility.Visible : Visibility.Collapsed);

        }
    }
}
