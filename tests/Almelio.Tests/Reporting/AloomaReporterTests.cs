/*
 * Points an AloomaReporter at a LoopbackServer with ReporterTests.PointAt and inspects the JSON it
 * posts. The first test fires eleven reports and takes eleven requests from the server. It checks
 * that each goes to the token path and carries user_hash, then checks the fields of each event.
 * The second test checks the boolean result of a send against the status code the server returns.
 */
using System.Linq;
using Almelio.Desktop.ReportingSystem;
using Xunit;

namespace Almelio.Tests.Reporting
{
    /// <summary>
    /// The Reporting collection runs these tests one after another with IronSourceAndHelpersTests,
    /// which change HOME and the proxy variables for the whole process.
    /// </summary>
    [Collection("Reporting")]
    public class AloomaReporterTests
    {
        [Fact]
        public void EverySendPostsItsReportAsJsonToTheTokenPath()
        {
            using (var server = new LoopbackServer())
            {
                var reporter = new AloomaReporter { user_hash = "ann@example.com" };
                ReporterTests.PointAt(reporter, server.Url);

                // Only this send is awaited. The others may reach the server in any order, which
                // is why the requests are grouped by event name below and not read in order.
                Assert.True(reporter.SendInstallReport(InstallState.install_start).Result);
                reporter.SendShowOnboardingReport(OnboardingType.with_video);
                reporter.SendShowScreenReport(ScreenName.my_movies);
                reporter.SendShowSignUpReport(ScreenName.signup);
                reporter.SendShowLoginReport(ScreenName.login);
                reporter.SendScanCompletedReport(ScanningType.full, "events", 7);
                reporter.SendEventsScreenReport(EventsScreenEvent.press_create_event, 7);
                reporter.SendShowFootageReport(SessionFlow.events);
                reporter.SendShowThemesMusicReport(ShowThemesMusicEvent.show_music_screen, SessionFlow.create, ScreenName.music, "s1");
                reporter.SendSelectOrPreviewThemeReport(ThemeMusicSummaryEvents.select_theme, SessionFlow.create, "party", "s1");
                reporter.SendShowSummaryOrEnterTitleReport(ThemeMusicSummaryEvents.show_summary_screen, SessionFlow.create, "party", "t1", "k1", "s1");

                // The request count must match the number of sends: a missing request makes Next
                // throw after its timeout.
                var requests = Enumerable.Range(0, 11).Select(i => server.Next()).ToList();
                Assert.All(requests, r => Assert.Equal("/rest/YOUR_ALOOMA_TOKEN", r.Target));
                Assert.All(requests, r => Assert.Equal("ann@example.com", (string)r.Json["user_hash"]));
                var byEvent = requests.GroupBy(r => (string)r.Json["event"]).ToDictionary(g => g.Key, g => g.Select(r => r.Json).ToList());
                Assert.Single(byEvent["install_start"]);
                // The onboarding report and the footage report both use the show_footage_screen
                // event. One carries the onboarding type and the other carries the flow, so each
                // is looked for separately in the same group.
                Assert.Contains(byEvent["show_footage_screen"], j => (string)j["type"] == "with_video");
                Assert.Contains(byEvent["show_footage_screen"], j => (string)j["flow"] == "events");
                Assert.Equal("my_movies", (string)byEvent["show_my_movies_screen"][0]["screen"]);
                Assert.Equal("signup", (string)byEvent["show_signup_screen"][0]["screen"]);
                Assert.Equal("login", (string)byEvent["show_login_screen"][0]["screen"]);
                // The scan report's count of 7 comes back in the num_events field.
                Assert.Equal(7, (int)byEvent["scan_completed"][0]["num_events"]);
                Assert.Equal("full", (string)byEvent["scan_completed"][0]["type"]);
                // The events-screen report names its screen "events" on its own, since the call
                // passes only the event and a count.
                Assert.Equal("events", (string)byEvent["press_create_event"][0]["screen"]);
                Assert.Equal("s1", (string)byEvent["show_music_screen"][0]["session_id"]);
                Assert.Equal("party", (string)byEvent["select_theme"][0]["theme"]);
                Assert.Equal("summary", (string)byEvent["show_summary_screen"][0]["screen"]);
                Assert.Equal("k1", (string)byEvent["show_summary_screen"][0]["track_id"]);
            }
        }

        [Fact]
        public void ExitCountsOnlyA200AndANonSuccessPostIsFalse()
        {
            using (var server = new LoopbackServer())
            {
                var reporter = new AloomaReporter { user_hash = "ann@example.com" };
                ReporterTests.PointAt(reporter, server.Url);

                Assert.True(reporter.SendExitReport().Result);
                // The exit report is sent without a user_hash, although the reporter has one.
                // NextEvent skips anything that is not the exit event.
                Assert.Null(server.NextEvent("exit").Json["user_hash"]);
                // With status 202 an exit send gives false while an install send still gives true,
                // so only exit requires exactly 200.
                server.Status = 202;
                Assert.False(reporter.SendExitReport().Result);
                Assert.True(reporter.SendInstallReport(InstallState.install_complete).Result);
                // A server error makes every send report false.
                server.Status = 500;
                Assert.False(reporter.SendInstallReport(InstallState.install_complete).Result);
                Assert.False(reporter.SendExitReport().Result);
            }
        }
    }
}
