using GalaSoft.MvvmLight;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    /// <summary>
    /// A tile that plays a preview of its item in itself (a theme's video, a track): the view's player is bound
    /// to PlayingSource, which is null while nothing plays.
    /// </summary>
    public abstract class PreviewTileViewModel : ViewModelBase
    {
        private string _playingSource;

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

        /// <summary>
        /// Stops the preview when it plays, else starts it; true when it started.
        /// </summary>
        protected bool TogglePreview(string source)
        {
            PlayingSource = IsPlaying ? null : source;
            return IsPlaying;
        }

        protected void StopPreview()
        {
            PlayingSource = null;
        }
    }
}
