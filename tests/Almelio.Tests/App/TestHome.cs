using System;
using System.IO;
using Xunit;

namespace Almelio.Tests.App
{
    /// <summary>
    /// The test host's HOME (test.runsettings): Mono keeps %AppData% and the user settings under it.
    /// </summary>
    internal static class TestHome
    {
        public static string AppData
        {
            get
            {
                var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Assert.StartsWith(Path.GetTempPath().TrimEnd('/'), appData);
                return appData;
            }
        }
    }
}
