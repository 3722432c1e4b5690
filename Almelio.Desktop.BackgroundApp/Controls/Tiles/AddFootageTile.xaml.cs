/*
 * Lets the user pick media files for the footage tile and collects the accepted paths.
 * AddFootageTile only loads its markup. Its view model exposes a command that opens a multi-select
 * file dialog, checks each chosen file through MediaObjectFactory and FootageTileViewModel, and
 * adds the paths that pass to SelectedItems. Each rejected file brings up a message box.
 */
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// Interaction logic for AddFootageTile.xaml
    /// </summary>
    public partial class AddFootageTile : System.Windows.Controls.UserControl
    {
        public AddFootageTile()
        {
            InitializeComponent();
        }
    }

    public class AddFootageTileViewModel : ViewModelBase
    {
        private RelayCommand _addNewItemDlgOpen;

        public RelayCommand AddNewItemDlgOpen 
        { 
            get 
            {
                return this._addNewItemDlgOpen;
            }
            set
            {
                this._addNewItemDlgOpen = value;
                // Raising PropertyChanged lets bindings pick up a replaced command.
                this.RaisePropertyChanged(() => this.AddNewItemDlgOpen);
            }
        }

        private ObservableCollection<string> _selectedItems { get; set; }

        /// <summary>
        /// Holds file paths, not media objects; it is created empty in the constructor, and the
        /// command only ever adds to it.
        /// </summary>
        public ObservableCollection<string> SelectedItems 
        { 
            get 
            { 
                return this._selectedItems; 
            }
            set 
            { 
                this._selectedItems = value;
                this.RaisePropertyChanged(() => this.SelectedItems);
            }
        }


        public AddFootageTileViewModel()
        {
            this.SelectedItems = new ObservableCollection<string>();

            this.AddNewItemDlgOpen = new RelayCommand(() =>
                {
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.CheckPathExists = true;
                    dialog.Multiselect = true;
                    dialog.Title = "Select new footage";
                    dialog.ValidateNames = true;
                    dialog.Filter = "Media files (*.jpg;*.jpeg;*.mpg;*.avi;*.mov;*.mp4;*3gp;*3gpp)|*.jpg;*.jpeg;*.mpg;*.avi;*.mp4;*.mov;*3gp;*3gpp|Image files (*.jpg;*.jpeg)|*.jpg;*.jpeg|Video files (*.mpg;*.avi;*.mov;*.mp4;*3gp;*3gpp)|*.mpg;*.avi;*.mp4;*.mov;*3gp;*3gpp";

                    // Any result other than OK, such as Cancel, leaves SelectedItems unchanged.
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        foreach (var name in dialog.FileNames)
                        {
                            // A file is kept only if the factory returns an object and a
                            // FootageTileViewModel built from it reports IsValid; the tile serves
                            // just that check and is not stored.
                            var mediaObject = Media.Database.MediaObjectFactory.CreateNew(name);

                            if (mediaObject != null)
                            {
                                var tile = new FootageTileViewModel(mediaObject);

                                if (tile.IsValid)
                                {
                                    SelectedItems.Add(name);
                                }
                                else
                                {
                                    // Each rejected file shows its own message, so picking three
                                    // unusable files brings up three boxes.
                                    ShowNotificationAboutFileIsNotValid();
                                }
                            }
                            else
                            {
                                ShowNotificationAboutFileIsNotValid();
                            }
                        }
                    }
                });
        }

        private void ShowNotificationAboutFileIsNotValid()
        {
            // RunAsync queues the message box on the UI dispatcher through MvvmLight's
            // DispatcherHelper instead of showing it inline.
            DispatcherHelper.RunAsync(() =>
            {
                System.Windows.MessageBox.Show("The chosen file cannot be used. Please select a different file.",
                                "Unsupported file format",
                                MessageBoxButton.OK);
            });
        }
    }
}
