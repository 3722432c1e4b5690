using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.Media;
using Almelio.Desktop.Media.Database;
using Almelio.Desktop.Media.Transcoding;
using GalaSoft.MvvmLight.Ioc;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Drawing;

namespace Almelio.Desktop.BackgroundApp.Processing
{
	class SessionDirector: ISessionDirector
	{
		private readonly Logger _log = LogManager.GetCurrentClassLogger();
		private IApiClient _apiClient;
		private SessionContent _sessionData;
		private long INPROGRESS_POLLING_INTERVAL = 60 * 1000;
        readonly BufferBlock<UploadItem> _uploadQueue = new BufferBlock<UploadItem>(new DataflowBlockOptions { BoundedCapacity = 5 });
        readonly IDictionary<IMediaObjectBase, MediaItemProgress> _progressAggregator = new ConcurrentDictionary<IMediaObjectBase, MediaItemProgress>();
		System.Threading.Timer _progressTimer = null;

		private static int MAX_SIMULTANEOUS_SESSIONS = 1;
		static Semaphore ProcessingSlotsSync = new Semaphore(MAX_SIMULTANEOUS_SESSIONS, MAX_SIMULTANEOUS_SESSIONS);

		VideoSession _videoSession;
		public double SessionProgress { get { return _progressAggregator.Values.Count > 0 ? _progressAggregator.Values.Select(x => x.Overall()).Average() : 0; } }
		public long VsId { get { return _videoSession.Vsid; } }

		public SessionDirector(IApiClient apiClient, SessionContent sessionData)
		{
			_apiClient = apiClient;
			_sessionData = sessionData;

			_videoSession = new VideoSession { Vsid = _apiClient.StartVideoSession(sessionData.IsAuthomatic), };
			_log.Info("Media session created: {0} vsid", _videoSession);
		}

		async Task<int> Prepare()
		{
            // Process Videos
            using (var trancodingSync = new AutoResetEvent(false))
            {
                using (IEnumerator<IVideoObject> videoSrcChecker = this._sessionData.videoSrcPath.GetEnumerator())
                {
                    while (videoSrcChecker.MoveNext())
                    {
                        IVideoObject videoSrc = videoSrcChecker.Current;
                        EncodeProgressHandler transcodingProgressHandler = null;

                        if (File.Exists(videoSrc.SrcPath))
                        {
                            this._log.Info("Processing video {0}", videoSrc);

                            try
                            {
                                DeviceConfiguration.TranscodingProfile.Transcoding transcodingSettings = Settings.Default.HighQuality ? DeviceInfoService.Instance.DeviceConfig.transcoding.ffmpeg_high : DeviceInfoService.Instance.DeviceConfig.transcoding.ffmpeg_fast;
                                
                                var videoFormat = new VideoFormat("34363248-0000-0010-8000-00aa00389b71"); // h264
#if !TEST
                                if (Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2)))
                                {// workaround for Win8 MediaSession->RotationEnable
                                    MediaDetector detector = new MediaDetector();
                                    detector.OpenFile(videoSrc.SrcPath);

                                    MediaDetector.FormatInfo formatInfo;
                                    detector.GetVideoFormat(out formatInfo);
                                    detector = null;

                                    videoFormat.FrameSize = formatInfo.rotation == 0 ? new PackedSize((UInt32)transcodingSettings.width, (UInt32)transcodingSettings.height) : new PackedSize((UInt32)transcodingSettings.height, (UInt32)transcodingSettings.width);
                                }
                                else
#endif // !TEST
                                {
                                    // CAUTION: Strange behaviour - tries to transcode as 16:9 only!!!
                                    videoFormat.FrameSize = videoSrc.FrameWidth > videoSrc.FrameHeight ? new PackedSize((UInt32)transcodingSettings.width, (UInt32)transcodingSettings.height) : new PackedSize((UInt32)transcodingSettings.height, (UInt32)transcodingSettings.width);
                                }

                                videoFormat.AvgBitRate = (UInt32)transcodingSettings.bitrate;
                                videoFormat.Mpeg2_Level = (UInt32)transcodingSettings.MF_MT_MPEG2_LEVEL;
                                videoFormat.Mpeg2_Profile = (UInt32)transcodingSettings.MF_MT_MPEG2_PROFILE;
                                _log.Debug("Prepared video profile : {0}", videoFormat.ToString());

                                var audioFormat = new AudioFormat("00001610-0000-0010-8000-00aa00389b71"); // PCM_AUDIO->AAC
                                audioFormat.NumOfChannels = 2;

                                VideoEncoder videoEncoder = new VideoEncoder();

                                string tmpFilename = Path.GetTempFileName();
                                UploadItem uploadItem = new UploadItem { Source = videoSrc, IsPhoto = false };

                                videoEncoder.EncodeCompleted += delegate(string resName)
                                {
                                    _log.Info("{0} transcoding completed", resName);
                                    uploadItem.TempFileName = resName;
                                    _progressAggregator[videoSrc].SetPreparationCompleted(); trancodingSync.Set();
                                    _log.Info("Released...");
                                };

                                videoEncoder.EncodeError += delegate(Exception ex)
                                {
                                    _log.Error(string.Format("{0} transcoding failed", videoSrc), ex);
                                    this.OnReportError(null, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.RECOVERY, ex.Message)); // Only warning, not critical (not prevent from future processing)
                                    uploadItem.TempFileName = videoSrc.SrcPath;	// No source path replacement, just return it back
                                    _progressAggregator[videoSrc].SetPreparationCompleted();
                                    trancodingSync.Set();
                                };

                                if (transcodingProgressHandler == null)
                                    transcodingProgressHandler = new EncodeProgressHandler(delegate(double progress) { _progressAggregator[videoSrc].PreparationProgress = progress; });
                                videoEncoder.EncodeProgress += transcodingProgressHandler;

                                // Encode non-blocking!
                                videoEncoder.Encode(videoSrc.SrcPath, tmpFilename, audioFormat, videoFormat);
                                trancodingSync.WaitOne();

                                await this._uploadQueue.SendAsync(uploadItem);
                            }
                            catch (Exception e)
                            {
                                this._log.Error("Video processing critical exception: ", e);

                                // Cleared, not set: the next video's wait is for its own encoder.
                                this._progressAggregator[videoSrc].SetPreparationCompleted(); trancodingSync.Reset();
                            }
                        }
                    }
                }
            }

            // Process Images
            using (IEnumerator<IImageObject> imgSrcChecker = this._sessionData.photoSrcPath.GetEnumerator())
            {
                while (imgSrcChecker.MoveNext())
                {
                    var imgSrc = imgSrcChecker.Current;
                    if (File.Exists(imgSrc.SrcPath))
                    {
                        this._log.Info("Processing image {0}", imgSrc);

                        try
                        {
                            using (var imgFileStream = new FileStream(imgSrc.SrcPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            using (var photo = Image.FromStream(imgFileStream))
                            {
                                var photoFormat = photo.RawFormat;          // Before the turn, after which it has no encoder
                                photo.RotateFlip(imgSrc.Meta.Rotation);     // Rotate according metadata
                                int maxPhotoSize = UserInfoService.Instance.UserSettings.general.transcoding.photo.max_dimension;
                                string resPath = Path.GetTempFileName();
								if (photo.Width > maxPhotoSize || photo.Height > maxPhotoSize)
                                {
                                    _log.Debug("Need resize {0}x{1} exceeds the limit of {2}", photo.Width, photo.Height, maxPhotoSize);

                                    var origWidth = photo.Width;
                                    var origHeight = photo.Height;
                                    float dimensionScale = origWidth > origHeight ? (float)maxPhotoSize / (float)origWidth : (float)maxPhotoSize / (float)origHeight;

                                    var resWidth = (int)(origWidth * dimensionScale);
                                    var resHeight = (int)(origHeight * dimensionScale);

									_log.Debug("New image size: {0}x{1}", resWidth, resHeight);

                                    using (Image resImage = new Bitmap(resWidth, resHeight))
                                    {
                                        using(var graphics = Graphics.FromImage(resImage))
                                        {
                                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                            graphics.DrawImage(photo, 0, 0, resWidth, resHeight);
                                        }
                                        resImage.Save(resPath, photoFormat);
                                    }
                                }
                                else
                                {
                                    photo.Save(resPath, photoFormat);
                                }

                                await this._uploadQueue.SendAsync(new UploadItem { Source = imgSrc, TempFileName = resPath, IsPhoto = true });
                                _progressAggregator[imgSrc].SetPreparationCompleted();
                            }
                        }
                        catch (Exception x)
                        {
                            this._log.Error("Image processing critical exception", x);
                            this._progressAggregator[imgSrc].SetPreparationCompleted();
                            // TEMPORARILY DECISION: DO NOT INTEPRUPT PROCESSIN on Image preparation error
                        }
                    }
                } // end of while(images enumeration)
            }

			_uploadQueue.Complete();
			return 1;
		}

		void ProgressReport(object state)
		{
			_log.Debug("Reporting progress to the Event {1}: {0:F2}", SessionProgress, _sessionData.Name);
			OnReportProgress(null, new SessionProgressEventArgs(Resources.Uploading_Footage, SessionProgress));
		}

		public async Task<int> Process()
		{
			OnReportProgress(null, new SessionProgressEventArgs(Resources.This_may_take_a_moment, 0));

			foreach (var mi in _sessionData.videoSrcPath.Cast<IMediaObjectBase>().Concat(_sessionData.photoSrcPath))
				_progressAggregator.Add(mi, new MediaItemProgress());

			// Block here - NOT allow more than N processes
			ProcessingSlotsSync.WaitOne();

			// Start reporting
			_progressTimer = new System.Threading.Timer(new TimerCallback(ProgressReport) , null, 1000, 1000);

            try
            {
                Task prepareTask = Prepare();

                DeviceConfiguration.TranscodingProfile.Transcoding transcodingSettings = Settings.Default.HighQuality ? DeviceInfoService.Instance.DeviceConfig.transcoding.ffmpeg_high : DeviceInfoService.Instance.DeviceConfig.transcoding.ffmpeg_fast;

                if (!string.IsNullOrEmpty(_sessionData.AudioTrackSource))
                    await Task.Factory.StartNew(() => UploadMusicTrack(_sessionData.AudioTrackSource));

                while (await this._uploadQueue.OutputAvailableAsync())
                {
                    var item = await _uploadQueue.ReceiveAsync();
                    _log.Info("{0} uploading stared", item.Source);

                    long bytesUploaded = 0, bytesTotal = (new FileInfo(item.TempFileName)).Length;
                    _log.Debug("{0} footage: Total bytes to upload: {1}", item.Source, bytesTotal);

                    if (!item.IsPhoto)
                    {
                        var sourceData = new UploadSource
                        {
                            Vsid = this.VsId,
                            order = "0",
                            device_id = DeviceInfoService.Instance.DevId,
                            file_name = Path.GetFileName(item.Source.SrcPath),
                            file_size = (new FileInfo(item.TempFileName)).Length,
                            chunk_size = 1024 * 1024, width = transcodingSettings.width, height = transcodingSettings.height,
                            fps = (float)(item.Source as IVideoObject).FrameRate, duration = (int)(item.Source as IVideoObject).Duration
                        };

                        UploadSourceResponse videoUploadResult = _apiClient.UploadSourceVideo(sourceData);

                        // Chunks
                        var chunkedDataLength = (new FileInfo(item.TempFileName)).Length;
                        var chunkTotalDivision = ((double)chunkedDataLength) / ((double)videoUploadResult.chunk_size);

                        var totalChunks = (int)Math.Ceiling(chunkTotalDivision);
                        _log.Debug("Uploading {0} with {1} size in {2} chunks", item.TempFileName, chunkedDataLength, totalChunks);
                        int currChunk = 0;
                        foreach (byte[] chunk in Utils.SplitIntoChunks(item.TempFileName, videoUploadResult.chunk_size))
                        {
                            var uploadChunk = new Chunk
                            {
                                Vsid = this.VsId,
                                FILE = chunk,
                                hash = videoUploadResult.hash,
                                chunk_index = currChunk,
                                file_size = chunk.LongLength,
                                chunks_num = totalChunks,
                                v3_protocol = Boolean.TrueString.ToLower(),
                                file_name = item.TempFileName,
                            };
                            _apiClient.UploadChunk(uploadChunk);

                            currChunk++;

                            Interlocked.Add(ref bytesUploaded, chunk.LongLength);
                            _progressAggregator[item.Source].UploadProgress = ((double)bytesUploaded) / ((double)bytesTotal) * 100.0f;
                        }
                    }
                    else // Untill SessionProxy communication stage Photo processed as a video
                    {
                        _log.Debug("Uploading {0} image", item.TempFileName);

                        var sourceData = new UploadSource
                        {
                            Vsid = this.VsId,
                            order = "0",
                            file_name = Path.GetFileName(item.Source.SrcPath),
                            file_size = (new FileInfo(item.TempFileName)).Length,
                            date = DateTime.UtcNow.Ticks
                        };

                        UploadSourceResponse uploadResult = _apiClient.UploadSourceVideo(sourceData);

                        // Single chunk as content
                        _apiClient.UploadChunk(new Chunk
                        {
                            Vsid = this.VsId,
                            FILE = File.ReadAllBytes(item.TempFileName),
                            hash = uploadResult.hash,
                            chunk_index = 0,
                            file_size = (new FileInfo(item.TempFileName)).Length,
                            chunks_num = 1, v3_protocol = Boolean.TrueString.ToLower(), file_name = item.TempFileName
                        });

                        Interlocked.Add(ref bytesUploaded, (new FileInfo(item.TempFileName)).Length);
                        _progressAggregator[item.Source].UploadProgress = ((double)bytesUploaded) / ((double)bytesTotal) * 100.0f;
                    }

                    if (item.TempFileName != item.Source.SrcPath) File.Delete(item.TempFileName);
                }

                if (!this._sessionData.IsAuthomatic)
                {
                    this._log.Debug("Adding manual session video meta {0}", this.VsId);
                    var audioTrackId = (string.IsNullOrEmpty(this._sessionData.AudioTrackSource) && this._sessionData.AudioTrackID == 0) ? "0" : this._sessionData.AudioTrackID.ToString();
                    this._apiClient.AddVideoMetadata(new VideoMetadata { Vsid = this.VsId, audio_track_id = audioTrackId, theme_id = ((this._sessionData.ThemeID != 0) ? this._sessionData.ThemeID.ToString() : "auto"), video_title = this._sessionData.Name });
                }

                STATUS_VALUE result = _apiClient.MakeVideoSession(this.VsId);
                if (result == STATUS_VALUE.OK)
                {
                    SimpleIoc.Default.GetInstance<IMovieService>().ChangePollingInterval(INPROGRESS_POLLING_INTERVAL);
                }
                else
                {
                    throw new Exception(string.Format("Session {0} is not started", this.VsId));
                }

                this.OnReportProgress(null, new SessionProgressEventArgs(Resources.Uploading_Footage, 100));

                return this._sessionData.photoSrcPath.Count + this._sessionData.videoSrcPath.Count;
            }
            catch (System.Exception transcodeEx)
            {
                _log.Error("SessionDirector exception:", transcodeEx);
            }
            // Release process slot
            finally
            {
                ProcessingSlotsSync.Release();

                _progressTimer.Change(0, 0); _progressTimer.Dispose();
            }

            return 0;
        }

		void UploadMusicTrack(string AudioTrackSource)
		{
			try
			{
				long fileSize = new FileInfo(AudioTrackSource).Length;

				var musicData = new UploadSource
				{
					Vsid = VsId,
					order = "0",
					device_id = DeviceInfoService.Instance.DevId,
					file_name = Path.GetFileName(AudioTrackSource),
					file_size = fileSize, chunk_size = fileSize,
				};
				UploadSourceResponse musicUploadResult = _apiClient.UploadAudioTrack(musicData);

				var uploadChunk = new Chunk
				{
					Vsid = VsId,
					FILE = File.ReadAllBytes(AudioTrackSource),
					hash = musicUploadResult.hash,
					chunk_index = 0,
					file_size = fileSize,
					chunks_num = 1,
					v3_protocol = Boolean.TrueString.ToLower(),
					file_name = AudioTrackSource,
				};
				_apiClient.UploadChunk(uploadChunk);
			}
			catch (Exception e) { _log.Error("Failed upload audio track: ", e); }
		}

		public delegate void SessionProgressEventHandler(object sender, SessionProgressEventArgs e);
		public event SessionProgressEventHandler ReportProgress;
		protected virtual void OnReportProgress(object sender, SessionProgressEventArgs e)
		{
			if (ReportProgress != null) ReportProgress(this, e);
		}

		public delegate void SessionErrorEventHandler(object sender, SessionErrorEventArgs e);
		public event SessionErrorEventHandler ReportError;
		protected virtual void OnReportError(object sender, SessionErrorEventArgs e)
		{
			if (ReportError != null) ReportError(this, e);
		}
    }
}
