/*
 * Base for bindable objects: SetProperty stores the value and raises PropertyChanged under the
 * calling member's name every time, whether or not the value differs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dravetec.Helpers
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            backingStore = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
