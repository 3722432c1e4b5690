/*
 * Declares the server operations the app uses: account settings, the theme and track library,
 * movies and albums, update checks, and the steps of a video session and its uploads. Query
 * methods return Tasks, while the session and upload steps are synchronous. Callers resolve the
 * implementation from SimpleIoc, as TracksViewModel does before awaiting GetTrackByTheme.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;

namespace Almelio.Desktop.BackgroundApp.WebApi
{
    /// <summary>
    /// The server calls the app makes; ApiClient registers itself as this in SimpleIoc.
    /// </summary>
    internal interface IApiClient
    {
        Task<UserSettings> GetUserSettings();
        Task<List<Theme>> GetMovieTheme();
        /// <summary>
        /// The theme id is passed as a string; TracksViewModel converts SessionContent.ThemeID with
        /// ToString before calling.
        /// </summary>
        Task<List<Track>> GetTrackByTheme(string themeId);
        Task<MyVideoResponse> GetMyMovies(MyVideosRequest req);
        Task<VideoStatus> CheckVideoStatus(long vsid);
        Task<VideoItem> GetMovie(string hash);
        Task<STATUS_VALUE> DeleteMovie(string hash);
        Task<IList<Album>> GetVideoAlbums();
        Task<STATUS_VALUE> CreateVideoAlbumForPC();
        STATUS_VALUE AddMovieToAlbum(string albumHash, string videoHash);
        string GetSessionId();
        IEnumerable<Genre> GetGenres();
        Task<UpdateData> CheckUpdate(string clientVersion = "", string lang = "");
        long StartVideoSession(bool isAuthomatic = false);
        STATUS_VALUE MakeVideoSession(long vsid);
        STATUS_VALUE CancelVideoSession(long vsid);
        UploadSourceResponse UploadSourceVideo(UploadSource src);
        UploadSourceResponse UploadAudioTrack(UploadSource src);
        STATUS_VALUE UploadChunk(Chunk chunk);
        STATUS_VALUE AddVideoMetadata(VideoMetadata meta);
    }
}
