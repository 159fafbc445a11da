// Stand-in for the maker's ControlLibrary (outside code that can't be had): only what this program calls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ControlLibrary {
    /// <summary>
    /// Base of bindable data
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged {
        /// <summary>
        /// Property Change Notification
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged; true only when the value changed
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? name = null) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            return true;
        }
    }
}
