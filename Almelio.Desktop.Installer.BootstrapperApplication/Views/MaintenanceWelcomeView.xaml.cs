/*
 * Code-behind for the maintenance welcome screen: the view model becomes DataContext before
 * InitializeComponent, so its bindings find their source at once.
 */
using System.Windows.Controls;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Views
{
    public partial class MaintenanceWelcomeView : UserControl
    {
        public MaintenanceWelcomeView(MaintenanceWelcomeViewModel maintenanceWelcomeViewModel)
        {
            DataContext = maintenanceWelcomeViewModel;
            InitializeComponent();
        }
    }
}
