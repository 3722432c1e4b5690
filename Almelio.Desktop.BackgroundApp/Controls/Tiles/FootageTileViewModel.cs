/*
 * Wraps a media object as a bindable tile. A new tile starts selected, visible and valid, and uses
 * the source path as its thumbnail. A video also supplies its duration. Each setter raises a
 * change notification. CurrentTileVM refers back to the tile itself.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.Media;
using Almelio.Desktop.Media.Database;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    public class FootageTileViewModel : ViewModelBase
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        public RelayCommand ChangeItemSelectionState { get; set; }
        public IMediaObjectBase MediaObject;
        private const int THUMBNAIL_SIDE = 184;
        private FootageTileViewModel _currentTileVM;

        private string _thumbnail;
        private uint _duration;
        private bool _isSelected;
        private bool _isVisible;
        private const int CONVERT_TO_SECONDS_VALUE = 10000000;

        public FootageTileViewModel(IMediaObjectBase mediaObject)
            : base()
        {
           
            MediaObject = mediaObject;
            IsSelected = true;
            IsVisible = true;
            IsValid = true;
            // The command flips IsSelected, and the setter also refreshes IsNotSelected.
            ChangeItemSelectionState = new RelayCommand(() => IsSelected = !IsSelected);
            // The thumbnail is the media object's source path string itself, not a generated
            // image.
            Thumbnail = mediaObject.SrcPath;
            if (mediaObject is IVideoObject)
            {
                double result;
                // The video duration is tested by parsing its string form as a double. If parsing
                // fails, the tile is marked invalid and deselected.
                if(Double.TryParse((mediaObject as IVideoObject).Duration.ToString(), out result))

                Duration += (mediaObject as IVideoObject).Duration;
                else
                {
                    // This keeps Duration at 0 but still raises its change notification.
                    Duration = Duration;
                    IsValid = false;
                    IsSelected = false;
                }
            }

            // Bindings to CurrentTileVM on a fresh tile resolve to the tile itself.
            CurrentTileVM = this;
        }

        public FootageTileViewModel CurrentTileVM
        {
            get
            {
                return _currentTileVM;
            }
            set
            {
                _currentTileVM = value;
                RaisePropertyChanged(() => CurrentTileVM);
            }
        }

        public string Thumbnail
        {
            get
            {
                return _thumbnail;
            }
            set
            {
                _thumbnail = value;
                RaisePropertyChanged(() => Thumbnail);
            }
        }

        public uint Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                RaisePropertyChanged(() => Duration);
            }
        }

        public bool IsVideo
        {
            get
            {
                return MediaObject is IVideoObject;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                // IsNotSelected has no backing field, so its notification must be raised here
                // whenever IsSelected changes.
                RaisePropertyChanged(() => IsNotSelected);
            }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public bool IsNotSelected
        {
            get
            {
                return !_isSelected;
            }
        }

        /// <summary>
        /// IsValid raises no notification, so bindings see only the value set during construction.
        /// </summary>
        public bool IsValid { get; set; }
    }
}
