using System;
using System.IO;

namespace Almelio.Desktop.BackgroundApp.Services.MonitoringSystems
{
    public class DriveEventArgs : EventArgs
    {
        public string DriveLetter { get; private set; }
        public DriveInfo Info { get; private set; }

        /// <summary>
        /// DriveLetter is set first, so it keeps the raw value even when DriveInfo rejects it. Info
        /// then stays null and the exception is swallowed.
        /// </summary>
        public DriveEventArgs(string letter)
        {
            try
            {
                DriveLetter = letter;
                // Accepts "C", "C:" or "C:\". Null or a UNC path makes it throw.
                Info = new DriveInfo(letter);
            }
            catch{}
        }
    }
    
    public class FileEventArgs : EventArgs
    {
        public string FullPath { get; private set; }

        public FileEventArgs(string path)
        {
            FullPath = path;
        }
    }

    public class ScanFolderFinishedEventArgs : EventArgs
    {
        public string Folder { get; private set; }
        public Media.Database.Store FolderDb { get; private set; }

        public ScanFolderFinishedEventArgs(string folder, Media.Database.Store folderDb)
        {
            Folder = folder;
            FolderDb = folderDb;
        }
    }

    public class FolderEventArgs : EventArgs
    {
        public string FullPath { get; private set; }

        public FolderEventArgs(string path)
        {
            FullPath = path;
        }
    }

    public class ItemChangedEventArgs : EventArgs
    {
        public string OldPath { get; private set; }
        public string NewPath { get; private set; }

        public ItemChangedEventArgs(string oldPath, string newPath)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }
    }
}
