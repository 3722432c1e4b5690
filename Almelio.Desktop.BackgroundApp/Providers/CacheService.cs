/*
 * Downloads thumbnails for the user's movies, themes and theme tracks into an application-data
 * cache folder, saves chosen movie files into a Temp subfolder, and cleans both on a timer. The
 * constructor that takes an API client subscribes to a boolean property message. When an
 * IsAuthorized message arrives with true, CacheStart launches the downloads as background tasks
 * and creates the shared timer if none exists yet. On each tick, if enough days have passed since
 * the last recorded clean, the thumbnail folder is emptied and recached. Each tick also trims the
 * movie folder back to about 100 MB by deleting the least recently accessed files.
 */
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    internal class CacheService
    {
        private readonly IApiClient _apiClient;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Thumbnails go straight into this folder, which sits under the roaming application data
        /// folder.
        /// </summary>
        private readonly string AppCacheDirectory = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData), "Almelio", "Cache");
        /// <summary>
        /// Movies live in a subfolder of AppCacheDirectory, so the non-recursive delete in
        /// CleanCache leaves them alone.
        /// </summary>
        private readonly string MovieCacheDirectory = Path.Combine(Environment.GetFolderPath(
         Environment.SpecialFolder.ApplicationData), "Almelio", "Cache", "Temp");
        /// <summary>
        /// Bytes per megabyte (1024 × 1024), used to turn file lengths into megabytes.
        /// </summary>
        private readonly int TO_MEGABYTES = 1048576;
        private TimerCallback _timerCallBack;
        /// <summary>
        /// Created at most once, inside the lock in CacheStart, and kept for the life of the
        /// service.
        /// </summary>
        public Timer timer;


        #region get and starter methods

        /// <summary>
        /// Constructors
        /// </summary>

        private static object syncRoot = new Object();
        /// <summary>
        /// This constructor only ensures the cache folder exists; it registers for no messages, so
        /// no caching or timer starts from it.
        /// </summary>
        public CacheService()
        {
            if (!Directory.Exists(AppCacheDirectory))
            {
                Directory.CreateDirectory(AppCacheDirectory);
            }
        }

        public CacheService(IApiClient apiClient)
        {
            if (!Directory.Exists(AppCacheDirectory))
            {
                Directory.CreateDirectory(AppCacheDirectory);
            }

            _apiClient = apiClient;
            // The callback is stored here so that CacheStart can hand it to the timer later.
            _timerCallBack = new TimerCallback(StartCleanCache);
            // Every matching message reruns the downloads, but the timer is only created the first
            // time.
            Messenger.Default.Register<PropertyChangedMessage<bool>>(this, (nm) =>
            {
                if (nm.PropertyName == "IsAuthorized" && nm.NewValue)
                {
                    _log.Debug("Starting caching themes & tracks entities");
                    CacheStart();
                }
            });

        }

        private void CacheStart()
        {


            MovieThumbCache();


            ThemeCache();

            // A zero due time makes the first tick fire right away. The period is whole hours from
            // settings, so a setting of 24 gives one tick a day.
            TimeSpan startTimeSpan = new System.TimeSpan(0, 0, 0);
            TimeSpan periodTimeSpan = new System.TimeSpan(Settings.Default.CleanCacheInterval, 0, 0);

            // CacheStart can be reached from the messenger and from the timer callback, so the
            // null check and the creation run under the static lock.
            lock (syncRoot)
            {
                if (timer == null)
                    timer = new System.Threading.Timer(_timerCallBack, null, startTimeSpan, periodTimeSpan);
            }
        }

        #endregion


        #region Caching Methods

        /// <summary>
        /// caches all the movies thumbnails
        /// </summary>
        private void MovieThumbCache()
        {
            // StartNew with an async lambda hands back its task once the lambda first awaits;
            // errors after that point stay inside the inner task and do not reach this catch.
            try
            {
                Task.Factory.StartNew(async () =>
                {
                    // Only the first page of at most 100 videos is fetched (see GetRequest), so
                    // any further movies get no thumbnails.
                    var videoResponse = await _apiClient.GetMyMovies(GetRequest());
                    var movies = new List<VideoItem>(videoResponse.items);

                    foreach (var item in movies)
                    {
                        // Each CacheFile call starts its own download task, so thumbnails are
                        // fetched concurrently, not one by one.
                        CacheFile(item.thumb_landscape, AppCacheDirectory);
                    }
                });
            }
            catch (Exception error)
            {
                _log.Info("exception: class CacheService, method MovieThumbCache-> " + error.Message);
            }
        }


        /// <summary>
        /// caches chosen movie
        /// </summary>
        /// <param name="movieUrl">the path to the movie</param>
        public void MovieCache(string movieUrl)
        {
            if (!Directory.Exists(MovieCacheDirectory))
            {
                Directory.CreateDirectory(MovieCacheDirectory);
            }

            Task.Factory.StartNew(async () =>
            {
                var url = new Uri(movieUrl);
                var localFilePath = Path.Combine(MovieCacheDirectory, url.Segments[url.Segments.Length - 1]);

                try
                {
                    // An existing file is treated as already cached, so nothing is downloaded
                    // again.
                    if (!File.Exists(localFilePath))
                    {
                        using (var client = new HttpClient())
                        {
                            byte[] data = await client.GetByteArrayAsync(movieUrl);
                            File.WriteAllBytes(localFilePath, data);
                        }
                    }
                }
                catch (Exception exception)
                {
                    _log.Info("exception: class CacheService, method MovieCache->" + exception.Message);
                }
            }
            );
        }

        /// <summary>
        /// downloads all the themes thumbnails
        /// </summary>
        private void ThemeCache()
        {
            try
            {
                Task.Factory.StartNew(async () =>
                {
                    var themes = await _apiClient.GetMovieTheme();
                    foreach (var item in themes)
                    {
                        // Each theme contributes its own thumbnail and then starts a separate
                        // fetch of that theme's tracks by id.
                        CacheFile(item.large_thumb, AppCacheDirectory);
                        TrackCache(item.id);
                    }
                }
                );
            }
            catch (Exception exception)
            {
                _log.Info("exception: class CacheService, method ThemeCache->" + exception.Message);
            }
        }

        private void TrackCache(string id)
        {

            try
            {
                Task.Factory.StartNew(async () =>
                {
                    var tracks = await _apiClient.GetTrackByTheme(id);
                    foreach (var item in tracks)
                    {
                        CacheFile(item.thumb, AppCacheDirectory);
                    }
                });
            }
            catch (Exception ex)
            {
                _log.Info("exception: Class CacheService, method TrackCache-> " + ex.Message);
            }
        }

        private MyVideosRequest GetRequest()
        {
            var req = new MyVideosRequest();
            req.device_code = DeviceInfoService.Instance.DevId;
            // The request asks for page "1" with 100 items, limited to videos in OK or PRCS
            // status, for this device's code.
            req.page = "1";
            req.sts = new VIDEO_STATUS[]
                                {
                                    VIDEO_STATUS.OK, 
                                    VIDEO_STATUS.PRCS
                                };
            req.sz = 100;
            return req;
        }

        /// <summary>
        /// Downloads bytes from a url and saves them as a file
        /// </summary>
        public void CacheFile(string url, string directoryName)
        {

            Task.Factory.StartNew(async () =>
            {

                try
                {
                    var theUrl = new Uri(url);
                    var localFilePath = Path.Combine(directoryName, theUrl.Segments[theUrl.Segments.Length - 2].TrimEnd('/') + theUrl.Segments[theUrl.Segments.Length - 1]);
                    if (!File.Exists(localFilePath))
                    {
                        using (var client = new HttpClient())
                        {
                            byte[] data = await client.GetByteArrayAsync(url);
                            File.WriteAllBytes(localFilePath, data);
                        }
                    }
                }
                catch (Exception exception)
                {
                    _log.Info("exception: class CacheService, method CachMethod->" + exception.Message);
                }
            });


        }

        #endregion


        #region Clean Cache

        /// <summary>
        /// Delete all cached files in the user's temp folder
        /// </summary>
        private void StartCleanCache(Object state)
        {
            //check if the cache wasn't cleaned within the configured number of days
            if ((DateTime.Now - Settings.Default.CleanCacheDay).TotalDays >=
                Settings.Default.NumberDaysFromLastCleanCache)
            {
                // This branch runs when the days since CleanCacheDay reach
                // NumberDaysFromLastCleanCache; a clean 8 days ago with a threshold of 7
                // qualifies. The thumbnails are deleted first and then CacheStart downloads them
                // again; the timer already exists, so no new timer is made. Only after that is the
                // clean date saved.
                Task.Run(async () =>
                {
                    await CleanCache().ContinueWith(_ =>
                    {
                        CacheStart();
                    });
                    Properties.Settings.Default.CleanCacheDay = DateTime.Now;
                    Properties.Settings.Default.Save();
                });
            }

            // Trimming the movie folder runs on every tick, whatever the day check above decided.
            Task.Run(async () =>
            {
                await CleanTempDictionaryInCache();

            });


        }

        /// <summary>
        /// Clean the cached files
        /// </summary>
        private async Task CleanCache()
        {
            await Task.Run(() =>
            {
                // GetFiles is not recursive, so only top-level thumbnail files are deleted and the
                // Temp folder keeps its movies.
                string[] files = Directory.GetFiles(AppCacheDirectory);

                foreach (string file in files)
                {
                    File.Delete(file);
                }
            });
        }


        /// <summary>
        /// deletes cached movies that are too old and heavy
        /// </summary>
        public async Task CleanTempDictionaryInCache()
        {
            await Task.Run(() =>
            {
                // The size comes back in truncated whole megabytes, so trimming starts only at 101
                // MB or more. A folder of 100.9 MB reads as 100 and is left alone.
                var mediaStorageSize = GetFolderSize(MovieCacheDirectory);

                if (mediaStorageSize > 100)
                {
                    string[] cachedMovies = Directory.GetFiles(MovieCacheDirectory);
                    DeleteOldestMovies(cachedMovies.ToList(), GetFolderSize(MovieCacheDirectory));
                }
            }
            );
        }

        /// <summary>
        /// Delete the cached temp files
        /// </summary>
        private void DeleteOldestMovies(List<string> cachedMovies, int totalSize)
        {
            // Entries are ordered newest access first, so the last index holds the least recently
            // accessed movie.
            var sortedMoviesByDateDescending = SortListOfMoviesFilesByDate(cachedMovies);

            int delete_index = sortedMoviesByDateDescending.Count() - 1;
            // This starting total is the truncated whole-megabyte figure; fractional file sizes
            // are then subtracted from it.
            double folder_size = GetFolderSize(MovieCacheDirectory);
            double file_size = 0;

            // The do-while deletes at least one file, then keeps deleting toward newer files until
            // the running total is 100 or less. For example, from 130 with oldest files of 20 and
            // 15 MB: 130 minus 20 is 110, still above 100, and minus 15 is 95, so it stops after
            // two deletes.
            do
            {
                var item = sortedMoviesByDateDescending.ElementAt(delete_index);
                var file = new FileInfo(item.Value);
                // Sizes are fractional megabytes: a 1.5 MB file counts as 1.5 and a 500 KB file as
                // about 0.49.
                file_size = (double)file.Length / TO_MEGABYTES;
                folder_size -= file_size;
                File.Delete(sortedMoviesByDateDescending.ElementAt(delete_index).Value);
                delete_index--;

            } while (folder_size > 100);
        }


        /// <summary>
        /// get the folder size in MB
        /// </summary>
        private int GetFolderSize(string folderName)
        {
            // The sum covers the top-level files of MovieCacheDirectory.
            string[] files = Directory.GetFiles(MovieCacheDirectory);

            UInt64 folderSize = 0;
            foreach (string name in files)
            {
                folderSize += (UInt64)new FileInfo(name).Length;
            }

            // Integer division truncates. For example, 157,286,400 bytes is exactly 150 MB, while
            // one byte less reads as 149.
            return (Int32)(folderSize / (UInt64)TO_MEGABYTES);
        }

        /// <summary>
        /// Sorts the list of movies by date
        /// </summary>
        private IEnumerable<KeyValuePair<DateTime, string>> SortListOfMoviesFilesByDate(IList<string> cachedMovies)
        {
            var moviesWithAccessTime = new List<KeyValuePair<DateTime, string>>();
            foreach (string cachedMovie in cachedMovies)
            {
                // Last-access time, not creation time, decides age, so a movie that was read
                // recently counts as fresh.
                DateTime accessTime = File.GetLastAccessTime(cachedMovie);

                moviesWithAccessTime.Add(new KeyValuePair<DateTime, string>(accessTime, cachedMovie));
            }
            // The query is deferred but reads only the in-memory list, so deleting files later
            // does not change the order ElementAt sees.
            return from entry in moviesWithAccessTime orderby entry.Key descending select entry;
        }

        #endregion

    }
}
