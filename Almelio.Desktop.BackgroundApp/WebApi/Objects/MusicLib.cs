/*
 * Library data for themes, tracks and genres, plus the response wrappers that carry them. Each
 * Genre holds its own track array, so a genre can be a list item and a track container at once.
 * Reference properties stay null unless they are assigned.
 */
namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Theme
    {
        public string id { get; set; }
        public string title { get; set; }
        public string thumb { get; set; }
        public string large_thumb { get; set; }
        public string preview { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Track
    {
        public string id { get; set; }
        public string title { get; set; }
        public string artist { get; set; }
        public string thumb { get; set; }
        public string url { get; set; }
        public int duration { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Genre
    {
        public string id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// Holds an array despite the singular name.
        /// </summary>
        public Track[] track { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class ThemeResponse : Status
    {
        public Theme[] themes { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class TrackResponseByTheme : Status
    {
        /// <summary>
        /// Tracks sit one level deeper here: an array of theme entries, each with its own track
        /// array. Reaching the tracks of the first theme means reading theme[0].track, and either
        /// level may be null.
        /// </summary>
        public ThemeTracks[] theme { get; set; }

        public class ThemeTracks
        {
            public Track[] track { get; set; }
        }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class TrackResponseByGenre : Status
    {
        public Genre[] genre { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class Genres : Status
    {
        public Genre[] genres { get; set; }
    }
}
