/*
 * Wraps one folder path as a bindable list item; its remove command raises FolderRemoved with the
 * current path, and the owning list deletes the item.
 */
using Almelio.Desktop.Installer.BootstrapperApplication.Enums;
using Almelio.Desktop.Installer.BootstrapperApplication.Views;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
  public class FolderItemViewModel : ViewModelBase
  {
    private string _folderName;
    public string FolderName
    {
      get { return _folderName; }
      set
      {
        _folderName = value;
        OnPropertyChanged("FolderName");
      }
    }

    public RelayCommand RemoveFolder { get; set; }

    public event FolderRemovedHandler FolderRemoved;

    public FolderItemViewModel(MainWindowViewModel mainVm, string path) : base(mainVm)
    {
      FolderName = path;

      RemoveFolder = new RelayCommand((param) =>
        {
          // Passes the item itself as sender, so the handler can remove this exact instance from
          // its list.
          FolderRemoved(this, new FolderRemovedArgs(_folderName));
        });
    }
  }
}
