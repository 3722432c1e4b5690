/*
 * Keeps the folders the user picks for the installer and mirrors them into
 * MainWindowViewModel.Model.SearchLocations as one '#'-joined string; for example, C:\A and D:\B
 * become "C:\A#D:\B". The constructor seeds the list from that string, or from the
 * FilesystemHelpers defaults when it equals C:\Users. Adding or removing a folder rewrites the
 * string at once, so a later instance rebuilds the same list. InstallCommand plans the install,
 * writes the string again and reports the chosen folders, while CancelCommand switches back to the
 * installation-type view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Almelio.Desktop.Installer.BootstrapperApplication.Enums;
using Almelio.Desktop.Installer.BootstrapperApplication.Utilities;
using Almelio.Desktop.Installer.BootstrapperApplication.Views;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Almelio.Desktop.ReportingSystem;
using Almelio.Desktop.Installer.BootstrapperApplication.Helpers;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
  public class SearchLocationsViewModel : ViewModelBase
  {
    private ICommand _installCommand;
    public ICommand InstallCommand
    {
      get
      {
        // The command is built on first read and then cached, so bindings receive the same object
        // every time.
        return _installCommand ?? (_installCommand = new RelayCommand((param) =>
             {
               InstallationMode = InstallationMode.Install;
               MainWindowViewModel.PlanAction(LaunchAction.Install);
               MainWindowViewModel.Model.SearchLocations = string.Join("#", SearchLocations.Select(x => x.FolderName).ToArray());
               // Reporting runs only when at least one folder is listed, and any exception it
               // throws is discarded so the install command still completes.
               if (_searchLocations.Count > 0)
               {
                 try
                 {
                   Reporter.Instance.DistinctId = DeviceInfo.GetDeviceId();
                   Reporter.Instance.InstallReportSelectedFolders(string.Join(" ", SearchLocations.Select(x => x.FolderName)));
                 }
                 catch
                 {

                 }
               }

             },
             (par)=> SearchLocations.Count > 0 ));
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
            MainWindowViewModel.CurrentView = new InstallationTypeView(MainWindowViewModel.InstallationTypeViewModel);
          }
        },
        (param) =>
        {
          return true;
        }));
      }
    }

    private ObservableCollection<FolderItemViewModel> _searchLocations;
    public ObservableCollection<FolderItemViewModel> SearchLocations
    {
      get { return _searchLocations; }
      set
      {
        _searchLocations = value;
        OnPropertyChanged("SearchLocations");
      }
    }

    /// <summary>
    /// Appends one item per path in input order, each wired to item_FolderRemoved. The Select is
    /// lazy and runs inside the foreach, so each item is built just before it is added. Unlike
    /// AddFolders, this method does not skip duplicate paths.
    /// </summary>
    public void FillSearchLocations(IEnumerable<string> folders)
    {
      var items = folders.Select
      (x =>
      {
        var item = new FolderItemViewModel(MainWindowViewModel, x);
        item.FolderRemoved += item_FolderRemoved;
        return item;
      });

      foreach (FolderItemViewModel item in items)
      {
        SearchLocations.Add(item);
      }
    }

    public SearchLocationsViewModel(MainWindowViewModel mainViewModel)
      : base(mainViewModel)
    {
      SearchLocations = new ObservableCollection<FolderItemViewModel>();
      // The exact string C:\Users is replaced by the helper's default list, split on '#'. The
      // value "A" is handled like an empty string and leaves the list empty.
      if (this.MainWindowViewModel.Model.SearchLocations == @"C:\Users")
      {
        FillSearchLocations(FilesystemHelpers.GetDefaultSearchLocations().Split(new[] { '#' }));
      }
      else
      {
        if (!string.IsNullOrEmpty(this.MainWindowViewModel.Model.SearchLocations)
          && !this.MainWindowViewModel.Model.SearchLocations.Equals("A"))
        {
          string[] locations = this.MainWindowViewModel.Model.SearchLocations.Split(new[] {'#'});
          FillSearchLocations(locations);
        }
      }
      // Opens a folder picker. A path already in the list is skipped, using an exact,
      // case-sensitive string match. Otherwise the new item goes to the top and the model string
      // is rewritten.
      AddFolders = new RelayCommand((param) =>
                                    {
                                      FolderBrowserDialog browser = new FolderBrowserDialog();
                                      if (browser.ShowDialog() == DialogResult.OK)
                                      {
                                        if (false == SearchLocations.Select(x => x.FolderName).Contains(browser.SelectedPath))
                                        {
                                          var item = new FolderItemViewModel(mainViewModel, browser.SelectedPath);
                                          item.FolderRemoved += item_FolderRemoved;
                                          SearchLocations.Insert(0,item);
                                          MainWindowViewModel.Model.SearchLocations = string.Join("#", SearchLocations.Select(x => x.FolderName).ToArray());
                                        }
                                      }
                                    });
    }

    public ICommand AddFolders { get; set; }

    /// <summary>
    /// Removes the item that raised the event and rewrites the model string, so the stored value
    /// does not keep a deleted folder.
    /// </summary>
    void item_FolderRemoved(object sender, FolderRemovedArgs e)
    {
      SearchLocations.Remove(sender as FolderItemViewModel);
      MainWindowViewModel.Model.SearchLocations = string.Join("#", SearchLocations.Select(x => x.FolderName).ToArray());
    }
  }
}
