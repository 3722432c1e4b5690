/*
 * Asks the web API whether a newer version exists. If one does, it downloads the installer into a
 * folder under ApplicationData and offers it to the user in a dialog. A timer calls Check at
 * startup and then periodically with state true; a call with state false also shows a window when
 * no update exists. IsChecking stays set from the start of a check until the dialog closes, an
 * error is logged or no update is found, so later ticks return early. The persisted
 * UpgradeRequired setting marks that an installer was already downloaded, letting a later check
 * reuse it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NLog;
using UpdateData = Almelio.Desktop.BackgroundApp.WebApi.Objects.UpdateData;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    class AppUpdater
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        private readonly IApiClient _apiClient;
        private string _updaterPath = string.Empty;
        private Timer _scheduleCheckTimer;
        public bool IsChecking
        {
            get;
            private set;
        }

        private readonly string AppUpdateDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio", "Temp");
        private readonly string temporaryFolderThatMustBeDeleted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio_Temp");

        public AppUpdater(IApiClient apiClient)
        {
            _apiClient = apiClient;
            IsChecking = false;
            // Due time 0 runs the first check at once; the period converts the setting from
            // seconds to milliseconds, so 3600 gives 3,600,000 ms. The boxed true marks these
            // calls as scheduled.
            _scheduleCheckTimer = new Timer(Check, true, 0, Settings.Default.UpgradeCheckInterval * 1000);

            // Registers this instance in the SimpleIoc default container so other code can resolve
            // the same updater.
            SimpleIoc.Default.Register(() => this);
        }

        private string GetDownloadedInstaller()
        {
            // Returns the first file whose extension is .exe in any letter case, or null if there
            // is none; enumeration throws if the folder is missing, which is why Check creates it
            // first.
            return Directory.EnumerateFiles(AppUpdateDirectory).Where(x => Path.GetExtension(x).ToLower().Equals(".exe")).FirstOrDefault();
        }
        public async void Check(object state)
        {
            try
            {
                // A tick that arrives while an earlier check or its update dialog is still pending
                // returns without doing anything.
                if (IsChecking)
                {
                    return;
                }
                lock (this)
                {
                    IsChecking = true;
                }

                #region garbage
                // Removes the other temp folder recursively and ensures the download folder exists
                // before anything reads from it.
                if (Directory.Exists(temporaryFolderThatMustBeDeleted))
                {
                    Directory.Delete(temporaryFolderThatMustBeDeleted, true);
                }
                if (!Directory.Exists(AppUpdateDirectory))
                {
                    Directory.CreateDirectory(AppUpdateDirectory);
                }
                #endregion

                _log.Debug("Checking for updates...");
                var updateInfo = await _apiClient.CheckUpdate("", "");
                // An update needs status OK and a strictly greater version, so "2.1.0" against
                // installed 2.0.5 qualifies while an equal version does not; a malformed version
                // string throws into the outer catch.
                if (updateInfo.status == STATUS_VALUE.OK && Version.Parse(updateInfo.last_ver) > Utils.GetApplicationVersion())
                {
                    _log.Debug("Update detected: new version - {0} available", updateInfo.last_ver);
                    // Check returns after starting the worker without clearing IsChecking; ShowUI
                    // or the handler's catch clears it later.
                    var bw = new BackgroundWorker();
                    bw.DoWork += async (sender, e) =>
                    {
                        // This runs outside Check's try: a failed download is logged here, and the
                        // next check may run.
                        try
                        {
                            // With no download recorded, always fetch a fresh installer; otherwise
                            // reuse an .exe already in the folder and download only when none is
                            // found.
                            if (!Settings.Default.UpgradeRequired)
                            {
                                _updaterPath = await DownloadUpdate(updateInfo);
                            }
                            else
                            {
                                _updaterPath = GetDownloadedInstaller() ?? await DownloadUpdate(updateInfo);
                            }
                            _log.Debug("Download completed. Update ready");
                            if (!string.IsNullOrEmpty(_updaterPath))
                            {
                                // Saved before the dialog opens, so if the user declines or the
                                // app restarts, the next check reuses this file instead of
                                // downloading again.
                                Settings.Default.UpgradeRequired = true;
                                Settings.Default.Save();
                                await RunOnUI(() => ShowUI(updateInfo, _updaterPath));
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error(ex, "Updater exception:");
                            lock (this)
                            {
                                IsChecking = false;
                            }
                        }
                    };
                    bw.RunWorkerAsync();
                }
                else
                {
                    _log.Debug("No update available: latest version - {0} is installed", updateInfo.last_ver);
                    // Scheduled calls pass true, so the no-update window appears only for calls
                    // made with false.
                    if (!(bool)state)
                    {
                        await RunOnUI(() =>
                        {
                            NoUpdateWindow popupUpdate = new NoUpdateWindow();
                            popupUpdate.ShowDialog();
                        });
                    }
                    lock (this)
                    {
                        IsChecking = false;
                    }
                    // With no newer version, the first leftover installer is deleted and the flag
                    // cleared, so nothing stale is offered later.
                    var file = GetDownloadedInstaller();
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        File.Delete(file);
                    }
                    Settings.Default.UpgradeRequired = false;
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                // Covers API, version-parsing and folder errors, and releases the flag so the next
                // tick can retry.
                _log.Error(ex, "Updater exception:");
                lock (this)
                {
                    IsChecking = false;
                }
            }
        }

        /// <summary>
        /// Runs the action on the UI thread. Kept apart from the checks so that they run where no
        /// WPF dispatcher exists (the tests under Mono).
        /// </summary>
        private static Task RunOnUI(Action action)
        {
            // The returned task completes when the dispatcher finishes the action, so awaiting it
            // waits until a modal dialog closes.
            return DispatcherHelper.RunAsync(action).Task;
        }

        private async Task<string> DownloadUpdate(UpdateData updateInfo)
        {
            // Takes the last segment after '/', so ".../files/setup.exe" becomes "setup.exe".
            var file = Path.GetFileName(updateInfo.installation_file.Split('/').Last());  // kept inside AppUpdateDirectory
            _log.Debug("Downloading application update {0}", updateInfo.installation_file);
            // Also writes the shared field, which Check then assigns again from the return value.
            _updaterPath = Path.Combine(AppUpdateDirectory, file);
            using (var httpClient = new HttpClient())
            {
                // The whole installer is held in memory; a failed request throws into the worker's
                // catch.
                var fileContent = await httpClient.GetByteArrayAsync(updateInfo.installation_file);

                _log.Debug("Destination file {0}", _updaterPath);
                string updatePath = _updaterPath;
                // Overwrites any existing file with the same name.
                File.WriteAllBytes(updatePath, fileContent);
                return updatePath;
            }
        }

        private void ShowUI(UpdateData updateInfo, string updatePath)
        {
            string title = string.Format("New version available({0})", updateInfo.last_ver);
            if (!string.IsNullOrEmpty(updateInfo.release_notes))
                title = $"{title}\n\n{updateInfo.release_notes}";

            UpdateWindow popupUpdate = new UpdateWindow();
            // Release notes are split on CRLF into separate lines for the view model; null notes
            // pass null.
            popupUpdate.DataContext = new NotificationViewModel("What's new in this version?", "", "VERSION UPDATE", null,
                updateInfo.release_notes?.Split(new[] { "\r\n" }, StringSplitOptions.None));
            bool? popupResult = popupUpdate.ShowDialog();
            // Only an explicit true launches the installer; false or null leaves UpgradeRequired
            // set, so the saved file is offered again on the next check.
            if (popupResult.HasValue && popupResult.Value)
            {
                // close the app
                System.Windows.Application.Current.MainWindow.Close();
                Process.Start(updatePath, "/updatemode");

                // Cleared after launch, so a later check downloads fresh rather than reusing this
                // file.
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }
            // Reached for every dialog outcome; this ends the check that began in Check.
            lock (this)
            {
                IsChecking = false;
            }
        }
    }
}
