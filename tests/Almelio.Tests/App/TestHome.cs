using System;
using System.Diagnostics;
using System.IO;

namespace Almelio.Tests.App
{
    /// <summary>
    /// One temporary HOME for the whole run: Mono keeps %AppData% (and the user settings) under it,
    /// and the app reads its paths once.
    /// </summary>
    internal static class TestHome
    {
        static TestHome()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "almelio-app-tests-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("HOME", Path);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }

        public static string Path { get; private set; }

        public static string AppData
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }
    }
}
