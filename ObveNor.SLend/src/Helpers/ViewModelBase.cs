using System.ComponentModel;

namespace ObveNor.Silverlight.Helpers
{
    /// <summary>
    /// Base of the view models: views bound to them update when a change is announced.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Announces that a property has changed; the view models call it after each change.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
