/*
 * Request fields for listing the user's videos, plus the item type that list replies contain. The
 * members are public fields named after the wire keys.
 */
namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    internal class MyVideosRequest : Status
    {
        public long sz;
        public string page;
        /// <summary>
        /// Several status values can be sent at once, unlike the single status each VideoItem
        /// carries.
        /// </summary>
        public VIDEO_STATUS[] sts;
        public string device_code;
        /// <summary>
        /// Sent as a string, not a bool, so whatever the caller sets is passed through as text.
        /// </summary>
        public string with_drafts;
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    public class VideoItem
    {
        /// <summary>
        /// Carries the same members as MySingleMovieResponse, except that status replaces portrait.
        /// It has no Status base class.
        /// </summary>
        public string vsid { get; set; }
        public string hash { get; set; }
        public string title { get; set; }
        public string thumb { get; set; }
        public string thumb_portrait { get; set; }
        public string thumb_landscape { get; set; }
        public string url { get; set; }
        public string date { get; set; }
        public VIDEO_STATUS status { get; set; }
        public string color { get; set; }
        public int views { get; set; }
        public string rate { get; set; }
    }
}
