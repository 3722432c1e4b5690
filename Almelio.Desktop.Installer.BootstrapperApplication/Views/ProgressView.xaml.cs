/*
 * Code-behind for the progress screen: the view model is assigned as DataContext before
 * InitializeComponent, so bindings resolve on load.
 */
using System.Windows.Controls;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Views
{
    public partial class ProgressView : UserControl
    {
        public ProgressView(ProgressViewModel progressViewModel)
        {
            DataContext = progressViewModel;
            InitializeComponent();
        }
    }
}
