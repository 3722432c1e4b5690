using System;
using System.IO;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    /// <summary>
    /// Looks up the files CacheService writes under %AppData%\Almelio\Cache: the local path when the
    /// file is cached, else the URL unchanged (so a movie that is not cached streams).
    /// </summary>
    public static class DataFromCache
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        private static string AppCacheDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Almelio", "Cache"); }
        }

        /// <summary>
        /// Thumbnails are named by the last two URL segments (CacheService.CacheFile).
        /// </summary>
        public static string GetDataFromCache(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Segments.Length < 2)
                return url;
            var localFilePath = Path.Combine(AppCacheDirectory, uri.Segments[uri.Segments.Length - 2].TrimEnd('/') + uri.Segments[uri.Segments.Length - 1]);
            return File.Exists(localFilePath) ? localFilePath : url;
        }

        /// <summary>
        /// Movies are named by the last URL segment in the Temp folder (CacheService.MovieCache).
        /// </summary>
        public static string GetMovieFromCache(string url)
        {
            var localFilePath = GetMoviePath(url);
            return localFilePath != null && File.Exists(localFilePath) ? localFilePath : url;
        }

        public static void DeleteMovieFromCache(string url)
        {
            var localFilePath = GetMoviePath(url);
            try
            {
                if (localFilePath != null && File.Exists(localFilePath))
                    File.Delete(localFilePath);
            }
            catch (Exception ex)
            {
                _log.Info("exception: class DataFromCache, method DeleteMovieFromCache->" + ex.Message);
            }
        }

        private static string GetMoviePath(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return null;
            return Path.Combine(AppCacheDirectory, "Temp", uri.Segments[uri.Segments.Length - 1]);
        }
    }
}
