/*
 * Drives the shared Reporter.Instance singleton against a local LoopbackServer and asserts on the
 * HTTP requests it sends. The constructor repoints the singleton's inner REST client at a fresh
 * server through reflection before each test. Each test then calls one or more report methods,
 * pulls the matching request from the server and checks its method, path, headers and JSON fields.
 * Because every test changes the same singleton, the class runs in a collection with parallel
 * execution turned off.
 */
using System;
using System.Reflection;
using Almelio.Desktop.ReportingSystem;
using RestSharp.Portable;
using Xunit;

namespace Almelio.Tests.Reporting
{
    /// <summary>
    /// Parallel runs are off because all tests rewire and post through the one Reporter.Instance.
    /// Concurrent tests would overwrite each other's endpoint and read each other's requests.
    /// </summary>
    [CollectionDefinition("Reporting", DisableParallelization = true)]
    public class ReportingCollection
    {
    }

    /// <summary>
    /// The calls the app and the installer make on Reporter.Instance, checked by the JSON that reaches a local server
    /// standing at the reporter's endpoint.
    /// </summary>
    [Collection("Reporting")]
    public class ReporterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own server, and
        /// Dispose releases it afterwards.
        /// </summary>
        private readonly LoopbackServer _server = new LoopbackServer();

        public ReporterTests()
        {
            PointAt(Reporter.Instance, _server.Url);
        }

        /// <summary>
        /// Replaces the private restClient field with a client rooted at url plus "rest", which is
        /// why request paths begin with /rest/. If the field is renamed, GetField returns null and
        /// this line throws NullReferenceException.
        /// </summary>
        internal static void PointAt(AloomaReporter reporter, string url)
        {
            typeof(AloomaReporter).GetField("restClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reporter, new RestClient(url + "rest"));
        }

        /// <summary>
        /// Reads the private reporter field of Reporter, which must hold an AloomaReporter for the
        /// cast to succeed, and repoints that inner reporter.
        /// </summary>
        internal static void PointAt(Reporter reporter, string url)
        {
            PointAt((AloomaReporter)typeof(Reporter).GetField("reporter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reporter), url);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void ErrorReportPostsTheExceptionToTheTokenPath()
        {
            Reporter.Instance.ErrorReport(new InvalidOperationException("player failed"));

            var request = _server.NextEvent("error");
            Assert.Equal("POST", request.Method);
            // The token forms the path segment after /rest/.
            Assert.Equal("/rest/YOUR_ALOOMA_TOKEN", request.Target);
            Assert.StartsWith("application/json", request.Headers["Content-Type"]);
            Assert.Equal("System.InvalidOperationException", (string)request.Json["type"]);
            Assert.Contains("player failed", (string)request.Json["details"]);
            // The device id must equal what HelpersForReporter.GetDeviceId returns in the same
            // process.
            Assert.Equal(HelpersForReporter.GetDeviceId(), (string)request.Json["device_id"]);
        }

        [Fact]
        public void AppOpenReportsTheFirstRunAndCarriesTheUser()
        {
            // Email is set before the report so that it travels in user_hash. The assertion
            // expects the address exactly as given, not transformed.
            Reporter.Instance.Email = "ann@example.com";
            Reporter.Instance.AppOpenReport(OpenVia.Installer, true);
            var first = _server.NextEvent("foreground").Json;
            Reporter.Instance.AppOpenReport(OpenVia.Installer, false);
            var later = _server.NextEvent("foreground").Json;

            // The boolean picks the type: true gives after_install, false gives normal.
            Assert.Equal("after_install", (string)first["type"]);
            Assert.Equal("background", (string)first["screen"]);
            Assert.Equal("ann@example.com", (string)first["user_hash"]);
            Assert.Equal("normal", (string)later["type"]);
        }

        [Fact]
        public void ScreenEnterReportsThemesOrFootageWithTheFlow()
        {
            Reporter.Instance.SelectFootageOrThemesScreenEnterReport(Screen.Themes, CreateFlow.NewEvent);
            var themes = _server.NextEvent("show_themes_screen").Json;
            Reporter.Instance.SelectFootageOrThemesScreenEnterReport(Screen.SelectFootage, CreateFlow.CurrentEvent);
            var footage = _server.NextEvent("show_footage_screen").Json;

            // Screens map to short names and flows to report words: Themes with NewEvent gives
            // themes and create, while SelectFootage with CurrentEvent gives footage and events.
            Assert.Equal("themes", (string)themes["screen"]);
            Assert.Equal("create", (string)themes["flow"]);
            Assert.Equal("footage", (string)footage["screen"]);
            Assert.Equal("events", (string)footage["flow"]);
        }

        [Fact]
        public void MovieCreatedAndFootageDoneCarryTheirValues()
        {
            Reporter.Instance.CreateMovieReport(CreateFlow.Auto, AutoType.OnlyAuto, "42", 2, 3, 5, 30, "party", "track");
            var movie = _server.NextEvent("create_movie").Json;
            Reporter.Instance.SelectFootageDoneReport(CreateFlow.NewEvent, 4, 6, 10, 1, 2, 3);
            var footage = _server.NextEvent("select_footage_done").Json;

            Assert.Equal(HelpersForReporter.GetDeviceId(), (string)movie["device_id"]);
            // Here flow and type go out as the enum names themselves, unlike the screen-enter
            // report. The remaining arguments appear in order as session_id, the three counts,
            // duration, theme and track.
            Assert.Equal(new object[] { "Auto", "OnlyAuto", "42", 2, 3, 5, 30, "party", "track" },
                new object[] { (string)movie["flow"], (string)movie["type"], (string)movie["session_id"], (int)movie["num_videos"], (int)movie["num_photos"],
                    (int)movie["num_total"], (int)movie["duration"], (string)movie["theme"], (string)movie["track"] });
            // NewEvent is sent as NewEvent here, not as create.
            Assert.Equal(new object[] { "NewEvent", 4, 6, 10, 1, 2, 3 },
                new object[] { (string)footage["flow"], (int)footage["num_videos"], (int)footage["num_photos"], (int)footage["num_total"],
                    (int)footage["num_added_videos"], (int)footage["num_added_photos"], (int)footage["num_added_total"] });
        }

        [Fact]
        public void EngageReportsCarryTheDistinctIdAndTheirSets()
        {
            Reporter.Instance.DistinctId = "0123456789abcdef";
            Reporter.Instance.SignUpLoginEngageReport("ann", "ann@example.com", "True", "OFF", @"C:\Photos", "False", "");
            // Engage requests are picked by a predicate on the raw body, each keyed on a field
            // only that request carries, rather than by event name.
            var signUp = _server.Next(r => r.Body.Contains("\"platform\"")).Json;
            Reporter.Instance.CreateMovieEngageReport(true, false, false, true);
            var create = _server.Next(r => r.Body.Contains("is_creator")).Json;
            Reporter.Instance.AddMovieEngageReport(1, 0, 0, 1);
            var add = _server.Next(r => r.Body.Contains("\"add\"")).Json;

            // Engage requests carry the token inside the JSON body.
            Assert.Equal("YOUR_ALOOMA_TOKEN", (string)signUp["token"]);
            Assert.Equal("0123456789abcdef", (string)signUp["distinct_id"]);
            Assert.Equal("PC", (string)signUp["set"]["platform"]);
            Assert.Equal("ann@example.com", (string)signUp["set"]["email"]);
            Assert.Equal("OFF", (string)signUp["set"]["settings_pc_auto_mode"]);
            Assert.Equal(@"C:\Photos", (string)signUp["set"]["settings_pc_folder_list"]);
            Assert.True((bool)create["set"]["is_creator_semi_auto"]);
            Assert.False((bool)create["set"]["is_creator_manual"]);
            Assert.Equal("0123456789abcdef", (string)add["distinct_id"]);
            Assert.Equal(1, (int)add["add"]["movies_created_semi_auto"]);
            Assert.Equal(0, (int)add["add"]["movies_created_manual"]);
        }

        [Fact]
        public void InstallerFoldersGoOutAsTheImportFolderParameter()
        {
            // Several folders arrive as one space-separated string and are sent unchanged.
            Reporter.Instance.InstallReportSelectedFolders(@"C:\Photos D:\Videos");

            var json = _server.NextEvent("user_parameter_modified").Json;
            Assert.Equal("import_folder", (string)json["user_parameter"]);
            Assert.Equal(@"C:\Photos D:\Videos", (string)json["new_value"]);
        }

        [Fact]
        public void AFailingEndpointDoesNotThrow()
        {
            // The reporter must absorb a 500 reply. NextEvent confirms the request still went out
            // before the server is closed.
            _server.Status = 500;
            Reporter.Instance.ErrorReport(new Exception("first"));
            _server.NextEvent("error");
            _server.Dispose();

            // With the server gone, a null exception, a plain event and an engage report must all
            // return without throwing. The test has no assertions and fails only if an exception
            // escapes.
            Reporter.Instance.ErrorReport(null);
            Reporter.Instance.EnterMoviesScreenReport();
            Reporter.Instance.AddMovieEngageReport(1, 0, 1, 0);
        }
    }
}
