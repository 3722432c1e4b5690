/*
 * Code-behind for the finish screen: the view model is set as DataContext before
 * InitializeComponent, so bindings resolve on load.
 */
using System.Windows.Controls;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Views
{
    public partial class FinishView : UserControl
    {
        public FinishView(FinishViewModel finishViewModel)
        {
            DataContext = finishViewModel;
            InitializeComponent();
        }
    }
}
