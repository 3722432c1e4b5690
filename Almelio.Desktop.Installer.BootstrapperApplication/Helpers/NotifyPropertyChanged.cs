/*
 * Base class for view models; setters call OnPropertyChanged with a property name so WPF bindings
 * refresh.
 */
using System.ComponentModel;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Helpers
{
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first stops a concurrent final unsubscribe from nulling it
            // between the check and the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
