using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace UIApplication.Models.Utils
{
    /// <summary>
    /// Raises PropertyChanged for models that pages watch, such as AppData and Installer.
    /// </summary>
    public class BasePropertyNotifier : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Called without an argument from a property setter, the setter's own name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
