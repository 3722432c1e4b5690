/*
 * Holds the track tile view model: the track's title, artist and cached thumbnail, and two
 * commands built once in the constructor. Play raises PlayTrackEvent with the track url only when
 * TogglePreview returns true. Select stops the preview and raises TrackSelectedEvent with empty
 * args, so listeners read the chosen track from the sender's Track property.
 */
using System;
using GalaSoft.MvvmLight.Command;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// A track on the tracks page: Preview plays the track in the tile (PlayTrackEvent lets the
    /// page stop the one playing before), Select raises TrackSelectedEvent.
    /// </summary>
    public class TrackTileViewModel : PreviewTileViewModel
    {
        public event EventHandler TrackSelectedEvent;
        public event EventHandler<string> PlayTrackEvent;

        public RelayCommand PlayTrack { get; private set; }
        public RelayCommand SelectTrack { get; private set; }

        public Track Track { get; private set; }

        public TrackTileViewModel(Track track)
        {
            Track = track;
            PlayTrack = new RelayCommand(() =>
            {
                if (TogglePreview(Track.url) && PlayTrackEvent != null)
                    PlayTrackEvent(this, Track.url);
            });
            SelectTrack = new RelayCommand(() =>
            {
                StopTrack();
                if (TrackSelectedEvent != null)
                    TrackSelectedEvent(this, EventArgs.Empty);
            });
        }

        public string TrackName
        {
            get { return Track.title; }
        }

        public string TrackAuthor
        {
            get { return Track.artist; }
        }

        public string Thumbnail
        {
            // Resolved through DataFromCache on every read.
            get { return DataFromCache.GetDataFromCache(Track.thumb); }
        }

        public void StopTrack()
        {
            StopPreview();
        }
    }
}
