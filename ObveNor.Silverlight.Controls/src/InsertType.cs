using ObveNor.Silverlight.Controls.Windows;
using System.Windows.Controls;
using System.Windows;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// Lists seven insert positions: four sides, between horizontally or vertically, and into.
    /// </summary>
    internal enum InsertType
    {
        Left,
        Right,
        Top,
        Bottom,
        BetweenHorizontal,
        BetweenVertical,
        Into
    }
}
