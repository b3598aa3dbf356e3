/*
 * Minimal INotifyPropertyChanged base whose helper writes a new value into a backing field and
 * announces the change.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace MVVM
{
    public class ObservableObject: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// It raises the event on every call, even when the value is unchanged; CallerMemberName
        /// supplies the calling setter's property name.
        /// </summary>
        public void OnPropertyChanged<T>(ref T property, T value, [CallerMemberName] string propertyName = "")
        {
            property = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
