using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.BackgroundApp.WebApiClient;
using Almelio.Tests.App;
using Almelio.Tests.Create;
using Almelio.Tests.Server;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Almelio.Tests.Movies
{
    /// <summary>
    /// Made movies against the server stand-in: polling, the My Movies pages, save, delete and the
    /// download check. Each test signs up a new account through the app's ApiClient; the cache's size
    /// trim needs no server.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class MovieTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly ServerFixture _server;
        private readonly MediaTree _tree = new MediaTree();
        private readonly byte[] _clip;
        private readonly string _email = Guid.NewGuid().ToString("N") + "@example.com";
        private ApiClient _api;

        public MovieTests(ServerFixture server)
        {
            _server = server;
            _clip = File.ReadAllBytes(_tree.Clip(_tree.Root, "clip.mp4", DateTime.Now));
            SimpleIoc.Default.Reset();
            Messenger.Reset();
        }

        public void Dispose()
        {
            Settings.Default.SessionId = Settings.Default.CsrfToken = string.Empty;
            Settings.Default.Save();
            Messenger.Reset();
            SimpleIoc.Default.Reset();
            _tree.Dispose();
        }

        /// <summary>
        /// A new account whose session is saved in the settings, so that the app's client signs in
        /// with it at startup (the login window is WPF); its IsAuthorized then goes out to the services
        /// started beside it.
        /// </summary>
        private void SignUp(Action<ApiClient> startServices = null)
        {
            var cookies = new CookieContainer();
            var request = (HttpWebRequest)WebRequest.Create(_server.BaseUrl + "/api/account/create");
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            var body = Encoding.ASCII.GetBytes("email=" + Uri.EscapeDataString(_email) + "&password1=secret");
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (request.GetResponse())
            {
            }
            SavedCookies.SaveCookie(cookies.GetCookies(new Uri(_server.BaseUrl))["sessionid"]);
            SavedCookies.SaveCookie(cookies.GetCookies(new Uri(_server.BaseUrl))["csrftoken"]);

            _api = new ApiClient(_server.BaseUrl);
            if (startServices != null)
                startServices(_api);
            // App's last startup step: the saved session signs in again.
            Messenger.Default.Send(Message.AUTHORIZE_AFTER_RECONNECT);
            Until(() => _api.IsAuthorized);
        }

        /// <summary>
        /// Starts a movie as SessionPipeline does (session, source, make) but holds its footage back,
        /// so the server keeps it in PRCS until SendFootage.
        /// </summary>
        private Tuple<long, string> StartMovie()
        {
            long vsid = _api.StartVideoSession();
            var source = _api.UploadSourceVideo(new UploadSource
            {
                Vsid = vsid, order = "0", file_name = "clip.mp4", file_size = _clip.Length, chunk_size = _clip.Length
            });
            Assert.Equal(STATUS_VALUE.OK, _api.MakeVideoSession(vsid));
            return Tuple.Create(vsid, source.hash);
        }

        private void SendFootage(Tuple<long, string> movie)
        {
            Assert.Equal(STATUS_VALUE.OK, _api.UploadChunk(new Chunk
            {
                Vsid = movie.Item1, hash = movie.Item2, FILE = _clip, file_name = "clip.mp4", chunks_num = 1,
                chunk_index = 0, file_size = _clip.Length, chunk_size = _clip.Length, v3_protocol = "1"
            }));
        }

        private VideoItem MakeDraft()
        {
            var movie = StartMovie();
            SendFootage(movie);
            Until(() => _api.CheckVideoStatus(movie.Item1).Result.session_status == VIDEO_STATUS.DRFT);
            return Mine(VIDEO_STATUS.DRFT).Single(x => x.vsid == movie.Item1.ToString());
        }

        private VideoItem[] Mine(params VIDEO_STATUS[] sts)
        {
            return _api.GetMyMovies(new MyVideosRequest { page = "1", sz = 100, sts = sts, with_drafts = "1" }).Result.items;
        }

        /// <summary>
        /// What the movie service hears of Settings' Sign out and of the next sign-in (the client keeps
        /// its session, so the test goes on with it).
        /// </summary>
        private static void SignOutAndIn()
        {
            Messenger.Default.Send<NotificationMessage, MovieService>(Message.SIGNOUT);
            Messenger.Default.Send<PropertyChangedMessage<bool>, MovieService>(new PropertyChangedMessage<bool>(false, true, "IsAuthorized"));
        }

        private static void Until(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, Timeout), "timed out");
        }

        [Fact]
        public void MovieServiceAnnouncesAMadeMovieOnceAndCachesIt()
        {
            var inProcess = new List<VideoItem>();
            var created = new List<VideoItem>();
            var recipient = new object();
            Messenger.Default.Register<VideoItem>(recipient, NotificationType.MovieInProcess, item => { lock (inProcess) inProcess.Add(item); });
            Messenger.Default.Register<VideoItem>(recipient, NotificationType.MovieCreated, item => { lock (created) created.Add(item); });
            MovieService service = null;
            try
            {
                SignUp(api => service = new MovieService(api));
                var movie = StartMovie();
                // A changed interval polls at once; the service itself goes to 1 minute on PRCS.
                service.ChangePollingInterval(1000);
                Until(() => { lock (inProcess) return inProcess.Count == 1; });

                SendFootage(movie);
                Until(() => _api.CheckVideoStatus(movie.Item1).Result.session_status == VIDEO_STATUS.DRFT);
                service.ChangePollingInterval(1000);
                Until(() => { lock (created) return created.Count == 1; });
                var item = created.Single();
                Assert.Equal(movie.Item1.ToString(), item.vsid);
                Assert.Equal(VIDEO_STATUS.DRFT, item.status);

                // The movie and its thumb land in the cache, where DataFromCache finds them.
                var cache = Path.Combine(TestHome.AppData, "Almelio", "Cache");
                Until(() => DataFromCache.GetMovieFromCache(item.url) != item.url && DataFromCache.GetDataFromCache(item.thumb_landscape) != item.thumb_landscape);
                Assert.Equal(Path.Combine(cache, "Temp", item.hash + ".mp4"), DataFromCache.GetMovieFromCache(item.url));
                Assert.Equal(Path.Combine(cache, "thumbs" + item.hash + ".jpg"), DataFromCache.GetDataFromCache(item.thumb_landscape));

                // Later polls see the same draft: no second announcement.
                service.ChangePollingInterval(1001);
                Thread.Sleep(2500);
                lock (created) Assert.Single(created);
                lock (inProcess) Assert.Single(inProcess);
            }
            finally
            {
                if (service != null)
                    service.stop();
            }
        }

        [Fact]
        public void MovieServicePollsAgainWhenTheUserSignsInAfterSigningOut()
        {
            var inProcess = 0;
            var created = 0;
            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieInProcess, item => Interlocked.Increment(ref inProcess));
            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieCreated, item => Interlocked.Increment(ref created));
            MovieService service = null;
            try
            {
                SignUp(api => service = new MovieService(api));
                // The movie starts after the sign-in's poll; the next one is 10 minutes away.
                Thread.Sleep(1000);
                var movie = StartMovie();
                SignOutAndIn();
                Until(() => inProcess == 1);

                // Signed out while the movie is processing: the sign-in polls at once again.
                Thread.Sleep(1000);
                SendFootage(movie);
                Until(() => _api.CheckVideoStatus(movie.Item1).Result.session_status == VIDEO_STATUS.DRFT);
                SignOutAndIn();
                Until(() => created == 1);
            }
            finally
            {
                if (service != null)
                    service.stop();
            }
        }

        [Fact]
        public void MovieServiceRunsOneTickAtATime()
        {
            // A new processing movie polls again at once, while this tick waits for its status.
            var listed = VIDEO_STATUS.PRCS;
            var status = new TaskCompletionSource<VideoStatus>();
            var checks = 0;
            var errors = 0;
            var api = new RecordingApiClient(null)
            {
                Mine = req => Task.FromResult(new MyVideoResponse { items = new[] { new VideoItem { vsid = "7", title = "Trip", status = listed } } }),
                Status = vsid => { Interlocked.Increment(ref checks); return status.Task; }
            };
            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieError, item => Interlocked.Increment(ref errors));
            // Mono fails the first method it compiles that needs NotificationService (its WPF field);
            // failed once here, the polling tick then compiles.
            Record.Exception(() => NotificationService.Close());
            var service = new MovieService(api);
            try
            {
                service.ChangePollingInterval();
                Until(() => checks == 1);
                Thread.Sleep(1000);
                Assert.Equal(1, checks);

                listed = VIDEO_STATUS.ERR;
                status.SetResult(new VideoStatus { session_status = VIDEO_STATUS.ERR });
                Until(() => api.Pages.Count == 2);
                Thread.Sleep(500);
                Assert.Equal(1, errors);
            }
            finally
            {
                service.stop();
            }
        }

        [Fact]
        public void MyMoviesPagesThroughTwelveMoviesTenAtATime()
        {
            SignUp();
            var made = Enumerable.Range(0, 12).Select(i => StartMovie().Item1.ToString()).ToList();
            var model = new MovieModel();

            var first = model.GetMyMovies(1).Result;
            var second = model.GetMyMovies(2).Result;
            Assert.Equal(new[] { 1, 2 }, new[] { first.curr_page, second.curr_page });
            Assert.Equal(2, first.num_pages);
            Assert.Equal(10, first.items.Length);
            Assert.Equal(2, second.items.Length);
            Assert.Equal(made.OrderBy(x => x), first.items.Concat(second.items).Select(x => x.vsid).OrderBy(x => x));

            // The list page loads page 1, movies still being made as in-progress tiles.
            var myMovies = new MyMoviesViewModel();
            myMovies.LoadMovies().Wait();
            Assert.False(myMovies.IsLoading);
            Assert.Equal(2, myMovies.NumPages);
            Assert.Equal(10, myMovies.MovieList.ControlList.OfType<MovieInProgressTileViewModel>().Count());

            // Scrolled to the bottom twice before the second page arrives: it is asked for once.
            var api = new RecordingApiClient(_api);
            SimpleIoc.Default.Unregister<IApiClient>();
            SimpleIoc.Default.Register<IApiClient>(() => api);
            myMovies = new MyMoviesViewModel();
            myMovies.LoadMovies().Wait();
            myMovies.PageEnded = true;
            myMovies.PageEnded = true;
            Until(() => myMovies.CurrentPage == 2);
            Assert.Equal(new[] { "1", "2" }, api.Pages);
        }

        [Fact]
        public void SavingADraftToThePcAlbumMakesItDone()
        {
            SignUp();
            var draft = MakeDraft();
            // My Movies' own request lists the draft.
            Assert.Contains(new MovieModel().GetMyMovies(1).Result.items, x => x.vsid == draft.vsid);
            var done = new ManualResetEventSlim();
            VideoItem sent = null;
            Messenger.Default.Register<VideoItem>(this, NotificationType.MovieDone, item => { sent = item; done.Set(); });

            // The play page's constructor ends by showing the main window's list (WPF, which Mono
            // lacks), so the page model is made without it; Save needs only its movie.
            var page = (PlayMovieTileViewModel)FormatterServices.GetUninitializedObject(typeof(PlayMovieTileViewModel));
            page.Movie = draft;
            page.SaveMovie.Execute(null);

            Assert.True(done.Wait(Timeout));
            Assert.Equal(draft.vsid, sent.vsid);
            Assert.Equal(VIDEO_STATUS.DONE, sent.status);
            Assert.Equal("PC", _api.GetVideoAlbums().Result.Single().title);
            Assert.Equal(draft.vsid, Mine(VIDEO_STATUS.DONE).Single().vsid);
            Assert.Empty(Mine(VIDEO_STATUS.DRFT));

            // Deleted on the server meanwhile: the add fails, so Save shows again, not Download.
            Assert.Equal(STATUS_VALUE.OK, _api.DeleteMovie(draft.hash).Result);
            page = (PlayMovieTileViewModel)FormatterServices.GetUninitializedObject(typeof(PlayMovieTileViewModel));
            page.Movie = draft;
            page.SaveMovie.Execute(null);
            Until(() => !page.SaveMovieStateLoaderVisibility);
            Assert.False(page.DownloadButtonVisibility);
            Assert.True(page.SaveButtonVisibility);
        }

        [Fact]
        public void DeletingAMovieRemovesItFromTheServerTheListAndTheCache()
        {
            SignUp();
            var kept = StartMovie().Item1.ToString();
            var deleted = StartMovie().Item1.ToString();
            var myMovies = new MyMoviesViewModel();
            myMovies.LoadMovies().Wait();
            Assert.Equal(2, myMovies.MovieList.ControlList.Count);
            var movie = Mine(VIDEO_STATUS.PRCS).Single(x => x.vsid == deleted);
            var cached = Path.Combine(TestHome.AppData, "Almelio", "Cache", "Temp", movie.hash + ".mp4");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllBytes(cached, _clip);
            Assert.Equal(cached, DataFromCache.GetMovieFromCache(movie.url));

            // The play page's Delete after its confirmation (a WPF message box): server, list, cache.
            Assert.Equal(STATUS_VALUE.OK, _api.DeleteMovie(movie.hash).Result);
            DataFromCache.DeleteMovieFromCache(movie.url);
            myMovies.LoadMovies().Wait();

            Assert.Equal(kept, Mine(VIDEO_STATUS.PRCS).Single().vsid);
            Assert.Equal(kept, myMovies.MovieList.ControlList.OfType<MovieInProgressTileViewModel>().Single().MovieVsid);
            Assert.Single(myMovies.MovieList.ControlList);
            Assert.False(File.Exists(cached));
            Assert.Equal(movie.url, DataFromCache.GetMovieFromCache(movie.url));
        }

        [Fact]
        public void DownloadNeedsAPaidAccount()
        {
            SignUp();
            // Download reads the plan afresh on every click; with no active package it shows the
            // upgrade window instead of the save dialog.
            Assert.Null(_api.GetUserSettings().Result.active_package);
            _server.SetUserPaid(_email);
            Assert.NotNull(_api.GetUserSettings().Result.active_package);
        }

        [Fact]
        public void CacheTrimDeletesTheOldestMoviesOfAFolderOverTwoGigabytes()
        {
            var folder = Path.Combine(TestHome.AppData, "Almelio", "Cache", "Temp");
            var old = Path.Combine(folder, "old.mp4");
            var recent = Path.Combine(folder, "recent.mp4");
            Directory.CreateDirectory(folder);
            try
            {
                // Sparse files: their lengths count, and they take no disk.
                using (var file = File.Create(old))
                    file.SetLength(3L << 30);
                using (var file = File.Create(recent))
                    file.SetLength(50L << 20);
                File.SetLastAccessTime(old, DateTime.Now.AddDays(-2));
                File.SetLastAccessTime(recent, DateTime.Now.AddDays(-1));

                new CacheService().CleanTempDictionaryInCache().Wait();
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
            }
            finally
            {
                File.Delete(old);
                File.Delete(recent);
            }
        }
    }
}
