/*
 * Exercises the per-user flags of the CRegistryHandler singleton against real HKCU keys. The
 * constructor runs before every test: it checks that the personal folder lies under the temp path,
 * then deletes the app key tree and the Run key. Every test therefore begins with no stored
 * values. Several getters change what they store when read, so the order of the asserts inside a
 * test is part of what it checks. Tests in the Registry collection run one after another, so they
 * do not share the singleton or the keys at the same time.
 */
using System;
using System.IO;
using Almelio.Desktop.RegistryHandler;
using Microsoft.Win32;
using Xunit;

namespace Almelio.Tests.Libraries
{
    /// <summary>
    /// HKCU flags of CRegistryHandler. Mono keeps HKCU under HOME, which it reads once per process,
    /// so the run's HOME is set by Almelio.runsettings; each test starts from removed keys.
    /// </summary>
    [Collection("Registry")]
    public class RegistryHandlerTests
    {
        const string AppKey = @"Software\Almelio\Almelio Background App";
        const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        readonly CRegistryHandler reg = CRegistryHandler.Instance;

        public RegistryHandlerTests()
        {
            // This guard comes before the deletes. If HOME was not redirected, the constructor
            // fails here instead of removing the keys of the user who runs the tests.
            Assert.StartsWith(Path.GetTempPath(), Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            // Passing false means the call does not throw when the tree is already gone, as it is
            // on a fresh HOME.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Almelio", false);
            Registry.CurrentUser.DeleteSubKeyTree(RunKey, false);
        }

        [Fact]
        public void IsFirstInstallIsTrueOnceUntilSetAndClearedOnUninstall()
        {
            // With nothing stored the first read is true, and that read itself stores the flag, so
            // the very next read is false.
            Assert.True(reg.IsFirstInstall);
            Assert.False(reg.IsFirstInstall);
            reg.IsFirstInstall = true;
            Assert.True(reg.IsFirstInstall);
            // Removing the value on uninstall makes the flag read false again, not reset to a
            // first install.
            reg.RemoveRegistryValueOnUninstall();
            Assert.False(reg.IsFirstInstall);
            // The installer writes "Installed" to the same value; it does not parse and reads as true.
            using (var key = Registry.CurrentUser.OpenSubKey(AppKey, true))
                key.SetValue("Is First Install", "Installed");
            Assert.True(reg.IsFirstInstall);
        }

        [Fact]
        public void ShowOnboardingIsStoredOnlyOnceTheAppKeyExists()
        {
            // The app key does not exist yet, so this write is dropped and the read that follows
            // gives false.
            reg.ShowOnboarding = true;
            Assert.False(reg.ShowOnboarding);
            Registry.CurrentUser.CreateSubKey(AppKey).Dispose();
            reg.ShowOnboarding = true;
            Assert.True(reg.ShowOnboarding);
            reg.ShowOnboarding = false;
            // Writing false a second time over an existing false must not throw, and it leaves the
            // value false.
            reg.ShowOnboarding = false;
            Assert.False(reg.ShowOnboarding);
        }

        [Fact]
        public void GuidesToolTipsShownIsClearedByDelete()
        {
            Assert.False(reg.GuidesToolTipsShown);
            Registry.CurrentUser.CreateSubKey(AppKey).Dispose();
            reg.GuidesToolTipsShown = true;
            Assert.True(reg.GuidesToolTipsShown);
            reg.DeleteGuidesShownValueFromRegistry();
            Assert.False(reg.GuidesToolTipsShown);
        }

        [Fact]
        public void IsSilentInstallIsReadOnceWhileIsSilentModeLeavesIt()
        {
            // IsSilentMode only peeks at the stored value. The IsSilentInstall getter consumes it,
            // so after one true read everything reads false.
            Assert.False(CRegistryHandler.IsSilentMode());
            reg.IsSilentInstall = true;
            Assert.True(CRegistryHandler.IsSilentMode());
            Assert.True(CRegistryHandler.IsSilentMode());
            Assert.True(reg.IsSilentInstall);
            Assert.False(reg.IsSilentInstall);
            Assert.False(CRegistryHandler.IsSilentMode());
        }

        [Fact]
        public void AppVersionDefaultsUntilStored()
        {
            Assert.Equal("0.0.0", reg.AppVersion);
            Registry.CurrentUser.CreateSubKey(AppKey).Dispose();
            reg.AppVersion = "1.2.3";
            // A null write leaves the stored version as it is, so the read still gives "1.2.3".
            reg.AppVersion = null;
            Assert.Equal("1.2.3", reg.AppVersion);
        }

        [Fact]
        public void ConversionMovieCreatedValueIsDroppedWithoutItsKey()
        {
            // The Conversion key is separate from AppKey and does not exist yet, so the value 5 is
            // not kept and the read gives 0.
            reg.ConversionMovieCreatedValue = 5;
            Assert.Equal(0, reg.ConversionMovieCreatedValue);
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Almelio\Conversion").Dispose();
            reg.ConversionMovieCreatedValue = 5;
            Assert.Equal(5, reg.ConversionMovieCreatedValue);
        }

        [Fact]
        public void GetStartupRegistryValueSeesTheRunEntry()
        {
            // The constructor deleted the Run key, so there is no startup entry until the test
            // writes one under the tray app's value name.
            Assert.False(reg.GetStartupRegistryValue());
            using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                key.SetValue("Almelio video editor tray app", "almelio.exe");
            Assert.True(reg.GetStartupRegistryValue());
        }
    }
}
