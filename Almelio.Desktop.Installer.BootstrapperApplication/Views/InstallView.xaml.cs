/*
 * Shows the install screen bound to an InstallViewModel, with a fixed caption stored in Tag.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;

namespace Almelio.Desktop.Installer.BootstrapperApplication.Views
{
  public partial class InstallView : UserControl
  {
    public InstallView(InstallViewModel installViewModel)
    {
      this.DataContext = installViewModel;
      this.Tag = "Make a Movie.\nTell Your Story.";
      InitializeComponent();
    }

    /// <summary>
    /// Opens the link with the system's default handler and marks the event handled so it is not
    /// routed further.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      Process.Start(e.Uri.AbsoluteUri);
      e.Handled = true;
    }
  }
}
