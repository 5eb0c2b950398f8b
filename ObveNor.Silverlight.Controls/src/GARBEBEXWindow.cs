/*
 * The constructor points DefaultStyleKey at this type, so its theme style supplies the template;
 * all behaviour comes from WindowBase.
 */
using System.Windows;
using System.Windows.Markup;

namespace ObveNor.Silverlight.Controls
{
    /// <summary>
    /// A plain window showing its content.
    /// </summary>
    [ContentProperty("CurrentContent")]
    [TemplateVisualState(GroupName = "WindowDisplayMode", Name = "Normal")]
    [TemplateVisualState(GroupName = "WindowDisplayMode", Name = "Docked")]
    [TemplateVisualState(GroupName = "WindowDisplayMode", Name = "NoUI")]
    public class GARBEBEXWindow : WindowBase
    {
        public GARBEBEXWindow()
        {
            DefaultStyleKey = typeof(GARBEBEXWindow);
        }
    }
}
