/*
 * Polls the machine's removable drives on a timer and turns the differences between two polls into
 * DriveConnected and DriveDisconnected events, each carrying a DriveEventArgs for one drive name.
 * Start must run first: it records the drives already present and starts the timer. Every poll
 * then compares the new set with the one stored in _drives and replaces it. The other EventArgs
 * classes only hold the paths or objects they are built with.
 */
using System;
using System.IO;

namespace Almelio.Desktop.BackgroundApp.Services.MonitoringSystems
{
    public class DriveEventArgs : EventArgs
    {
        /// <summary>
        /// When DriveWatchdog raises the event, this holds a DriveInfo.Name such as "E:\".
        /// </summary>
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

namespace Almelio.Desktop.BackgroundApp
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Almelio.Desktop.BackgroundApp.Configuration;
    using Almelio.Desktop.BackgroundApp.Services.MonitoringSystems;
    using NLog;

    public interface IDriveWatchdog
    {
        event EventHandler<DriveEventArgs> DriveConnected;
        event EventHandler<DriveEventArgs> DriveDisconnected;
        void Start();
        void Stop();
    }

    public interface IDeviceService
    {
        void Start(object sender, DriveEventArgs e);
        void Stop();
    }

    /// <summary>
    /// Polls the drives and raises DriveConnected / DriveDisconnected for removable ones.
    /// </summary>
    public class DriveWatchdog : IDriveWatchdog
    {
        /// <summary>
        /// Milliseconds, used as both the due time and the period, so the first poll runs 3 seconds
        /// after Start.
        /// </summary>
        private const int POLL_INTERVAL = 3000;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private readonly object _sync = new object();
        /// <summary>
        /// Holds the drive names found by the last poll. Each poll replaces the whole set rather
        /// than changing it.
        /// </summary>
        private HashSet<string> _drives = new HashSet<string>();
        private Timer _timer;

        public event EventHandler<DriveEventArgs> DriveConnected;
        public event EventHandler<DriveEventArgs> DriveDisconnected;

        public DriveWatchdog(IConfigurationHost config)
        {
        }

        public void Start()
        {
            // Drives present at start are known, not newly connected.
            _drives = RemovableDrives();
            _timer = new Timer(Poll, null, POLL_INTERVAL, POLL_INTERVAL);
        }

        public void Stop()
        {
            // The null check lets Stop run before Start or twice without error.
            if (_timer != null)
                _timer.Dispose();
            _timer = null;
        }

        /// <summary>
        /// A drive counts only while it is removable and ready, so putting media into an empty
        /// reader shows up as a connect.
        /// </summary>
        private static HashSet<string> RemovableDrives()
        {
            return new HashSet<string>(DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                .Select(d => d.Name));
        }

        private void Poll(object state)
        {
            // Does not wait: if the previous poll still holds the lock, for example because a
            // handler is slow, this tick is skipped. Polls therefore never overlap on _drives.
            if (!Monitor.TryEnter(_sync))
                return;
            try
            {
                // Example: _drives is {E:\} and now is {F:\}, so F:\ is reported connected, E:\
                // disconnected, and _drives becomes {F:\}.
                var now = RemovableDrives();
                foreach (var name in now.Except(_drives))
                    Raise(DriveConnected, name, "connected");
                foreach (var name in _drives.Except(now))
                    Raise(DriveDisconnected, name, "disconnected");
                // If RemovableDrives throws, this line is not reached, so the next poll compares
                // against the old set.
                _drives = now;
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Drive poll failed");
            }
            finally
            {
                Monitor.Exit(_sync);
            }
        }

        private void Raise(EventHandler<DriveEventArgs> handler, string drive, string change)
        {
            _log.Info("Drive {0} {1}", drive, change);
            // Handlers run on the timer thread while _sync is held. A handler that throws is
            // logged here, and the poll goes on with the remaining drives.
            try
            {
                if (handler != null)
                    handler(this, new DriveEventArgs(drive));
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Drive handler failed");
            }
        }
    }
}
