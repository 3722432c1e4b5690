/*
 * Supplies a command that moves the main window to a new select-footage page. It hides the action
 * menu and records the originating page in the navigation list.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.ViewModel;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    class MakeFirstMovieViewModel : ViewModelBase
    {

        private ICommand _goToSelectFootage;
       
        public ICommand GoToSelectFootage
        {
            get
            {
                // The command is created on first read and reused after that. The parameter
                // "movies" records MyMovies in the navigation list, and any other string records
                // Events.
                return _goToSelectFootage ?? (_goToSelectFootage = new RelayCommand<string>(parameter =>
                    {
                        var pgName = PageName.MyMovies;
                        if(parameter.Equals("movies"))
                        {
                            pgName = PageName.MyMovies;                            
                        }
                        else
                        {  
                            pgName = PageName.Events;
                        }
                        var SelectFootageVM = new SelectFootageViewModel();
                        ViewModelLocator.Main.IsActionMenuVisible = false;
                        ViewModelLocator.Main.CurrentPageVM = SelectFootageVM;
                        CustomNavigation.Instance.UpdateNavList(pgName);
                    }));
            }
        }
    }
}
