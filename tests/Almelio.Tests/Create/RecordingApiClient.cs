/*
 * Forwards every IApiClient call to the wrapped client, so the create-flow tests can inspect
 * uploads and replace some answers. Only UploadChunk, GetMyMovies and CheckVideoStatus add
 * behaviour; the rest pass through unchanged. The public members are written from the upload
 * pipeline's threads and read from the test's thread, hence the concurrent collections and the
 * volatile flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;

namespace Almelio.Tests.Create
{
    /// <summary>
    /// Hands every call to the real ApiClient and counts the bytes of the chunks sent per upload hash;
    /// with WrongHash set, chunks name an upload the server does not know, so the server refuses them.
    /// GetMyMovies and CheckVideoStatus answer through Mine and Status when they are given; the page of
    /// each GetMyMovies request is kept, in order.
    /// </summary>
    internal class RecordingApiClient : IApiClient
    {
        private readonly IApiClient _inner;
        /// <summary>
        /// Sum of FILE lengths per hash, counted only for chunks the server answered OK.
        /// </summary>
        public readonly ConcurrentDictionary<string, long> ChunkBytes = new ConcurrentDictionary<string, long>();
        /// <summary>
        /// The file_size carried by chunk 0 of each hash, compared in the tests with the stored
        /// file's length.
        /// </summary>
        public readonly ConcurrentDictionary<string, long> DeclaredSize = new ConcurrentDictionary<string, long>();
        public volatile bool WrongHash;
        public readonly ConcurrentQueue<string> Pages = new ConcurrentQueue<string>();
        /// <summary>
        /// Mine and Status replace the answers when set; when null, the calls go to the wrapped
        /// client.
        /// </summary>
        public Func<MyVideosRequest, Task<MyVideoResponse>> Mine;
        public Func<long, Task<VideoStatus>> Status;

        public RecordingApiClient(IApiClient inner) { _inner = inner; }

        public STATUS_VALUE UploadChunk(Chunk chnk)
        {
            // The hash is overwritten on the chunk object itself before forwarding, so the
            // counters below would use the new hash too.
            if (WrongHash)
                chnk.hash = "unknown";
            var result = _inner.UploadChunk(chnk);
            if (result == STATUS_VALUE.OK)
            {
                // The first accepted chunk for a hash starts the sum at its own length and later
                // ones add to it; chunks of 4096 and 1000 bytes leave 5096.
                ChunkBytes.AddOrUpdate(chnk.hash, chnk.FILE.LongLength, (k, v) => v + chnk.FILE.LongLength);
                if (chnk.chunk_index == 0)
                    DeclaredSize[chnk.hash] = chnk.file_size;
            }
            return result;
        }

        public Task<UserSettings> GetUserSettings() { return _inner.GetUserSettings(); }
        public Task<List<Theme>> GetMovieTheme() { return _inner.GetMovieTheme(); }
        public Task<List<Track>> GetTrackByTheme(string themeId) { return _inner.GetTrackByTheme(themeId); }
        public Task<MyVideoResponse> GetMyMovies(MyVideosRequest req)
        {
            // The requested page is queued before the call, also when Mine answers instead of the
            // wrapped client.
            Pages.Enqueue(req.page);
            return Mine != null ? Mine(req) : _inner.GetMyMovies(req);
        }

        public Task<VideoStatus> CheckVideoStatus(long vsid) { return Status != null ? Status(vsid) : _inner.CheckVideoStatus(vsid); }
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
        public STATUS_VALUE AddVideoMetadata(VideoMetadata meta) { return _inner.AddVideoMetadata(meta); }
    }
}
