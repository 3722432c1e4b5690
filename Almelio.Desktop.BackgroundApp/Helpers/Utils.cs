/*
 * Holds static helpers for the WPF app. They find and raise the main window, including one
 * belonging to another running instance. They build version and user-agent strings, read settings,
 * the registry and folders, and search windows and the visual tree. They also read, download and
 * name files. OpenMainWindow runs its work through DispatcherHelper, which must have been
 * initialized on the UI thread before it is used.
 */
extern alias DesktopResources;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.RegistryHandler;
using DesktopResources::Almelio.Desktop.Resources;
using GalaSoft.MvvmLight.Threading;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    public static partial class Utils
    {
        /// <summary>
        /// The main window's title; a second instance finds the first one's window by it.
        /// </summary>
        public const string MainWindowTitle = "Almelio";

        public static IntPtr FindMainWindowHandler()
        {
            var current = Process.GetCurrentProcess();
            // Looks for another process with the same name that has a main window handle, skipping
            // the current process.
            var other = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id && p.MainWindowHandle != IntPtr.Zero);
            // A window hidden to the tray has no MainWindowHandle, so it is looked up by title.
            return other != null ? other.MainWindowHandle : NativeMethods.FindWindow(null, MainWindowTitle);
        }

        /// <summary>
        /// Shows and activates the main window in its saved state; any thread may call it.
        /// </summary>
        public static void OpenMainWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var window = Application.Current.MainWindow;
                // Does nothing while the application has no main window.
                if (window == null)
                    return;
                window.Show();
                // Only a saved "Maximized" restores maximized; any other saved text, Minimized
                // included, shows the window Normal.
                window.WindowState = Settings.Default.MainWindowState == WindowState.Maximized.ToString() ? WindowState.Maximized : WindowState.Normal;
                window.Activate();
            });
        }

        /// <summary>
        /// The tray icon: the resources library writes its notification icon beside the program.
        /// </summary>
        public static System.Drawing.Icon GetNotificationIcon()
        {
            // The path from the resources library is made absolute against the current working
            // directory.
            return new System.Drawing.Icon(Path.GetFullPath(ResourceManager.Instance.GetNotificationAppIcon()));
        }

        public static Version GetApplicationVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        public static string GetFormattedVersion()
        {
            var version = GetApplicationVersion();
            return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

        public static string GetApplicationUserAgent()
        {
            return string.Format("almelio {0} windows NT ({1})", GetApplicationVersion(), Environment.OSVersion.Version);
        }

        /// <summary>
        /// The scanned folders as one string, joined with spaces as the installer reports them.
        /// </summary>
        public static string GetSelectedFolders()
        {
            return string.Join(" ", ConfigService.GetFoldersFromConfig());
        }

        public static bool GetStartupRegistryValue()
        {
            return CRegistryHandler.Instance.GetStartupRegistryValue();
        }

        public static bool IsWindowOpened<T>(string name) where T : Window
        {
            // A null or empty name matches any open window of type T.
            return Application.Current.Windows.OfType<T>().Any(w => string.IsNullOrEmpty(name) || w.Name == name);
        }

        public static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // Depth-first in child order: the first match found wins, and the parent itself is
                // never tested.
                var found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static string FormatDateForEventName(DateTime date)
        {
            // Full month name in the current culture, day without a leading zero, and four-digit
            // year.
            return date.ToString("MMMM d, yyyy");
        }

        /// <summary>
        /// Reads the file in pieces of chunkSize bytes; the last piece holds the rest.
        /// </summary>
        public static IEnumerable<byte[]> SplitIntoChunks(string path, long chunkSize)
        {
            // This is an iterator, so the check and the file opening run on the first MoveNext,
            // not at the call.
            if (chunkSize <= 0)
                throw new ArgumentOutOfRangeException("chunkSize");
            // The file stays open until enumeration finishes or the enumerator is disposed.
            using (var stream = File.OpenRead(path))
            {
                while (stream.Position < stream.Length)
                {
                    // A 10-byte file read in chunks of 4 yields 4, 4 and 2 bytes; an empty file
                    // yields nothing.
                    var buffer = new byte[Math.Min(chunkSize, stream.Length - stream.Position)];
                    int read = 0;
                    while (read < buffer.Length)
                        read += stream.Read(buffer, read, buffer.Length - read);
                    yield return buffer;
                }
            }
        }

        public static async Task DownloadAsync(Uri uri, string file)
        {
            using (var client = new HttpClient())
            using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                // A non-success status throws HttpRequestException before any file is created.
                response.EnsureSuccessStatusCode();
                // File.Create overwrites an existing file.
                using (var output = File.Create(file))
                    await response.Content.CopyToAsync(output).ConfigureAwait(false);
            }
        }

        public static string GetTempFilePathWithExtension(string extension)
        {
            // The extension is appended as given, so ".mp4" gives "<guid>.mp4"; the file itself is
            // not created.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }
    }
}
