using System.Linq;
using ObveNor.Silverlight.Controls;

namespace ObveNor.SLend.ViewModels
{
    public partial class MainPageViewModel
    {
        /// <summary>
        /// Finds, among the controls the layout keeps, the one of type T named by the ID, so a removed
        /// control can be restored.
        /// </summary>
        private static T GetByTypeAndID<T>(string id) where T : ControlBase
        {
            return GARBEBEXLayoutPanel.PersistentControlRegistry.OfType<T>().FirstOrDefault(c => c.Name == id);
        }
    }
}
