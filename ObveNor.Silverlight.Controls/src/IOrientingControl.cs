using System.Windows.Controls;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// Marks a control whose Orientation can be read and set.
    /// </summary>
    public interface IOrientingControl
    {
        Orientation Orientation { get; set; }
    }
}
