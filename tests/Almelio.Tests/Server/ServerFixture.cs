using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Almelio.Tests.Server
{
    /// <summary>
    /// Starts the movie server stand-in (stubs/AlmelioServer, built by the solution build) once per test run
    /// on 127.0.0.1 with a free port, and stops it at the end. Tests that need it join [Collection(ServerCollection.Name)].
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process _server;
        private readonly string _tempDir = Path.Combine(Path.GetTempPath(), "AlmelioServerTests-" + Guid.NewGuid().ToString("N"));

        public string BaseUrl { get; }

        /// <summary>The server's temp folder (its uploads are kept under it).</summary>
        public string Folder { get { return _tempDir; } }

        public ServerFixture()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Almelio.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new InvalidOperationException("Almelio.sln not found");
            var dll = Path.Combine(root, "stubs", "AlmelioServer", "bin", "Debug", "net10.0", "AlmelioServer.dll");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The server keeps its files under the temp folder, which is this fixture's own and deleted at the end.
            Directory.CreateDirectory(_tempDir);
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "\"" + dll + "\" --TestCalls true --urls " + BaseUrl)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.EnvironmentVariables["TMPDIR"] = info.EnvironmentVariables["TMP"] = info.EnvironmentVariables["TEMP"] = _tempDir;
            _server = Process.Start(info);
            _server.OutputDataReceived += (s, e) => { };
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();

            for (var i = 0; ; i++)
            {
                try
                {
                    using (var client = new WebClient())
                        client.DownloadString(BaseUrl + "/api/windows/ver");
                    // The app's reports go here too, not to the analytics service the reporter names.
                    Reporting.ReporterTests.PointAt(Desktop.ReportingSystem.Reporter.Instance, BaseUrl + "/");
                    return;
                }
                catch (WebException) when (i < 300 && !_server.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Test-only call: marks the account paid (the upgrade page never does).</summary>
        public void SetUserPaid(string email)
        {
            Post("/test/users/" + Uri.EscapeDataString(email) + "/paid", new NameValueCollection());
        }

        /// <summary>Test-only call: sets what api/windows/ver answers.</summary>
        public void SetVersion(string lastVersion, string releaseNotes)
        {
            Post("/test/version", new NameValueCollection { { "last_ver", lastVersion }, { "release_notes", releaseNotes } });
        }

        private void Post(string path, NameValueCollection form)
        {
            using (var client = new WebClient())
                client.UploadValues(BaseUrl + path, "POST", form);
        }

        public void Dispose()
        {
            if (!_server.HasExited)
            {
                _server.Kill();
                _server.WaitForExit();
            }
            _server.Dispose();
            Directory.Delete(_tempDir, true);
        }
    }

    /// <summary>Runs apart from the other collections: its tests sign in through the app's client and its settings.</summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "Server";
    }
}
