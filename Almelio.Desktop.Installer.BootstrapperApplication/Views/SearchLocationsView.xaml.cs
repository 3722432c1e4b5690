/*
 * Code-behind for the search locations screen: the view model becomes DataContext before
 * InitializeComponent, so its bindings resolve at once.
 */
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Views
{
    public partial class SearchLocationsView
    {
        public SearchLocationsView(SearchLocationsViewModel searchLocationsViewModel)
        {
            DataContext = searchLocationsViewModel;
            InitializeComponent();
        }
    }
}
