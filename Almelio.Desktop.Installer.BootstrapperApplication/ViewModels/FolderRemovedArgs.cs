/*
 * Defines the handler and event data for a folder-removed notification; the folder name is fixed
 * at construction.
 */
using System;

namespace Almelio.Desktop.Installer.BootstrapperApplication.ViewModels
{
    public delegate void FolderRemovedHandler(object sender, FolderRemovedArgs e);

    public class FolderRemovedArgs : EventArgs
    {
        public FolderRemovedArgs(string folderName)
        {
            FolderName = folderName;
        }

        public string FolderName { get; private set; }
    }
}
