/*
 * Base for view models: derived classes call OnPropertyChanged with a property name to tell
 * PropertyChanged subscribers which value changed.
 */
using System.ComponentModel;

namespace VIEW
{
    public class VmBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
