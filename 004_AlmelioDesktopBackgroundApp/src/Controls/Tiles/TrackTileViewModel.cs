using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// A track on the tracks page: Preview plays the track in the tile (PlayTrackEvent lets the
    /// page stop the one playing before), Select raises TrackSelectedEvent.
    /// </summary>
    public class TrackTileViewModel : ViewModelBase
    {
        private string _playingSource;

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
                if (PlayingSource != null)
                {
                    StopTrack();
                    return;
                }
                PlayingSource = Track.url;
                if (PlayTrackEvent != null)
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
            get { return DataFromCache.GetDataFromCache(Track.thumb); }
        }

        /// <summary>
        /// The track's address while it plays, null when stopped (the view's player is bound to it).
        /// </summary>
        public string PlayingSource
        {
            get { return _playingSource; }
            private set
            {
                _playingSource = value;
                RaisePropertyChanged(() => PlayingSource);
                RaisePropertyChanged(() => IsPlaying);
            }
        }

        public bool IsPlaying
        {
            get { return _playingSource != null; }
        }

        public void StopTrack()
        {
            PlayingSource = null;
        }
    }
}
