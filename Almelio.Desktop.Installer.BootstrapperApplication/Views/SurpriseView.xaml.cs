/*
 * Code-behind for the surprise screen: the view model is assigned as DataContext before
 * InitializeComponent, so its bindings resolve on load.
 */
using System.Windows.Controls;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Views
{
    public partial class SurpriseView : UserControl
    {
        public SurpriseView(SurpriseViewModel surpriseViewModel)
        {
            DataContext = surpriseViewModel;
            InitializeComponent();
        }
    }
}
