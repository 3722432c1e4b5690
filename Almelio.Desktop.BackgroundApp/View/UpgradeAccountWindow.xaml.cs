using System.Windows;

namespace Almelio.Desktop.BackgroundApp.View
{
    /// <summary>
    /// Shown modally when a free account is over a plan limit; its button leads to the upgrade page.
    /// </summary>
    public partial class UpgradeAccountWindow : Window
    {
        public UpgradeAccountWindow()
        {
            InitializeComponent();
        }
    }
}
