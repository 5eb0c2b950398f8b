/*
 * Keeps one shared instance, created when the type is first used; the private constructor leaves
 * Current as the only way to reach it.
 */
using System;
using System.Windows;

namespace ObveNor.Silverlight.Controls.Theming
{
    public class ThemeManager
    {
        private static readonly ThemeManager _current = new ThemeManager();

        private ThemeManager() {}

        public static ThemeManager Current
        {
            get
            {
                return _current;
            }
        }

        public void ApplyTheme(Uri themeLocation, bool overwrite)
        {
        }
    }
}
