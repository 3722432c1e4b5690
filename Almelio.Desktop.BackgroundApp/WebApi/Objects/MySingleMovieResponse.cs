/*
 * Holds the server's reply for one video. The lowercase members mirror the JSON keys, and the
 * status fields come from the Status base class.
 */
namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "UnassignedGetOnlyAutoProperty")]
    internal class MySingleMovieResponse : Status
    {
        public string vsid { get; set; }
        public string hash { get; set; }
        public string title { get; set; }
        public string thumb { get; set; }
        public string thumb_portrait { get; set; }
        public string thumb_landscape { get; set; }
        public string url { get; set; }
        /// <summary>
        /// The date is kept as the raw string from the reply and is not parsed into a DateTime.
        /// </summary>
        public string date { get; set; }
        public string color { get; set; }

        public int views { get; set; }
        /// <summary>
        /// The rate is a string, unlike views and portrait, which are numbers.
        /// </summary>
        public string rate { get; set; }
        public int portrait { get; set; }
    }
}
