using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Model
{
    class MovieModel
    {
        /// <summary>
        /// Instance of data channel tp communivate with server api
        /// </summary>
        private IApiClient _api;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public MovieModel()
        {
            // The API client is resolved from the MVVM Light container once per model instance.
            _api = SimpleIoc.Default.GetInstance<IApiClient>();
        }
        /// <summary>
        /// Request from server my movies list
        /// </summary>
        /// <param name="pageNumber">Pagin number to request videos list</param>
        public async Task<MyVideoResponse> GetMyMovies(int pageNumber)
        {
            _log.Debug("begin get my movies method in contract");
            return await _api.GetMyMovies(GetRequest(pageNumber));
        }

        /// <summary>
        /// Create request object, filled fro my movies command
        /// </summary>
        /// <param name="pageNumber">Number of the page to request next pagein</param>
        private MyVideosRequest GetRequest(int pageNumber)
        {
            // Each page asks for up to 10 of this device's movies in the VRERD or PRCS status. The
            // page number is sent as text, so 3 becomes "3".
            return new MyVideosRequest()
            {
                device_code = SingletonBase<DeviceInfoService>.Instance.DevId,
                page = pageNumber.ToString(),
                sts = new[] { VIDEO_STATUS.VRERD, VIDEO_STATUS.PRCS },
                sz = 10
            };
        }
        
        /// <summary>
        /// Get single movie by hash
        /// </summary>
        public async Task<VideoItem> GetMyMovie(string hash)
        {
            _log.Debug("Getting single movie");
            return await _api.GetMovie(hash);
        }

        public async void AddVideoToAlbum(string videoHash)
        {
           
            try
            {
                // The album titled exactly "PC" is matched case-sensitively. If it is missing, it
                // is created and the list is read again to get its hash.
                var albums = await _api.GetVideoAlbums() as List<Album>;
                var album = albums.Where(a => a.title.Equals("PC")).FirstOrDefault();
                if (album == null)
                {
                    await _api.CreateVideoAlbumForPC();
                    albums = await _api.GetVideoAlbums() as List<Album>;
                    album = albums.Where(a => a.title.Equals("PC")).FirstOrDefault();
                }
                _api.AddMovieToAlbum(album.hash, videoHash);
            }
            catch (Exception ex)
            {
                // A failure in lookup, creation or adding is logged at Info level and not
                // rethrown.
                _log.Info("exception in MovieContract, method AddVideoToAlbum {0}", ex.Message);
            }

           

        }

        /// <summary>
        /// Request delete movie from cloud
        /// </summary>
        /// <param name="hash">Hash of the movie to remove</param>
        /// <returns>Operation result</returns>
        public bool DeleteMovie(string hash)
        {
            // False is returned when the delete call throws; the exception is logged instead of
            // rethrown.
            try
            {
                _api.DeleteMovie(hash);
                return true;
            } catch (Exception e)
            {
                _log.Error("delete movie request is failed {0}", e.Message);
                return false;   
            }
        }
    }
}
