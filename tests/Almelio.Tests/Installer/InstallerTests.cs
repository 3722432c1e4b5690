/*
 * Exercises the installer's bootstrapper application: command-line parsing, the search locations
 * page, install, repair and uninstall, silent install, detection of a newer version, the
 * files-in-use handler and cancellation. Start builds an Engine with one package, sets the bundle
 * variables, initializes the bootstrapper and the main view model, and calls Detect. Pages and
 * results then arrive asynchronously, so the tests wait with SpinWait for the expected page or a
 * final result. Each test instance has its own temporary root holding the payload and InstallDir,
 * so no two tests share installed files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Almelio.Desktop.Installer.BootstrapperApplication;
using Almelio.Desktop.Installer.BootstrapperApplication.Enums;
using Almelio.Desktop.Installer.BootstrapperApplication.Helpers;
using Almelio.Desktop.Installer.BootstrapperApplication.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;
using Bundle = Almelio.Desktop.Installer.BootstrapperApplication.BootstrapperApplication;

namespace Almelio.Tests.Installer
{
    /// <summary>
    /// The installer's jobs, driven through the engine stand-in as Burn would. HKCU lives under the
    /// HOME that Almelio.runsettings gives the run, shared with the other registry tests.
    /// </summary>
    [Collection("Registry")]
    public class InstallerTests
    {
        /// <summary>
        /// The final result the tests expect when the user cancels, whether from the first page's
        /// Back or by cancelling once apply has begun.
        /// </summary>
        private const int UserExit = unchecked((int)0x80070642);
        /// <summary>
        /// A new root per test, since xUnit builds one instance for each test.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"));
        private readonly string payload;
        private string InstallDir { get { return Path.Combine(root, "Almelio"); } }
        private string Installed { get { return Path.Combine(InstallDir, "almelio.exe"); } }

        public InstallerTests()
        {
            Directory.CreateDirectory(root);
            // The one package points at this file, and after an install the tests expect it at
            // Installed.
            payload = Path.Combine(root, "almelio.exe");
            File.WriteAllText(payload, "program");
        }

        // What Burn does before Run: an engine with the bundle's variables, the UI given it and the
        // command line; then what Run does before its dispatcher loop.
        private MainWindowViewModel Start(string version = "1.0.0.0", string searchLocations = @"C:\Users", params string[] args)
        {
            var engine = new Engine(new List<Package> { new Package("AlmelioSetup", payload, null) });
            engine.StringVariables["WixBundleVersion"] = version;
            engine.StringVariables["InstallDir"] = InstallDir;
            engine.StringVariables["SearchLocations"] = searchLocations;
            engine.StringVariables["RunOnInstallExit"] = "1";
            var bundle = new Bundle();
            bundle.Initialize(engine, new Command(Display.Full, args));
            var main = new MainWindowViewModel(new Model(bundle));
            engine.Detect();
            return main;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls for up to 10 seconds and fails the test if the condition never holds.
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));
        }

        private static T Page<T>(MainWindowViewModel main) where T : class
        {
            WaitFor(() => main.CurrentView is T);
            return (T)main.CurrentView;
        }

        private static void Finished(MainWindowViewModel main, int result)
        {
            // The wait treats -9999 as meaning the run has no final result yet.
            WaitFor(() => main.Model.FinalResult != -9999);
            Assert.Equal(result, main.Model.FinalResult);
        }

        [Fact]
        public void CommandLineReadsEachSwitchAndRefusesBadValues()
        {
            // Switches take the form /name=value, matched without regard to case as Silent and
            // TRUE show; an unknown switch and one without an equals sign are passed over without
            // an error.
            var line = new Model.CommandLine(new[] { "/mode=Silent", "/partner=acme", "/uid=u1", "/channel=7", "/mixpanellog=TRUE", "/showonboarding=true", "/other=1", "/noequals" });
            Assert.True(line.IsSilent);
            Assert.False(line.IsUpdate);
            Assert.Equal("acme", line.Partner);
            Assert.Equal("u1", line.Uid);
            Assert.Equal(7, line.Channel);
            Assert.True(line.WithLogForMixPanel);
            Assert.True(line.ShowOnboarding);
            Assert.True(new Model.CommandLine(new[] { "/mode=update" }).IsUpdate);

            // A non-numeric channel, a mixpanellog value that is not a boolean, and an empty
            // argument each throw, each with its own exception type.
            Assert.Throws<FormatException>(() => new Model.CommandLine(new[] { "/channel=abc" }));
            Assert.Throws<FormatException>(() => new Model.CommandLine(new[] { "/mixpanellog=yes" }));
            Assert.Throws<ArgumentOutOfRangeException>(() => new Model.CommandLine(new[] { "" }));
        }

        [Fact]
        public void SearchLocationsComeFromTheVariableAndAreSavedJoined()
        {
            var defaults = new SearchLocationsViewModel(Start());
            // With the variable at its default value the page lists the pictures, videos and
            // desktop folders, while a single "A" gives an empty list.
            Assert.Equal(FilesystemHelpersDefaults(), defaults.SearchLocations.Select(x => x.FolderName));
            Assert.Empty(new SearchLocationsViewModel(Start(searchLocations: "A")).SearchLocations);

            MainWindowViewModel main = Start(searchLocations: @"D:\Photos#E:\Videos#F:\Film");
            var folders = new SearchLocationsViewModel(main);
            Assert.Equal(new[] { @"D:\Photos", @"E:\Videos", @"F:\Film" }, folders.SearchLocations.Select(x => x.FolderName));
            folders.SearchLocations[1].RemoveFolder.Execute(null);
            // Removing the middle folder writes the others back into the variable, joined with #
            // in their order.
            Assert.Equal(@"D:\Photos#F:\Film", main.Model.Engine.StringVariables["SearchLocations"]);
        }

        private static IEnumerable<string> FilesystemHelpersDefaults()
        {
            return new[] { Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyVideos, Environment.SpecialFolder.DesktopDirectory }
                .Select(Environment.GetFolderPath);
        }

        [Fact]
        public void InstallRepairAndUninstallRunToTheirFinish()
        {
            MainWindowViewModel main = Start();
            // Install page, then installation type, then the finish page once the run returns 0.
            Page<InstallViewModel>(main).NextCommand.Execute(null);
            Page<InstallationTypeViewModel>(main).NextCommand.Execute(null);
            Finished(main, 0);
            FinishViewModel finish = Page<FinishViewModel>(main);
            Assert.Equal("Installation complete", finish.Message);
            Assert.True(finish.LaunchAfterInstall);
            Assert.True(File.Exists(Installed));
            // isFirstInstall is false after the install and true again after the uninstall, read
            // from HKCU under the run's HOME.
            Assert.False(AppInfo.isFirstInstall());

            main = Start();
            Page<MaintenanceWelcomeViewModel>(main).RepairCommand.Execute(null);
            Finished(main, 0);
            Assert.Equal("Repair complete", Page<FinishViewModel>(main).Message);

            main = Start();
            Page<MaintenanceWelcomeViewModel>(main).UninstallCommand.Execute(null);
            Finished(main, 0);
            Assert.Equal("Uninstall complete", Page<FinishViewModel>(main).Message);
            Assert.False(File.Exists(Installed));
            Assert.True(AppInfo.isFirstInstall());
            // A start after uninstalling finds nothing installed again, so the install page's mode
            // is Undefined.
            Assert.Equal(InstallationMode.Undefined, Page<InstallViewModel>(Start()).InstallationMode);
        }

        [Fact]
        public void SilentInstallNeedsNoPage()
        {
            MainWindowViewModel main = Start(args: "/mode=silent");
            Finished(main, 0);
            // A silent run finishes on the progress page without any page being navigated.
            Assert.IsType<ProgressViewModel>(main.CurrentView);
            Assert.True(File.Exists(Installed));
        }

        [Fact]
        public void NewerVersionInstalledIsTold()
        {
            Directory.CreateDirectory(InstallDir);
            File.WriteAllText(Path.Combine(InstallDir, "bundle.registration"), "2.0.0.0");
            Assert.Equal(InstallationMode.DetectedNewer, Page<InstallViewModel>(Start()).InstallationMode);
        }

        [Fact]
        public void FilesInUseOfAProcessThatHasExitedLetTheRunGoOn()
        {
            var bundle = new Bundle();
            bundle.Initialize(new Engine(new List<Package>()), new Command(Display.Full, new string[0]));
            int exited;
            // The process exits at once, so after WaitForExit its id names a process that is no
            // longer running, and the handler answers Ok.
            using (var process = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false }))
            {
                process.WaitForExit();
                exited = process.Id;
            }
            var inUse = new ExecuteFilesInUseEventArgs("AlmelioSetup", new List<string> { exited.ToString() });
            // The handler that Run attaches to the engine's ExecuteFilesInUse.
            typeof(Bundle).GetMethod("BootstrapperApplication_ExecuteFilesInUse", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bundle, new object[] { bundle, inUse });
            Assert.Equal(Result.Ok, inUse.Result);
        }

        [Fact]
        public void CancelStopsTheRun()
        {
            MainWindowViewModel main = Start();
            Page<InstallViewModel>(main).BackCommand.Execute(null);
            Assert.Equal(UserExit, main.Model.FinalResult);

            main = Start();
            // Setting Canceled when apply begins cancels after the user has chosen to install; the
            // UserExit result and the missing file show nothing was installed.
            main.Bootstrapper.ApplyBegin += (sender, e) => main.Canceled = true;
            Page<InstallViewModel>(main).NextCommand.Execute(null);
            Page<InstallationTypeViewModel>(main).NextCommand.Execute(null);
            Finished(main, UserExit);
            Assert.False(File.Exists(Installed));
            // A fresh start must still reach the install page, showing the cancelled run left
            // nothing installed.
            Page<InstallViewModel>(Start());
        }
    }
}
