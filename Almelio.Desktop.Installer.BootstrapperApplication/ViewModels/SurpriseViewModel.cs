/*
 * Offers the final install step, which plans the install, and a cancel step that returns to the
 * folder screen. SelectedPeriod holds one of the AutomaticSetting choices.
 */
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Almelio.Desktop.Installer.BootstrapperApplication.Enums;
using Almelio.Desktop.Installer.BootstrapperApplication.Utilities;
using Almelio.Desktop.Installer.BootstrapperApplication.Views;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
  public class SurpriseViewModel : ViewModelBase
  {
    private ICommand _installCommand;
    public ICommand InstallCommand
    {
      get
      {
        return _installCommand ?? (_installCommand = new RelayCommand((param) =>
        {
          InstallationMode = InstallationMode.Install;
          MainWindowViewModel.PlanAction(LaunchAction.Install);
        }));
      }
    }
    private ICommand _cancelCommand;
    public ICommand CancelCommand
    {
      get
      {
        return _cancelCommand ?? (_cancelCommand = new RelayCommand((param) =>
        {
          lock(this)
          {
            // A new SearchLocationsViewModel rebuilds its list from Model.SearchLocations, so
            // folders chosen earlier appear again.
            MainWindowViewModel.CurrentView = new SearchLocationsView(new SearchLocationsViewModel(MainWindowViewModel));
          }
        },
        (param) =>
        {
          return true;
        }));
      }
    }

    /// <summary>
    /// In the declared order OFF has the value 0, which makes it SelectedPeriod's default.
    /// </summary>
    public enum AutomaticSetting
    {
      OFF,
      MONTHLY,
      DAILY,
      WEEKLY
    }

    public SurpriseViewModel(MainWindowViewModel mainViewModel)
      : base(mainViewModel)
    {
      
    }

    public AutomaticSetting SelectedPeriod { get; set; }
  }
}
