/*
 * Holds the address the upgrade browser page displays and notifies bindings on every change, even
 * when the same value is set again.
 */
using GalaSoft.MvvmLight;

namespace Almelio.Desktop.BackgroundApp.ViewModel
{
    /// <summary>
    /// The upgrade page shown in BrowserWindowForUpgrade.
    /// </summary>
    public class UpgradeAccountBrowserPageViewModel : ViewModelBase
    {
        private string _urlSource;

        public string UrlSource
        {
            get { return _urlSource; }
            set
            {
                _urlSource = value;
                RaisePropertyChanged("UrlSource");
            }
        }
    }
}
