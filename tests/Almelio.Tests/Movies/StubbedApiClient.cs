using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;

namespace Almelio.Tests.Movies
{
    /// <summary>
    /// Hands every call to the inner client, except GetMyMovies and CheckVideoStatus when Mine and
    /// Status are given; keeps the page of each GetMyMovies request, in order.
    /// </summary>
    internal class StubbedApiClient : IApiClient
    {
        private readonly IApiClient _inner;
        public readonly ConcurrentQueue<string> Pages = new ConcurrentQueue<string>();
        public Func<MyVideosRequest, Task<MyVideoResponse>> Mine;
        public Func<long, Task<VideoStatus>> Status;

        public StubbedApiClient(IApiClient inner) { _inner = inner; }

        public Task<MyVideoResponse> GetMyMovies(MyVideosRequest req)
        {
            Pages.Enqueue(req.page);
            return Mine != null ? Mine(req) : _inner.GetMyMovies(req);
        }

        public Task<VideoStatus> CheckVideoStatus(long vsid) { return Status != null ? Status(vsid) : _inner.CheckVideoStatus(vsid); }
        public Task<UserSettings> GetUserSettings() { return _inner.GetUserSettings(); }
        public Task<List<Theme>> GetMovieTheme() { return _inner.GetMovieTheme(); }
        public Task<List<Track>> GetTrackByTheme(string themeId) { return _inner.GetTrackByTheme(themeId); }
        public Task<VideoItem> GetMovie(string hash) { return _inner.GetMovie(hash); }
        public Task<STATUS_VALUE> DeleteMovie(string hash) { return _inner.DeleteMovie(hash); }
        public Task<IList<Album>> GetVideoAlbums() { return _inner.GetVideoAlbums(); }
        public Task<STATUS_VALUE> CreateVideoAlbumForPC() { return _inner.CreateVideoAlbumForPC(); }
        public STATUS_VALUE AddMovieToAlbum(string albumHash, string videoHash) { return _inner.AddMovieToAlbum(albumHash, videoHash); }
        public string GetSessionId() { return _inner.GetSessionId(); }
        public IEnumerable<Genre> GetGenres() { return _inner.GetGenres(); }
        public Task<UpdateData> CheckUpdate(string clientVersion = "", string lang = "") { return _inner.CheckUpdate(clientVersion, lang); }
        public long StartVideoSession(bool isAuthomatic = false) { return _inner.StartVideoSession(isAuthomatic); }
        public STATUS_VALUE MakeVideoSession(long vsid) { return _inner.MakeVideoSession(vsid); }
        public STATUS_VALUE CancelVideoSession(long vsid) { return _inner.CancelVideoSession(vsid); }
        public UploadSourceResponse UploadSourceVideo(UploadSource src) { return _inner.UploadSourceVideo(src); }
        public UploadSourceResponse UploadAudioTrack(UploadSource src) { return _inner.UploadAudioTrack(src); }
        public STATUS_VALUE UploadChunk(Chunk chnk) { return _inner.UploadChunk(chnk); }
        public STATUS_VALUE AddVideoMetadata(VideoMetadata meta) { return _inner.AddVideoMetadata(meta); }
    }
}
