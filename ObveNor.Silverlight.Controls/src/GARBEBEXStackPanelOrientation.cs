/*
 * Lists the two stacking directions, numbered from 1, so the enum's default of 0 matches neither.
 */
using System.Windows;
using System.Windows.Controls;
using ObveNor.Silverlight.Controls.Draggable;
using ObveNor.Silverlight.Controls.Commanding;
using System.Windows.Markup;

namespace ObveNor.Silverlight.Controls
{
    public enum GARBEBEXStackPanelOrientation { Horizontal = 1, Vertical = 2 }
}
