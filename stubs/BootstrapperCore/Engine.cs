// Stand-in for the WiX Burn engine (BootstrapperCore): the engine. It keeps the bundle's string variables and
// detects, plans and applies its packages on a thread of its own, one step after another, raising the UI's
// events in the engine's order:
//   Detect: DetectBegin, DetectRelatedBundle (when another version is registered), DetectComplete
//   Plan:   PlanComplete
//   Apply:  ApplyBegin; ResolveSource for each payload that is missing; per package ExecuteFilesInUse (when
//           programs run from InstallDir) and Progress; then ApplyComplete.
// Installing or repairing copies each package's payload file into InstallDir and registers the bundle there
// (InstallDir\bundle.registration holds the WixBundleVersion variable); uninstalling removes both. A canceled
// or failed apply takes back the files it copied.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Microsoft.Tools.WindowsInstallerXml.Bootstrapper
{
    public sealed class Engine
    {
        /// <summary>HRESULT of ERROR_INSTALL_USEREXIT, the status of a canceled apply.</summary>
        public const int UserExit = unchecked((int)0x80070642);
        private const int Failed = unchecked((int)0x80004005);

        private readonly List<Package> packages;
        private readonly BlockingCollection<Action> steps = new BlockingCollection<Action>();
        private LaunchAction plannedAction;

        public Engine(IEnumerable<Package> packages)
        {
            this.packages = new List<Package>(packages);
            StringVariables = new Variables<string>();
            var thread = new Thread(() =>
            {
                foreach (Action step in steps.GetConsumingEnumerable())
                {
                    step();
                }
            });
            thread.IsBackground = true;
            thread.Name = "Engine";
            thread.Start();
        }

        internal BootstrapperApplication Application { get; set; }

        public Variables<string> StringVariables { get; private set; }

        private string InstallDir { get { return StringVariables["InstallDir"]; } }

        private string Registration { get { return Path.Combine(InstallDir, "bundle.registration"); } }

        public void Log(LogLevel level, string message)
        {
            Console.WriteLine("[{0}] {1}", level, message);
        }

        /// <summary>The stand-in shows no splash screen, so there is none to close.</summary>
        public void CloseSplashScreen()
        {
        }

        public void Detect()
        {
            steps.Add(() =>
            {
                Version version = new Version(StringVariables["WixBundleVersion"]);
                Version registered = File.Exists(Registration) ? new Version(File.ReadAllText(Registration).Trim()) : null;
                Application.OnDetectBegin(new DetectBeginEventArgs(registered == version));
                if (registered != null && registered != version)
                {
                    RelatedOperation operation = registered > version ? RelatedOperation.Downgrade : RelatedOperation.MajorUpgrade;
                    Application.OnDetectRelatedBundle(new DetectRelatedBundleEventArgs(registered, operation));
                }
                Application.OnDetectComplete(new DetectCompleteEventArgs(0));
            });
        }

        public void Plan(LaunchAction action)
        {
            steps.Add(() =>
            {
                plannedAction = action;
                Application.OnPlanComplete(new PlanCompleteEventArgs(0));
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            steps.Add(() =>
            {
                var copied = new List<string>();
                int status;
                try
                {
                    status = Execute(copied);
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, "Apply failed: " + ex.Message);
                    status = Failed;
                }
                if (status < 0)
                {
                    copied.ForEach(File.Delete);
                }
                Application.OnApplyComplete(new ApplyCompleteEventArgs(status));
            });
        }

        /// <summary>Burn ends the process when the UI quits.</summary>
        public void Quit(int exitCode)
        {
            Log(LogLevel.Standard, "Quit with " + exitCode);
            Environment.Exit(exitCode);
        }

        private int Execute(List<string> copied)
        {
            var begin = new ApplyBeginEventArgs();
            Application.OnApplyBegin(begin);
            if (begin.Result == Result.Cancel)
            {
                return UserExit;
            }
            // Cache first: every payload is at hand before any package is executed.
            if (plannedAction != LaunchAction.Uninstall && !packages.TrueForAll(Acquire))
            {
                return Failed;
            }
            for (int i = 0; i < packages.Count; i++)
            {
                int status = ExecutePackage(packages[i], copied);
                if (status < 0)
                {
                    return status;
                }
                var progress = new ProgressEventArgs((i + 1) * 100 / packages.Count);
                Application.OnProgress(progress);
                if (progress.Result == Result.Cancel)
                {
                    return UserExit;
                }
            }
            if (plannedAction == LaunchAction.Uninstall)
            {
                File.Delete(Registration);
            }
            else
            {
                Directory.CreateDirectory(InstallDir);
                File.WriteAllText(Registration, StringVariables["WixBundleVersion"]);
            }
            return 0;
        }

        private bool Acquire(Package package)
        {
            if (package.Payload == null || File.Exists(package.Payload))
            {
                return true;
            }
            var resolve = new ResolveSourceEventArgs(package.Id, package.Payload, package.DownloadSource);
            Application.OnResolveSource(resolve);
            if (resolve.Result == Result.Download && !String.IsNullOrEmpty(package.DownloadSource))
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(package.DownloadSource, package.Payload);
                }
            }
            if (!File.Exists(package.Payload))
            {
                Log(LogLevel.Error, "Payload not found: " + package.Payload);
                return false;
            }
            return true;
        }

        private int ExecutePackage(Package package, List<string> copied)
        {
            IList<string> running = ProcessesIn(InstallDir);
            if (running.Count > 0)
            {
                var inUse = new ExecuteFilesInUseEventArgs(package.Id, running);
                Application.OnExecuteFilesInUse(inUse);
                if (inUse.Result == Result.Cancel)
                {
                    return UserExit;
                }
            }
            if (package.Payload == null)
            {
                return 0;
            }
            string target = Path.Combine(InstallDir, Path.GetFileName(package.Payload));
            if (plannedAction == LaunchAction.Uninstall)
            {
                File.Delete(target);
            }
            else
            {
                Directory.CreateDirectory(InstallDir);
                File.Copy(package.Payload, target, true);
                copied.Add(target);
            }
            return 0;
        }

        /// <summary>Ids of the processes whose program lies in the folder.</summary>
        private static IList<string> ProcessesIn(string folder)
        {
            var ids = new List<string>();
            if (!Directory.Exists(folder))
            {
                return ids;
            }
            string prefix = folder.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (process.MainModule.FileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        ids.Add(process.Id.ToString());
                    }
                }
                catch (Exception)
                {
                    // processes of other users, or gone meanwhile
                }
            }
            return ids;
        }

        public sealed class Variables<T>
        {
            private readonly Dictionary<string, T> values = new Dictionary<string, T>();

            public T this[string name]
            {
                get { lock (values) return values[name]; }
                set { lock (values) values[name] = value; }
            }

            public bool Contains(string name)
            {
                lock (values) return values.ContainsKey(name);
            }
        }
    }

    /// <summary>A package of the bundle: Payload is the path of its file (null when it has none), DownloadSource where to fetch it.</summary>
    public class Package
    {
        public Package(string id, string payload, string downloadSource)
        {
            Id = id;
            Payload = payload;
            DownloadSource = downloadSource;
        }

        public string Id { get; private set; }
        public string Payload { get; private set; }
        public string DownloadSource { get; private set; }
    }
}
