/*
 * Shows the installation-type screen and sets its view model as DataContext before the XAML loads.
 */
using System.Windows.Controls;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Views
{
  public partial class InstallationTypeView : UserControl
  {
    public InstallationTypeView(InstallationTypeViewModel installationTypeViewModel)
    {
      this.DataContext = installationTypeViewModel;
      InitializeComponent();
    }
  }
}
