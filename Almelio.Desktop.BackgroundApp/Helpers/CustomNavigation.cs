using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.Media.Database;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    public enum PageName
    {
        Events,
        MyMovies,
        Footage,
        Themes,
        Tracks,
        Summary
    }

    /// <summary>
    /// A theme chosen on the themes page, kept so Summary can restore it.
    /// </summary>
    public class ThemePage
    {
        public ThemePage(int id, string name, string thumb)
        {
            ThemeId = id;
            ThemeName = name;
            ThemeThumbnail = thumb;
        }

        public int ThemeId { get; private set; }
        public string ThemeName { get; private set; }
        public string ThemeThumbnail { get; private set; }
    }

    /// <summary>
    /// A track chosen on the tracks page, kept so Summary can restore it.
    /// </summary>
    public class TrackPage
    {
        public int TrackId { get; set; }
        public string TrackAuthor { get; set; }
        public string TrackName { get; set; }
        public string TrackThumbnail { get; set; }
        public string TrackAudioSource { get; set; }
    }

    /// <summary>
    /// The footage chosen when the footage page was left. The lists are copied, so later changes
    /// to the session's lists leave the snapshot as it was.
    /// </summary>
    public class SessionPhotoVideoItems
    {
        public SessionPhotoVideoItems(IList<IImageObject> photos, IList<IVideoObject> videos, IList<IMediaObjectBase> unselected)
        {
            SessionPhotos = new List<IImageObject>(photos);
            SessionVideos = new List<IVideoObject>(videos);
            SessionUnselected = new List<IMediaObjectBase>(unselected);
        }

        public IList<IImageObject> SessionPhotos { get; private set; }
        public IList<IVideoObject> SessionVideos { get; private set; }
        public IList<IMediaObjectBase> SessionUnselected { get; private set; }
    }

    /// <summary>
    /// The create flow's journal: each page puts its name on the list when it opens the next one,
    /// and Back takes the last name off and rebuilds that page from the session content.
    /// </summary>
    class CustomNavigation
    {
        private static readonly CustomNavigation instance = new CustomNavigation();
        private readonly List<PageName> _pages = new List<PageName>();

        // The page Back opens for each journal entry (Events has none: the caller shows the events list).
        private static readonly Dictionary<PageName, Func<SessionContent, ViewModelBase>> Pages = new Dictionary<PageName, Func<SessionContent, ViewModelBase>>
        {
            { PageName.MyMovies, content => ViewModelLocator.MyMovies },
            { PageName.Footage, content => new SelectFootageViewModel(content) },
            { PageName.Themes, content => new MoviesThemesViewModel(content) },
            { PageName.Tracks, content => new TracksViewModel(TrackFilter.theme, content) },
            { PageName.Summary, content => new SummaryViewModel(content) }
        };

        public static CustomNavigation Instance
        {
            get { return instance; }
        }

        public List<ThemePage> ThemesJournal { get; private set; }
        public List<TrackPage> TracksJournal { get; private set; }
        public IList<SessionPhotoVideoItems> SessionPhotosVideos { get; private set; }

        private CustomNavigation()
        {
            ThemesJournal = new List<ThemePage>();
            TracksJournal = new List<TrackPage>();
            SessionPhotosVideos = new List<SessionPhotoVideoItems>();
        }

        public void UpdateNavList(PageName page)
        {
            lock (_pages)
                _pages.Add(page);
        }

        /// <summary>
        /// Events when the journal is empty.
        /// </summary>
        public PageName GetLastPage()
        {
            lock (_pages)
                return _pages.Count > 0 ? _pages.Last() : PageName.Events;
        }

        /// <summary>
        /// Summary calls this when it opens: a Summary entry left by "change footage" or "change
        /// theme" is taken off, so Back from Summary goes to the page before it.
        /// </summary>
        public void RemoveLastPage()
        {
            lock (_pages)
                if (_pages.Count > 0 && _pages.Last() == PageName.Summary)
                    _pages.RemoveAt(_pages.Count - 1);
        }

        public void RemoveLastTheme()
        {
            if (ThemesJournal.Count > 0)
                ThemesJournal.RemoveAt(ThemesJournal.Count - 1);
        }

        public void RemoveLastTrack()
        {
            if (TracksJournal.Count > 0)
                TracksJournal.RemoveAt(TracksJournal.Count - 1);
        }

        public void ClearNavList()
        {
            lock (_pages)
                _pages.Clear();
            ThemesJournal.Clear();
            TracksJournal.Clear();
            SessionPhotosVideos.Clear();
        }

        /// <summary>
        /// Takes the last page off the journal and returns its view model for the given content;
        /// null for Events or an empty journal (the caller shows the events list).
        /// </summary>
        public ViewModelBase RedirectToBack(SessionContent content)
        {
            PageName page;
            lock (_pages)
            {
                if (_pages.Count == 0)
                    return null;
                page = _pages.Last();
                _pages.RemoveAt(_pages.Count - 1);
            }
            Func<SessionContent, ViewModelBase> create;
            return Pages.TryGetValue(page, out create) ? create(content) : null;
        }
    }
}
