/*
 * Two event-argument types that carry a movie's server fields. MovieEventArgs holds identity,
 * date, name, status, thumbnail and URL strings. MovieInProcessEventArgs holds only identity,
 * date, name and status. Setters are private, so values are fixed by the constructor.
 */
using System;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Newtonsoft.Json;

namespace Almelio.Desktop.BackgroundApp.Providers
{
    /// <summary>
    /// Full movie record, including the three thumbnail variants and the movie URL.
    /// </summary>
    public class MovieEventArgs : EventArgs
    {
        public string movieHash { get; private set; }
        public string movieVsid { get; private set; }
        public string movieDate { get; private set; }
        public string movieName { get; private set; }
        public VIDEO_STATUS movieStatus { get; private set; }
        public string movieThumb { get; private set; }
        public string movieThumbPortrait { get; private set; }
        public string movieThumbLandscape { get; private set; }
        public string movieUrl { get; private set; }

        /// <summary>
        /// Each parameter is stored unchanged into the property of the same name; nulls are
        /// accepted as given.
        /// </summary>
        public MovieEventArgs(
            string movieHash,
            string movieVsid,
            string movieDate,
            string movieName,
            VIDEO_STATUS movieStatus,
            string movieThumb,
            string movieThumbPortrait,
            string movieThumbLandscape,
            string movieUrl)
        {
            this.movieHash = movieHash;
            this.movieVsid = movieVsid;
            this.movieDate = movieDate;
            this.movieName = movieName;
            this.movieStatus = movieStatus;
            this.movieThumb = movieThumb;
            this.movieThumbPortrait = movieThumbPortrait;
            this.movieThumbLandscape = movieThumbLandscape;
            this.movieUrl = movieUrl;
        }
    }

    /// <summary>
    /// Reduced record with no hash, thumbnails or URL.
    /// </summary>
    public class MovieInProcessEventArgs : EventArgs
    {
        public string movieVsid { get; private set; }
        public string movieDate { get; private set; }
        public string movieName { get; private set; }
        public VIDEO_STATUS movieStatus { get; private set; }

        /// <summary>
        /// Stores the four values as passed, with no checks.
        /// </summary>
        public MovieInProcessEventArgs(
            string movieVsid,
            string movieDate,
            string movieName,
            VIDEO_STATUS movieStatus)
        {
            this.movieVsid = movieVsid;
            this.movieDate = movieDate;
            this.movieName = movieName;
            this.movieStatus = movieStatus;
        }
    }
}
