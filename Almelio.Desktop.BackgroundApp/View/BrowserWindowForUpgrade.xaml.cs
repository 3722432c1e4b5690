using System.Windows;
using Almelio.Desktop.BackgroundApp.ViewModel;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Interaction logic for BrowserWindowForUpgrade.xaml. WebBrowser.Source cannot be bound, so
    /// the view model's UrlSource is navigated to once the window is loaded.
    /// </summary>
    public partial class BrowserWindowForUpgrade : Window
    {
        public BrowserWindowForUpgrade()
        {
            InitializeComponent();
            Loaded += (sender, e) => Browser.Navigate(((UpgradeAccountBrowserPageViewModel)DataContext).UrlSource);
        }
    }
}
