/*
 * Runs the create flow end to end against the test server. It builds sessions from generated
 * photos and a generated clip, uploads them through SessionPipeline, and checks what the server
 * stored against what the recording client counted per upload hash. The first instance signs up an
 * account, signs an ApiClient in through the saved cookies, and wraps it in a RecordingApiClient
 * held in a static field. Each instance then puts that wrapper and a polling IMovieService back
 * into SimpleIoc if another test replaced them. The instance also forces SessionPipeline's static
 * constructor to run on a pool thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.BackgroundApp.WebApiClient;
using Almelio.Desktop.Media.Database;
using Almelio.Tests.Server;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Almelio.Tests.Create
{
    /// <summary>
    /// The create flow against the server stand-in, signed in once as a new account; the upload
    /// pipeline's loops keep the client they found first, so it stays registered for the run.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class CreateFlowServerTests
    {
        /// <summary>
        /// Static, because xUnit builds a new instance for every test; sign-up and sign-in happen
        /// only on the first one.
        /// </summary>
        private static RecordingApiClient _api;
        /// <summary>
        /// An IMovieService whose ChangePollingInterval does nothing, registered so the container
        /// can resolve a movie service.
        /// </summary>
        private static readonly PollingIntervals _polling = new PollingIntervals();
        private readonly ServerFixture _server;
        /// <summary>
        /// A folder of its own for each instance, so the tests' media files do not collide.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "almelio-create-" + Guid.NewGuid().ToString("N"));

        private class PollingIntervals : IMovieService
        {
            public void ChangePollingInterval(long newTimeout = 600000) { }
        }

        public CreateFlowServerTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_folder);
            if (_api == null)
            {
                // A new account whose session is saved as a signed-in user's: App's last startup step signs in with it.
                var cookies = new CookieContainer();
                // The sign-up is a form-encoded POST, and the CookieContainer captures the
                // sessionid and csrftoken cookies the server sets.
                var signUp = (HttpWebRequest)WebRequest.Create(server.BaseUrl + "/api/account/create");
                signUp.Method = "POST";
                signUp.CookieContainer = cookies;
                signUp.ContentType = "application/x-www-form-urlencoded";
                using (var body = new StreamWriter(signUp.GetRequestStream()))
                    body.Write("email=create-flow%40example.com&password1=secret");
                signUp.GetResponse().Dispose();
                // Both cookies are read back for the server's base address and saved; the
                // ApiClient created next signs in with them when the message below reaches it.
                SavedCookies.SaveCookie(cookies.GetCookies(new Uri(server.BaseUrl))["sessionid"]);
                SavedCookies.SaveCookie(cookies.GetCookies(new Uri(server.BaseUrl))["csrftoken"]);
                SimpleIoc.Default.Reset();
                var client = new ApiClient(server.BaseUrl);
                Messenger.Default.Send(Message.AUTHORIZE_AFTER_RECONNECT);
                // Polls IsAuthorized every 100 ms for at most 300 tries, about 30 seconds, before
                // the assertion.
                for (int i = 0; i < 300 && !client.IsAuthorized; i++)
                    Thread.Sleep(100);
                // Once the client is signed in, the persisted settings no longer hold this
                // session's values.
                Settings.Default.SessionId = Settings.Default.CsrfToken = string.Empty;
                Settings.Default.Save();
                Assert.True(client.IsAuthorized);
                // Other tests' sign-out messages are not for this client.
                Messenger.Default.Unregister(client);
                _api = new RecordingApiClient(client);
            }
            // The signed-in account's settings, which another test's sign-out may have cleared.
            SingletonBase<UserInfoService>.Instance.UserSettings = Task.Run(() => _api.GetUserSettings()).Result;
            // The wrapper and the polling service are registered again together, because a Reset
            // elsewhere removes both.
            if (!SimpleIoc.Default.IsRegistered<IApiClient>() || SimpleIoc.Default.GetInstance<IApiClient>() != _api)
            {
                SimpleIoc.Default.Reset();
                SimpleIoc.Default.Register<IApiClient>(() => _api);
                SimpleIoc.Default.Register<IMovieService>(() => _polling);
            }
            // The pipeline's loops (async void, started by its static constructor) start outside the test's
            // synchronization context, which would otherwise wait for them to end.
            Task.Run(() => RuntimeHelpers.RunClassConstructor(typeof(SessionPipeline).TypeHandle)).Wait();
        }

        /// <summary>
        /// Writes a JPEG of the given size, filled with one colour, into this instance's folder and
        /// returns its path.
        /// </summary>
        private string Photo(string name, int width, int height)
        {
            string path = Path.Combine(_folder, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.SteelBlue);
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        private string Clip(string name)
        {
            string path = Path.Combine(_folder, name);
            // Has ffmpeg render 2 seconds of its lavfi test source at 320x240 and 10 frames per
            // second; -y overwrites and -v error keeps output quiet, and the method returns only
            // after the process exits.
            using (var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y -f lavfi -i testsrc=d=2:s=320x240:r=10 -pix_fmt yuv420p \"" + path + "\"") { UseShellExecute = false }))
                ffmpeg.WaitForExit();
            return path;
        }

        /// <summary>
        /// Wraps each path with MediaObjectFactory, casting to image or video objects, leaves no
        /// unselected items, and fixes the theme at 1 and the track at 11.
        /// </summary>
        private static SessionContent Content(IEnumerable<string> photos, IEnumerable<string> clips)
        {
            return new SessionContent
            {
                photoSrcPath = photos.Select(p => (IImageObject)MediaObjectFactory.CreateNew(p)).ToList(),
                videoSrcPath = clips.Select(p => (IVideoObject)MediaObjectFactory.CreateNew(p)).ToList(),
                unselectedSrcPath = new List<IMediaObjectBase>(),
                Name = "Create flow test",
                ThemeID = 1,
                AudioTrackID = 11
            };
        }

        [Fact]
        public void UploadSessionBecomesAMovieMadeOfItsChunks()
        {
            // One photo larger than the server's maximum side and one smaller, plus one clip.
            var content = Content(new[] { Photo("big.jpg", 2400, 1800), Photo("small.jpg", 640, 480) }, new[] { Clip("clip.mp4") });
            var session = SessionPipeline.CreateSession(content);
            Assert.NotEqual(0, session.VsId);
            var uploaded = new ManualResetEventSlim();
            var errors = new ConcurrentQueue<SessionErrorEventArgs>();
            // Progress reaching 100 sets the event, and errors from any thread collect in a
            // concurrent queue; the test waits on the event after StartSession's task completes,
            // for up to two minutes.
            session.ReportProgress += (s, e) => { if (e.Progress == 100) uploaded.Set(); };
            session.ReportError += (s, e) => errors.Enqueue(e);
            SessionPipeline.StartSession(session).Wait();

            Assert.True(uploaded.Wait(TimeSpan.FromMinutes(2)), "progress never reached 100");
            Assert.Empty(errors);
            // After the upload the session must be in one of these two statuses.
            Assert.Contains(_api.CheckVideoStatus(session.VsId).Result.session_status, new[] { VIDEO_STATUS.PRCS, VIDEO_STATUS.DRFT });

            // Reflection reads the pipeline's private static map from each media object to its
            // upload hash; the same hash keys the recorder's counters and names the stored file
            // src-<hash>.
            var hashes = (IDictionary<IMediaObjectBase, string>)typeof(SessionPipeline).GetField("_sourceHashMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (IMediaObjectBase item in content.photoSrcPath.Cast<IMediaObjectBase>().Concat(content.videoSrcPath))
            {
                string hash = hashes[item];
                string stored = Directory.GetFiles(_server.Folder, "src-" + hash, SearchOption.AllDirectories).Single();
                // The stored length must equal both the size declared by chunk 0 and the sum of
                // all accepted chunk bytes, so no chunk was lost or counted twice.
                Assert.Equal(_api.DeclaredSize[hash], new FileInfo(stored).Length);
                Assert.Equal(_api.ChunkBytes[hash], new FileInfo(stored).Length);
            }
            // The big photo went up at the server's maximum side, the clip at the transcoding profile's size.
            using (var stored = File.OpenRead(Directory.GetFiles(_server.Folder, "src-" + hashes[content.photoSrcPath[0]], SearchOption.AllDirectories).Single()))
            using (var big = Image.FromStream(stored, false, false))
                Assert.Equal(1920, big.Width);
            Assert.NotEqual(new FileInfo(content.videoSrcPath[0].SrcPath).Length, _api.ChunkBytes[hashes[content.videoSrcPath[0]]]);
        }

        [Fact]
        public void RefusedUploadReportsTheError()
        {
            var content = Content(new[] { Photo("refused.jpg", 640, 480) }, new string[0]);
            var session = SessionPipeline.CreateSession(content);
            var failed = new ManualResetEventSlim();
            SessionErrorEventArgs error = null;
            session.ReportError += (s, e) => { error = e; failed.Set(); };
            // WrongHash renames every chunk's hash, and it is reset in finally because _api is
            // shared with the other tests.
            _api.WrongHash = true;
            try
            {
                SessionPipeline.StartSession(session).Wait();
                Assert.True(failed.Wait(TimeSpan.FromSeconds(30)), "no error reported");
            }
            finally
            {
                _api.WrongHash = false;
            }
            Assert.Equal(SessionErrorEventArgs.ERROR_LEVEL.FATAL, error.ErrLvl);
        }

        [Fact]
        public void RefusedMakeDropsTheSession()
        {
            var content = Content(new[] { Photo("unmade.jpg", 640, 480) }, new string[0]);
            var session = SessionPipeline.CreateSession(content);
            SessionErrorEventArgs error = null;
            session.ReportError += (s, e) => error = e;
            // A session already made is refused when it is made again.
            Assert.Equal(STATUS_VALUE.OK, _api.MakeVideoSession(session.VsId));
            SessionPipeline.StartSession(session).Wait();

            // After the refused make, the session must be invalid, out of ActiveSessions, and
            // reported with a fatal error.
            Assert.False(session.IsSessionValid);
            Assert.DoesNotContain(session, SessionPipeline.ActiveSessions);
            Assert.Equal(SessionErrorEventArgs.ERROR_LEVEL.FATAL, error.ErrLvl);
        }

        [Fact]
        public void TracksPageListsTheThemesTracks()
        {
            var vm = new TracksViewModel(TrackFilter.theme, new SessionContent { ThemeID = 1 });
            // Polls IsLoading every 100 ms for up to 10 seconds; the expected names are the
            // server's tracks for theme 1, in order.
            for (int i = 0; i < 100 && vm.IsLoading; i++)
                Thread.Sleep(100);
            Assert.Equal(new[] { "Sunny Road", "Beach Walk" }, vm.TrackList.ControlList.Cast<TrackTileViewModel>().Select(t => t.TrackName));
        }
    }
}
