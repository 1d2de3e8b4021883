/*
 * Base for bindable objects; OnPropertyChanged raises PropertyChanged, taking the calling member's
 * name when none is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common
{
    public partial class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
