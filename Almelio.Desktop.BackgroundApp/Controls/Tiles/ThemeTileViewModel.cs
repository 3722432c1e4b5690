/*
 * Holds the theme tile view model and the args that carry a chosen theme's id, title and large
 * thumbnail. Both commands are built once in the constructor. Play calls the base TogglePreview
 * and raises PlayThemeEvent only when it returns true. Select stops the preview before telling
 * listeners which theme was chosen.
 */
using System;
using GalaSoft.MvvmLight.Command;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.ReportingSystem;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    public class ThemeSelectedEventArgs : EventArgs
    {
        public string themeId { get; set; }
        public string themeName { get; set; }
        public string themeThumbnail { get; set; }
    }

    /// <summary>
    /// A theme on the themes page: Preview plays the theme's video in the tile (PlayThemeEvent lets
    /// the page stop the one playing before), Select raises ThemeSelectedEvent.
    /// </summary>
    public class ThemeTileViewModel : PreviewTileViewModel
    {
        private readonly Theme _theme;

        public event EventHandler<ThemeSelectedEventArgs> ThemeSelectedEvent;
        public event EventHandler<string> PlayThemeEvent;

        public RelayCommand PlayTheme { get; private set; }
        public RelayCommand SelectTheme { get; private set; }

        public CreateFlow? CreateFlow { get; set; }

        public ThemeTileViewModel(Theme theme)
        {
            _theme = theme;
            PlayTheme = new RelayCommand(() =>
            {
                // PlayThemeEvent is raised only when TogglePreview returns true, and then with the
                // theme's preview value.
                if (TogglePreview(_theme.preview) && PlayThemeEvent != null)
                    PlayThemeEvent(this, _theme.preview);
            });
            SelectTheme = new RelayCommand(() =>
            {
                // Playback stops first, so the tile is no longer previewing when listeners react
                // to the selection.
                StopTheme();
                if (ThemeSelectedEvent != null)
                    ThemeSelectedEvent(this, new ThemeSelectedEventArgs { themeId = _theme.id, themeName = _theme.title, themeThumbnail = _theme.large_thumb });
            });
        }

        public string ThemeName
        {
            get { return _theme.title; }
        }

        public string Thumbnail
        {
            // Resolved through DataFromCache on every read.
            get { return DataFromCache.GetDataFromCache(_theme.large_thumb); }
        }

        public void StopTheme()
        {
            StopPreview();
        }
    }
}
