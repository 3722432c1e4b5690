/*
 * Reproduces the first steps of app startup against the user settings and the configuration host.
 * StartupSettings mirrors the one-time upgrade: on a run whose settings are not yet upgraded, it
 * carries older settings forward, marks them upgraded, turns high quality on and saves, and it
 * always reloads afterwards. The tests check the shipped defaults and that the upgrade runs only
 * once. They also check that ConfigurationHost writes the grabber config into a fresh profile and
 * that every EventsConfig member has a key in the shipped events.config.json.
 */
using System;
using System.IO;
using System.Linq;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.BackgroundApp.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Almelio.Tests.App
{
    [Collection("AppData")]
    public class StartupTests
    {
        /// <summary>
        /// The first lines of App.Application_Startup.
        /// </summary>
        private static void StartupSettings()
        {
            // Upgraded is saved as true inside the block, so on any later start this block is
            // skipped.
            if (!Settings.Default.Upgraded)
            {
                Settings.Default.Upgrade();
                Settings.Default.Upgraded = true;
                // HighQuality is forced on only here, so a later user choice survives; the second
                // half of the test saves false and expects false after the next start.
                Settings.Default.HighQuality = true;
                Settings.Default.Save();
            }
            // Reload reads the persisted values back, so the asserts see what was saved rather
            // than in-memory edits.
            Settings.Default.Reload();
        }

        [Fact]
        public void FirstStartUpgradesSettingsOnceOverDefaults()
        {
            Assert.NotNull(TestHome.AppData);
            var settings = Settings.Default;
            // DefaultValue holds the default in its serialized text form, which is why booleans
            // compare as the strings "False" and "True".
            Func<string, string> byDefault = name => (string)settings.Properties[name].DefaultValue;
            Assert.Equal("False", byDefault("Upgraded"));
            Assert.Equal("Normal", byDefault("MainWindowState"));
            Assert.Equal("True", byDefault("FirstRun"));
            Assert.Equal("OFF", byDefault("AutomaticMode"));
            Assert.Equal(string.Empty, byDefault("SessionId"));
            Assert.Equal("http://www.moviemaker.example", byDefault("ServerUrl"));
            // The redirect default is a format string whose {0} placeholder is filled in later.
            Assert.Contains("{0}", byDefault("RedirectToUpgradeAccount"));

            // A first start of this version: settings not upgraded yet.
            settings.Upgraded = false;
            settings.HighQuality = false;
            settings.Save();
            StartupSettings();
            Assert.True(settings.Upgraded);
            Assert.True(settings.HighQuality);

            // The user turns high quality off; the next start keeps it off.
            settings.HighQuality = false;
            settings.Save();
            StartupSettings();
            Assert.True(settings.Upgraded);
            Assert.False(settings.HighQuality);
        }

        [Fact]
        public void ConfigurationHostLoadsEventsConfigAndCreatesGrabberConfig()
        {
            var almelio = Path.Combine(TestHome.AppData, "Almelio");
            var grabber = Path.Combine(almelio, "grabber.config.json");
            // Deleting the folder makes this a fresh profile, so the file check below shows the
            // host itself created the grabber config.
            if (Directory.Exists(almelio))
                Directory.Delete(almelio, true);
            // The output folder holds the shipped events.config.json, and the relative path read
            // below resolves against the current directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            var host = new ConfigurationHost();

            // A fresh profile has no Almelio folder yet: the grabber config is written all the same.
            Assert.True(File.Exists(grabber));
            Assert.Equal(3, host.MonitorConfig.SearchFolders.Count);
            Assert.Equal(1000u, host.MonitorConfig.ImageHorizontalSizeMin);
            var written = JObject.Parse(File.ReadAllText(grabber));
            Assert.Equal(3, ((JArray)written["SearchFolders"]).Count);

            // Every EventsConfig member has its key in the shipped events.config.json.
            var events = JObject.Parse(File.ReadAllText("events.config.json"));
            // Reflection lists every public property name of EventsConfig, and any name with no
            // top-level key in the JSON lands in missing, which must stay empty.
            var missing = typeof(EventsConfig).GetProperties().Select(p => p.Name).Where(n => events[n] == null).ToList();
            Assert.Empty(missing);
            Assert.True(host.EventsParams.maxEventGap > 0);
            // Each avoided event name must already be in lower case.
            Assert.All(host.EventsParams.avoidDefaultEventNames, n => Assert.Equal(n.ToLowerInvariant(), n));
        }
    }
}
