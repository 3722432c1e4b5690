/*
 * Scans every configured root folder on a dedicated background thread, walking each tree
 * depth-first and building a Store of media items for every directory it can read. Each
 * directory's store is announced through ScanFolderFinished as soon as it is built, and its items
 * are also copied into one combined Store that ScanCompleted carries at the end. Stop cancels the
 * token that Start created. Walk and ScanDirectory check that token between directories and
 * between files, and the resulting OperationCanceledException turns the run into ScanAborted
 * instead of ScanCompleted. Every event goes through Raise, so a subscriber that throws is logged
 * and the scan carries on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.Services.MonitoringSystems;
using Almelio.Desktop.Media.Database;
using NLog;

namespace Almelio.Desktop.BackgroundApp
{
    /// <summary>
    /// Raised with no arguments when a running scan is cancelled.
    /// </summary>
    public delegate void ScanAbortedEventHandler();

    /// <summary>
    /// Carries the combined store of every directory scanned in the run.
    /// </summary>
    public delegate void ScanCompletedEventHandler(object sender, IStore store);

    public delegate void ScanFolderFinishedEventHandler(object sender, ScanFolderFinishedEventArgs e);

    public interface IFolderWatchdog
    {
        event ScanAbortedEventHandler ScanAborted;
        event ScanCompletedEventHandler ScanCompleted;
        event ScanFolderFinishedEventHandler ScanFolderFinished;
        void Start();
        void Stop();
    }

    /// <summary>
    /// Scans the folders the grabber config holds at each start on a background thread: one store
    /// per directory, raised as ScanFolderFinished, then ScanCompleted with all of them; a stopped
    /// scan raises ScanAborted.
    /// </summary>
    public class FolderWatchdog : IFolderWatchdog
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private readonly MediaMonitorConfig _config;
        /// <summary>
        /// Each Start creates a new source here, and Stop cancels whichever source the most recent
        /// Start created.
        /// </summary>
        private CancellationTokenSource _cancel;

        public event ScanAbortedEventHandler ScanAborted;
        public event ScanCompletedEventHandler ScanCompleted;
        public event ScanFolderFinishedEventHandler ScanFolderFinished;

        public FolderWatchdog(IConfigurationHost config)
        {
            _config = config.MonitorConfig;
        }

        public void Start()
        {
            _cancel = new CancellationTokenSource();
            var token = _cancel.Token;
            // The token is also given to StartNew, so a Stop before the task begins keeps Scan
            // from running at all, and no event is raised then. LongRunning gives the walk its own
            // thread instead of a pool thread.
            Task.Factory.StartNew(() => Scan(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void Stop()
        {
            // Does nothing before the first Start.
            if (_cancel != null)
                _cancel.Cancel();
        }

        private void Scan(CancellationToken token)
        {
            var all = new Store();
            // The folder list is read again at every run, so changes between runs are picked up by
            // the next Start.
            var folders = ConfigService.GetFoldersFromConfig();
            // Records whether at least one directory produced a store, which decides whether the
            // placeholder folder event below is needed.
            bool anyFolder = false;
            try
            {
                foreach (var root in folders)
                {
                    foreach (var dir in Walk(root, token))
                    {
                        var store = ScanDirectory(dir, token);
                        // A null store means the directory's file list could not be read; that
                        // directory adds nothing and raises no event.
                        if (store == null)
                            continue;
                        foreach (var item in store.Content)
                            all.Add(item);
                        anyFolder = true;
                        Raise("ScanFolderFinished", () => ScanFolderFinished?.Invoke(this, new ScanFolderFinishedEventArgs(dir, store)));
                    }
                }
                // The processor waits for a folder signal before it handles ScanCompleted.
                if (!anyFolder)
                    Raise("ScanFolderFinished", () => ScanFolderFinished?.Invoke(this, new ScanFolderFinishedEventArgs(string.Empty, new Store())));
                // Checked once more after the loops, so a cancel that arrives after the last file
                // still ends as ScanAborted rather than ScanCompleted.
                token.ThrowIfCancellationRequested();
                _log.Info("Scan completed: {0} items", all.AssetsAmount);
                Raise("ScanCompleted", () => ScanCompleted?.Invoke(this, all));
            }
            catch (OperationCanceledException)
            {
                _log.Info("Scan aborted");
                Raise("ScanAborted", () => ScanAborted?.Invoke());
            }
        }

        /// <summary>
        /// The folder and every folder below it that can be listed.
        /// </summary>
        private IEnumerable<string> Walk(string root, CancellationToken token)
        {
            // An explicit stack instead of recursion, so a deep folder tree does not deepen the
            // call stack.
            var pending = new Stack<string>();
            pending.Push(root);
            while (pending.Count > 0)
            {
                // Cancellation is checked before every directory, which makes Stop take effect
                // between folders even when they hold no files.
                token.ThrowIfCancellationRequested();
                var dir = pending.Pop();
                string[] subDirs;
                try
                {
                    // A directory that cannot be listed is not yielded and its subtree is never
                    // pushed, so neither it nor anything below it is scanned.
                    subDirs = Directory.GetDirectories(dir);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
                {
                    _log.Warn("Skipping folder {0}: {1}", dir, ex.Message);
                    continue;
                }
                // The directory is yielded before its children are pushed. They are pushed in
                // reverse, so the first listed child is popped next and the order is pre-order in
                // listing order. For example, root with A and B pushes B then A, walks all of A's
                // subtree, then B.
                yield return dir;
                for (int i = subDirs.Length - 1; i >= 0; i--)
                    pending.Push(subDirs[i]);
            }
        }

        /// <summary>
        /// The media files directly in the folder, without images smaller than the configured
        /// minimum; null when the folder cannot be read.
        /// </summary>
        private Store ScanDirectory(string dir, CancellationToken token)
        {
            string[] files;
            try
            {
                // Only files directly in this directory; subfolders reach this method through
                // Walk.
                files = Directory.GetFiles(dir);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                _log.Warn("Skipping folder {0}: {1}", dir, ex.Message);
                return null;
            }
            var store = new Store();
            foreach (var file in files)
            {
                token.ThrowIfCancellationRequested();
                IMediaObjectBase item;
                try
                {
                    // Any exception from the factory skips just that one file; the rest of the
                    // directory is still scanned.
                    item = MediaObjectFactory.CreateNew(file);
                }
                catch (Exception ex)
                {
                    _log.Warn("Skipping file {0}: {1}", file, ex.Message);
                    continue;
                }
                var image = item as IImageObject;
                // A null result is skipped. An image is kept only if both sides reach the
                // configured minimums, and anything that is not an image is kept whatever its
                // size. For example, with minimums 300 by 200, an image of 400 by 150 is dropped
                // because 150 is below 200.
                if (item == null || image != null && (image.Width < _config.ImageHorizontalSizeMin || image.Height < _config.ImageVerticalSizeMin))
                    continue;
                store.Add(item);
            }
            return store;
        }

        /// <summary>
        /// Invokes one event and logs any handler exception under the given name instead of letting
        /// it escape. This way a failing subscriber neither aborts the scan nor suppresses the
        /// events that follow.
        /// </summary>
        private void Raise(string name, Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "{0} handler failed", name);
            }
        }
    }
}
