namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    /// <summary>
    /// Callback signature for handlers that receive FolderRemovedArgs when a folder is removed.
    /// </summary>
    public delegate void FolderRemovedHandler(object sender, FolderRemovedArgs e);
}
