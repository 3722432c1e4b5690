/*
 * Covers the IronSource campaign store, its two web reports, and HelpersForReporter. The
 * constructor points HOME at a new empty folder before each test. The web test routes both
 * services through a LoopbackServer by setting the proxy variables. The helper test pins the
 * culture to en-US and restores it afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Almelio.Desktop.ReportingSystem;
using Xunit;

namespace Almelio.Tests.Reporting
{
    [Collection("Reporting")]
    public class IronSourceAndHelpersTests
    {
        public IronSourceAndHelpersTests()
        {
            var home = Path.Combine(Path.GetTempPath(), "almelio-reporting-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // This changes HOME for the whole process, which is one reason these tests share the
            // Reporting collection.
            Environment.SetEnvironmentVariable("HOME", home);
        }

        [Fact]
        public void CampaignIsSavedLoadedAndCleanedInTheRegistry()
        {
            IronSource.SaveCampaignData(new IronSource.CampaignData { Partner = "partner1", Channel = 3, Uid = "u-1" });
            var loaded = IronSource.LoadCampaignData();
            // After cleaning, loading gives a campaign with default fields: null strings and
            // channel 0.
            IronSource.CleanCampaignData();
            var cleaned = IronSource.LoadCampaignData();

            Assert.Equal("partner1", loaded.Partner);
            Assert.Equal(3, loaded.Channel);
            Assert.Equal("u-1", loaded.Uid);
            Assert.Null(cleaned.Partner);
            Assert.Equal(0, cleaned.Channel);
        }

        [Fact]
        public void PixelAndInstallationRequestsGoToTheirServices()
        {
            using (var server = new LoopbackServer())
            {
                // Both services are outside this machine; the local server takes their requests as a proxy.
                Environment.SetEnvironmentVariable("http_proxy", server.Url);
                Environment.SetEnvironmentVariable("https_proxy", server.Url);
                try
                {
                    var campaign = new IronSource.CampaignData { Partner = "partner1", Channel = 3, Uid = "u-1" };
                    Assert.Equal(IronSource.STATUS_VALUE.OK, IronSource.ReportPixelConversion(campaign, IronSource.CONVERSION_TYPE.create).Result);
                    var pixel = server.Next();
                    Assert.Equal("POST", pixel.Method);
                    // Sent through a proxy, a plain HTTP request names the absolute URL as its
                    // target instead of just a path.
                    Assert.Equal("http://pixel.is-web.com/", pixel.Target);
                    // psh is the SHA-1 of the secure key followed by the fields sent after it.
                    Assert.Equal("psh=3072717364e733fd4c11024a0da521787a9588c1&AC=YOUR_ACCOUNT_NAME&UID=u-1&conv_type=create", pixel.Body);

                    // The installation goes to the app's server over https, which the local proxy refuses to open.
                    server.Status = 502;
                    Assert.Equal(IronSource.STATUS_VALUE.FAIL, IronSource.ReportClientInstallation("0123456789abcdef", campaign).Result);
                    var install = server.Next();
                    Assert.Equal("CONNECT", install.Method);
                    // For HTTPS the client first sends CONNECT with host:port as the target, and
                    // that is all the proxy sees.
                    Assert.Equal("www.almelio.example:443", install.Target);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("http_proxy", null);
                    Environment.SetEnvironmentVariable("https_proxy", null);
                }
            }
        }

        [Fact]
        public void HelpersGiveTheDeviceVersionAgentLocaleAndScreenNames()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                // The device id is 16 lowercase hex digits, and the next line checks that it is
                // the same on every call.
                Assert.Matches("^[0-9a-f]{16}$", HelpersForReporter.GetDeviceId());
                Assert.Equal(HelpersForReporter.GetDeviceId(), HelpersForReporter.GetDeviceId());
                Assert.Matches(@"^\d+\.\d+\.\d+$", HelpersForReporter.GetAppVersion());
                // The agent string is "almelio", the app version, "windows NT" and the OS version
                // in brackets.
                Assert.Matches(@"^almelio [\d.]+ windows NT \([\d.]+\)$", HelpersForReporter.GetApplicationUserAgent());
                Assert.Equal("en-US", HelpersForReporter.GetPcLanguage());
                // The country code comes from the current culture, which is why the culture is
                // pinned to en-US above.
                Assert.Equal("US", HelpersForReporter.GetCountryCode());
                Assert.Equal(ScreenName.summary, HelpersForReporter.GetScreenName("Almelio.Desktop.BackgroundApp.ViewModel.SummaryViewModel"));
                // Only the first letter differs from the line above, and the result falls back to
                // background, so the name match is case-sensitive.
                Assert.Equal(ScreenName.background, HelpersForReporter.GetScreenName("Almelio.Desktop.BackgroundApp.ViewModel.summaryViewModel"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
