/*
 * Exports the main page's view model and the collection of root UI elements. It handles menu
 * selections that add or remove the Debug tab and the toolbar. It also applies named themes to the
 * page's GARBEBEXLayoutPanel, using the main page view it imports. ChangeTheme needs View to be
 * imported before it is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using ObveNor.Silverlight.Controls;
using ObveNor.Silverlight.Helpers;
using ObveNor.Silverlight.Helpers.MEF;
using ObveNor.SLend.Views;
using System.Collections.ObjectModel;

namespace ObveNor.SLend.ViewModels
{
    /// <summary>
    /// ViewModel for the main landing page
    /// </summary>
    [Export("LorveRen.SLend.ViewModels.MainPageViewModel", typeof(MainPageViewModel))]
    public partial class MainPageViewModel : ViewModelBase
    {
        [Import("MainPageView", typeof (MainPage))]
        public MainPage View { get; set; }

        /// <summary>
        /// Initial value only; ChangeTheme does not update this property.
        /// </summary>
        private Uri _currentThemeUri = new Uri("/System.Windows.Controls.Theming.ExpressionDark;component/Theme.xaml",
                                               UriKind.RelativeOrAbsolute);
        public Uri CurrentTheme
        {
            get { return _currentThemeUri; }
            set
            {
                _currentThemeUri = value;
                OnPropertyChanged("CurrentTheme");
            }
        }

        internal void ChangeTheme(string themeName)
        {
            // Returns quietly when the page has no GARBEBEXLayoutPanel.
            var mainContent = View.FindElement<GARBEBEXLayoutPanel>();
            if (mainContent == null) return;
            // Builds the URI from the theme name: "ExpressionLight" gives
            // "/System.Windows.Controls.Theming.ExpressionLight;component/Theme.xaml". It is set
            // on the layout panel itself rather than on CurrentTheme.
            mainContent.LiquidThemeUri = new Uri("/System.Windows.Controls.Theming." + themeName + ";component/Theme.xaml",
                                               UriKind.Relative);
        }

        private ICommand _menuItemSelected;
        public ICommand MenuItemSelected { get { return _menuItemSelected ?? (_menuItemSelected = new CommandBinding<object>(DoMenuItemSelected)); } }

        private static void DoMenuItemSelected(object parameter)
        {
            // Any parameter that is not a MenuItem, including null, is ignored.
            if(!(parameter is MenuItem)) return;

            var menuItem = (MenuItem) parameter;

            // Matching ignores case, so "Debug" and "DEBUG" both reach the first case. Text
            // matching neither case does nothing.
            switch (menuItem.Text.ToLowerInvariant())
            {
                case "debug":
                    var debugTabItem = GetByTypeAndID<GARBEBEXTabItem>("Debug");

                    // A null ContainerContext is taken to mean the tab is currently detached, so
                    // it is restored; otherwise it is removed. Each selection therefore toggles
                    // it.
                    if (debugTabItem.ContainerContext == null)
                        debugTabItem.Restore();
                    else
                        debugTabItem.Remove();
                    break;
                case "toolbar":
                    // Uses the same attached/detached toggle as the Debug tab, for the element
                    // with ID "toolbar1".
                    var toolbar = GetByTypeAndID<GARBEBEXToolBar>("toolbar1");

                    if (toolbar.ContainerContext == null)
                        toolbar.Restore();
                    else
                        toolbar.Remove();
                    break;
            }
        }

        private ObservableCollection<FrameworkElement> _uiElements = new ObservableCollection<FrameworkElement>();
        /// <summary>
        /// Exported to other parts as an ICollection&lt;FrameworkElement&gt; under the
        /// "RootUICollection" contract.
        /// </summary>
        [Export("RootUICollection", typeof(ICollection<FrameworkElement>))]
        public ObservableCollection<FrameworkElement> RootUIElements { get { return _uiElements; } set { _uiElements = value;  OnPropertyChanged("RootUIElements"); } }
    }
}
