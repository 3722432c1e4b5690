/*
 * Sends the media of each editing session to the server through a background pipeline.
 * CreateSession opens a session on the server, and StartSession then registers every source file
 * to get its hash and the chunk limits. After that it posts videos to a transcode queue and photos
 * to a resize queue. Both preparation loops pass an UploadItem to a single upload queue, which
 * sends each file in chunks and updates the session's progress. The three loops share
 * ActiveSessions (always locked), the source hash map and the chunk limits. Each dequeued item is
 * matched back to a valid active session and is dropped if none is found.
 */
namespace Almelio.Desktop.BackgroundApp.Processing
{
    using GalaSoft.MvvmLight.Ioc;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using Almelio.Desktop.Media;
    using Almelio.Desktop.Media.Database;
    using Almelio.Desktop.Media.Transcoding;
    using Almelio.Desktop.BackgroundApp.Controls.Balloons;
    using Almelio.Desktop.BackgroundApp.Helpers;
    using Almelio.Desktop.BackgroundApp.Properties;
    using Almelio.Desktop.BackgroundApp.Providers;
    using Almelio.Desktop.BackgroundApp.ViewModel;
    using Almelio.Desktop.BackgroundApp.WebApi;
    using Almelio.Desktop.BackgroundApp.WebApi.Objects;
    using NLog;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Threading.Tasks.Dataflow;

    /// <summary>
    /// All state is static, so every session in the process shares one set of queues, one hash map
    /// and one pair of chunk limits.
    /// </summary>
    public class SessionPipeline
    {
        /// <summary>
        /// Passed to the movie service whenever a session is added to ActiveSessions; removals pass
        /// 1000 * 60 * 10 instead, ten times this value.
        /// </summary>
        private static long INPROGRESS_POLLING_INTERVAL = 1000 * 60;

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Videos go to the transcode queue and images to the resize queue, and both loops hand
        /// their UploadItem on to the upload queue. Each queue has exactly one receive loop,
        /// started in the static constructor, so items of each kind are handled one at a time in
        /// posting order. No BoundedCapacity is set, so Post and SendAsync are accepted at once.
        /// </summary>
        private static BufferBlock<UploadItem> _uploadQueue = new BufferBlock<UploadItem>(new DataflowBlockOptions() { MaxMessagesPerTask = 1 /* strict single processing*/});
        private static BufferBlock<IImageObject> _resizeQueue = new BufferBlock<IImageObject>(new DataflowBlockOptions() { MaxMessagesPerTask = 1 /*strict single processing*/});
        private static BufferBlock<IVideoObject> _transcodeQueue = new BufferBlock<IVideoObject>(new DataflowBlockOptions() { MaxMessagesPerTask = 1 /*strict single processing*/});

        /// <summary>
        /// Written by the session starts and the loops on other threads, so each use locks it.
        /// </summary>
        public static ObservableCollection<MediaSession> ActiveSessions = new ObservableCollection<MediaSession>();
        /// <summary>
        /// Filled in StartSession with the hash the server returns for each source object. The
        /// upload loop indexes it directly, so an object with no entry throws KeyNotFoundException,
        /// which the loop handles as a fatal upload error. It is concurrent, since StartSession fills
        /// it on a pool thread while the upload loop reads it.
        /// </summary>
        private static IDictionary<IMediaObjectBase, string> _sourceHashMap = new ConcurrentDictionary<IMediaObjectBase, string>();

        /// <summary>
        /// Taken from each server response in StartSession and overwritten by the latest one, so
        /// all sessions use the most recent limits; both are zero until the first response arrives.
        /// </summary>
        private static long MinChunkSize;
        private static int MaxChunksNum;

        /// <summary>
        /// Runs on first use of the class. Each async void loop runs until its first await and then
        /// returns, so the three loops live on as continuations. They resolve IApiClient from
        /// SimpleIoc immediately, so it must be registered before the class is first touched.
        /// </summary>
        static SessionPipeline()
        {
            UploadMediaItem();
            ResizeImage();
            TranscodeVideo();
            ActiveSessions.CollectionChanged += ActiveSessions_CollectionChanged;
        }

        /// <summary>
        /// Remove and Reset events carry a NewStartingIndex of -1, so any removal slows polling to
        /// 1000 * 60 * 10. An Add carries its index (0 or more) and sets the faster in-progress
        /// interval. Every change in this file is made inside lock(ActiveSessions), so the handler
        /// runs while that lock is held.
        /// </summary>
        static void ActiveSessions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _log.Debug("NewStartingIndex {0}", e.NewStartingIndex);
            if (e.NewStartingIndex == -1)
            {
                SimpleIoc.Default.GetInstance<IMovieService>().ChangePollingInterval(1000 * 60 * 10);
            }
            else
            {
                SimpleIoc.Default.GetInstance<IMovieService>().ChangePollingInterval(INPROGRESS_POLLING_INTERVAL);
            }
        }

        /// <summary>
        ///  Single processing upload queue processor 
        /// </summary>
        /// 
        private static async void UploadMediaItem()
        {
            var _apiClient = SimpleIoc.Default.GetInstance<IApiClient>();

            // OutputAvailableAsync stays true until the block is completed, so this loop keeps
            // waiting for items for the life of the process.
            while (await _uploadQueue.OutputAvailableAsync())
            {
                MediaSession session;

                UploadItem uploadItem = await _uploadQueue.ReceiveAsync();

                // Items whose session was removed or marked invalid find no match and are dropped
                // here.
                if (SessionPipeline.TryGetSessionForObject(uploadItem.Source, out session))
                {
                    try
                    {

                        // Only checked when the item points at the original file; prepared items
                        // point at a temp file produced by the resize or transcode step.
                        if (!File.Exists(uploadItem.Source.SrcPath) && uploadItem.TempFileName == uploadItem.Source.SrcPath)
                        {
                            throw new IOException(string.Format("file {0} doesn't exist", uploadItem.Source.SrcPath));
                        }

                        _log.Info("{0} uploading stared", uploadItem.Source.SrcPath);

                        // Bytes sent so far for this item, used only for the progress percentage.
                        var progressed = 0L;

                        _log.Debug("{0} footage: Total bytes to upload: {1}", uploadItem.Source.SrcPath, uploadItem.Length);

                        // Chunk limits are read from the shared fields when the item is dequeued,
                        // so a file is split by whatever the latest StartSession set.
                        var dynChunkSize = CalculateChunkSize(uploadItem.Length, SessionPipeline.MinChunkSize, SessionPipeline.MaxChunksNum);
                        var double_chunkcount = (double)uploadItem.Length / (double)dynChunkSize;
                        // Example: 5 MiB in 2 MiB chunks gives 2.5, rounded up to 3 chunks.
                        var chunks_num = (int)Math.Ceiling(double_chunkcount);

                        _log.Debug("Uploading {0} with {1} size in {2} chunks", uploadItem.TempFileName, uploadItem.Length, chunks_num);

                        int chunk_index = 0;

                        var first = true;

                        foreach (byte[] chunk in Utils.SplitIntoChunks(uploadItem.TempFileName, dynChunkSize))
                        {
                            // The first request carries the negotiated chunk_size and the whole
                            // file length; later ones omit chunk_size and send their own chunk
                            // length as file_size.
                            if (first)
                            {
                                var uploadResult = _apiClient.UploadChunk(new Chunk
                                {
                                    Vsid = session.VsId,
                                    FILE = chunk,
                                    hash = SessionPipeline._sourceHashMap[uploadItem.Source],
                                    chunk_index = chunk_index,
                                    chunk_size = dynChunkSize,
                                    file_size = uploadItem.Length,
                                    chunks_num = chunks_num,
                                    v3_protocol = bool.TrueString.ToLower(),
                                    file_name = uploadItem.TempFileName,
                                });

                                // A FAIL status aborts the rest of this file, and the general
                                // catch below then marks the session invalid, so its remaining
                                // queued items are dropped.
                                if (uploadResult == STATUS_VALUE.FAIL)
                                {
                                    throw new Exception(string.Format("Chunk upload failed, chunkindex: {0}", chunk_index));
                                }

                            }
                            else
                            {
                                var uploadResult = _apiClient.UploadChunk(new Chunk
                                {
                                    Vsid = session.VsId,
                                    FILE = chunk,
                                    hash = SessionPipeline._sourceHashMap[uploadItem.Source],
                                    chunk_index = chunk_index,
                                    file_size = chunk.LongLength,
                                    chunks_num = chunks_num,
                                    v3_protocol = bool.TrueString.ToLower(),
                                    file_name = uploadItem.TempFileName,
                                });
                                if (uploadResult == STATUS_VALUE.FAIL)
                                {
                                    throw new Exception(string.Format("Chunk upload failed, chunkindex: {0}", chunk_index));
                                }
                            }

                            chunk_index++;

                            Interlocked.Add(ref progressed, chunk.LongLength);

                            // Example: a 3 MiB file in 1 MiB chunks reports about 33.3, 66.7 and
                            // then 100.
                            session.ProgressAggregator[uploadItem.Source].UploadProgress = ((double)progressed / (double)uploadItem.Length) * 100;

                        }

                        // Reached only after every chunk was accepted; any throw skips it.
                        session.ProgressAggregator[uploadItem.Source].SetUploadCompleted();

                        // Only the item that brings the whole session to 100 finishes it here;
                        // earlier items only set their own progress.
                        if (session.SessionProgress == 100)
                        {
                            // The status check is scheduled and not awaited, so the loop moves on
                            // at once. 40000 ms later it asks for the session status and, on ERR,
                            // sends a MovieError message and shows an error balloon on the UI
                            // thread.
                            Task.Delay(40000).ContinueWith(async state =>
                                {
                                    var status = await _apiClient.CheckVideoStatus(session.VsId);
                                    if (status.session_status == VIDEO_STATUS.ERR)
                                    {
                                        _log.Error("Movie creation  error: vsid = {0}", session.VsId);

                                        Messenger.Default.Send(new VideoItem { vsid = session.VsId.ToString() }, NotificationType.MovieError);

                                        await DispatcherHelper.RunAsync(() =>
                                            NotificationService.ShowErrorNotification(
                                                new ErrorNotificationViewModel(
                                                    string.Format(Resources.MovieCreateError, session.SessionData.Name, System.Environment.NewLine))));
                                    }
                                });

                            // The finished session leaves the active set, which triggers the
                            // slower polling interval, and any session already marked invalid is
                            // cleared out at the same time.
                            lock (ActiveSessions)
                            {
                                SessionPipeline.ActiveSessions.Remove(session);

                                var inValidSessions = SessionPipeline.ActiveSessions.Where(x => x.IsSessionValid == false).ToList();
                                // Removal walks a separate list, so the collection isn't changed
                                // while Where enumerates it.
                                for (var i = 0; i < inValidSessions.Count(); i++)
                                {
                                    SessionPipeline.ActiveSessions.Remove(inValidSessions.ElementAt(i));
                                }
                            }
                        }
                    }
                    catch (IOException ex)
                    {
                        // Reached when the original file vanished before upload; marking the
                        // session invalid makes its other queued items be skipped.
                        session.OnReportError(uploadItem, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.FILE_NOT_FOUNDED, ex.Message));
                        session.IsSessionValid = false;
                    }
                    catch (Exception exc)
                    {
                        _log.Error("Upload critical exception:", exc);
                        // A session already removed from the active set is only logged, with no
                        // error event raised on it.
                        bool isActive;
                        lock (ActiveSessions)
                            isActive = SessionPipeline.ActiveSessions.Contains(session);
                        if (isActive)
                        {
                            session.OnReportError(uploadItem, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.FATAL, exc.Message));
                            session.IsSessionValid = false;
                        }
                        else
                        {
                            _log.Error("Session {0} was already deleted", session.VsId);
                        }
                    }
                    finally
                    {
                        // Deletes only files the pipeline produced; an item that points at the
                        // user's original is never deleted.
                        if (uploadItem.TempFileName != uploadItem.Source.SrcPath)
                        {
                            File.Delete(uploadItem.TempFileName);
                        }
                    }
                }
            }

        }

        /// <summary>
        ///  Single processing resize queue processor 
        /// </summary>
        /// 
        private static async void ResizeImage()
        {
            var _apiClient = SimpleIoc.Default.GetInstance<IApiClient>();

            IImageObject srcImage;
            MediaSession session;

            while (await _resizeQueue.OutputAvailableAsync())
            {
                srcImage = await _resizeQueue.ReceiveAsync();

                if (SessionPipeline.TryGetSessionForObject(srcImage, out session))
                {

                    _log.Info("Processing image {0} for {1} vsid", srcImage.SrcPath, session.VsId);

                    // The item starts out pointing at the original and is switched to the temp
                    // file only after a successful save.
                    UploadItem uploadItem = new UploadItem()
                    {
                        Source = srcImage,
                        IsPhoto = true,
                        TempFileName = srcImage.SrcPath
                    };

                    try
                    {
                        // A missing source is fatal for the whole session, unlike decode or save
                        // errors, which fall back to uploading the original.
                        if (!File.Exists(srcImage.SrcPath))
                        {
                            throw new IOException(string.Format("file {0} doesn't exist", srcImage.SrcPath));
                        }

                        using (FileStream fsRead = new FileStream(srcImage.SrcPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The flags ask GDI+ to use embedded color management and to skip full
                            // validation of the image data on load.
                            using (Image image = Image.FromStream(fsRead, true, false))
                            {
                                int w = image.Width;
                                int h = image.Height;
                                uploadItem.Width = w;
                                uploadItem.Height = h;

                                // Per-user limit from the server settings; each side is checked
                                // against it.
                                var photoMaxDimension = SingletonBase<UserInfoService>.Instance.UserSettings.general.transcoding.photo.max_dimension;
                                var tempFile = Path.GetTempFileName();

                                if (image.Width > photoMaxDimension || image.Height > photoMaxDimension)
                                {
                                    // The factor maps the longer side onto the limit. Example:
                                    // 4000x3000 with a limit of 2048 gives 0.512, so 2048x1536;
                                    // the int casts below drop any fraction.
                                    _log.Debug("Need resize {0}x{1} exceeds the limit of {2}", w, h, photoMaxDimension);

                                    // prepare the resize factor
                                    float resizeFactor = (w > h) ? (float)photoMaxDimension / (float)w : photoMaxDimension / (float)h;

                                    // apply the resize factor


                                    int newWidth = w = (int)(w * resizeFactor);
                                    int newHeigh = h = (int)(h * resizeFactor);

                                    _log.Debug("New image size: {0}x{1}", newWidth, newHeigh);

                                    // create a new image with the new dimensions
                                    using (Image newImage = new Bitmap(newWidth, newHeigh))
                                    {
                                        using (Graphics graphics = Graphics.FromImage(newImage))
                                        {
                                            // These settings trade speed for smoother downscaling
                                            // when the whole source is drawn into the smaller
                                            // canvas.
                                            graphics.SmoothingMode = SmoothingMode.HighQuality;
                                            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                            graphics.CompositingQuality = CompositingQuality.HighQuality;
                                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                            graphics.DrawImage(image, 0, 0, newWidth, newHeigh);
                                        }

                                        // Rotation is applied after scaling, to the smaller image,
                                        // and the file is written in the source's own format.
                                        newImage.RotateFlip(srcImage.Meta.Rotation);

                                        newImage.Save(tempFile, image.RawFormat);
                                    }
                                    uploadItem.Width = newWidth;
                                    uploadItem.Height = newHeigh;
                                }
                                else
                                {
                                    // Images within the limit are still rotated and re-saved, so
                                    // every successfully prepared image is uploaded from a temp
                                    // file. The format is taken first: a turned image's raw format is
                                    // an in-memory bitmap, which has no encoder.
                                    var format = image.RawFormat;
                                    image.RotateFlip(srcImage.Meta.Rotation);
                                    image.Save(tempFile, format);
                                }

                                uploadItem.TempFileName = tempFile;
                            }
                        }

                        // Length is read from the file on disk, so it matches the resized or
                        // re-saved bytes the upload will send.
                        uploadItem.Length = new FileInfo(uploadItem.TempFileName).Length;

                        await _uploadQueue.SendAsync<UploadItem>(uploadItem);

                    }
                    catch (IOException ex)
                    {
                        // Unlike upload failures, a missing image also cancels the session on the
                        // server.
                        session.OnReportError(null, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.FILE_NOT_FOUNDED, ex.Message));
                        session.IsSessionValid = false;
                        _apiClient.CancelVideoSession(session.VsId);
                    }
                    catch (Exception exc)
                    {
                        _log.Error("Image processing critical exception: ", exc);

                        // Any other failure uploads the original file unchanged.
                        uploadItem.TempFileName = srcImage.SrcPath;
                        uploadItem.Length = new FileInfo(srcImage.SrcPath).Length;

                        SessionPipeline._uploadQueue.Post<UploadItem>(uploadItem);

                    }
                    finally
                    {
                        // Runs on every path, so the image's preparation share of the progress is
                        // always marked complete.
                        session.ProgressAggregator[srcImage].SetPreparationCompleted();
                    }
                }
            }
        }

        /// <summary>
        ///  Single processing transcode queue  processor
        /// </summary>
        private static async void TranscodeVideo()
        {
            var _apiClient = SimpleIoc.Default.GetInstance<IApiClient>();

            while (await _transcodeQueue.OutputAvailableAsync())
            {
                IVideoObject videoSrc;
                MediaSession session;

                videoSrc = await _transcodeQueue.ReceiveAsync();

                if (SessionPipeline.TryGetSessionForObject(videoSrc, out session))
                {
                    _log.Info("Processing video {0} for {1} vsid", videoSrc.SrcPath, session.VsId);

                    var locker = new object();

                    // Completed by whichever encoder event fires first; the Try methods turn any
                    // later call into a no-op.
                    var tcs = new TaskCompletionSource<UploadItem>(locker);

                    var uploadItem = new UploadItem
                    {
                        Source = videoSrc,
                        IsPhoto = false,
                        TempFileName = videoSrc.SrcPath
                    };

                    EncodeCompletedHandler completedHandler = null;
                    EncodeErrorHandler errorHandler = null;
                    EncodeProgressHandler progressHandler = null;

                    try
                    {
                        // As with images, a missing source is fatal, while other failures fall
                        // back to the original video.
                        if (!File.Exists(videoSrc.SrcPath))
                        {
                            throw new IOException(string.Format("file {0} doesn't exist", videoSrc.SrcPath));
                        }
                        // the profile to be transcoded to
                        var transcoding = (Settings.Default.HighQuality) ?
                            SingletonBase<DeviceInfoService>.Instance.DeviceConfig.transcoding.ffmpeg_high :
                            SingletonBase<DeviceInfoService>.Instance.DeviceConfig.transcoding.ffmpeg_fast;

                        VideoFormat videoFormatH264 = new VideoFormat("34363248-0000-0010-8000-00aa00389b71");

                        // On Windows NT 6.2 or later, the file's rotation value picks the frame: 0
                        // keeps the profile's width x height and any other value swaps them. On
                        // other systems, a landscape source keeps them and a portrait or square
                        // one swaps them. Example: a 1280x720 profile with a 1080x1920 source
                        // gives 720x1280.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2)))
                        {
                            MediaDetector md = new MediaDetector();
                            md.OpenFile(videoSrc.SrcPath);
                            MediaDetector.FormatInfo fi;
                            md.GetVideoFormat(out fi);
                            md = null;

                            videoFormatH264.FrameSize = fi.rotation == 0 ? new PackedSize((uint)transcoding.width, (uint)transcoding.height) : new PackedSize((uint)transcoding.height, (uint)transcoding.width);
                        }
                        else
                        {
                            videoFormatH264.FrameSize = (videoSrc.FrameWidth > videoSrc.FrameHeight) ?
                            new PackedSize((uint)transcoding.width, (uint)transcoding.height) :
                            new PackedSize((uint)transcoding.height, (uint)transcoding.width);
                        }

                        videoFormatH264.AvgBitRate = (uint)transcoding.bitrate;
                        videoFormatH264.Mpeg2_Level = (uint)transcoding.MF_MT_MPEG2_LEVEL;
                        videoFormatH264.Mpeg2_Profile = (uint)transcoding.MF_MT_MPEG2_PROFILE;

                        _log.Debug("Prepared video profile : {0}", videoFormatH264.ToString());

                        var audioFormat = new AudioFormat("00001610-0000-0010-8000-00aa00389b71");
                        audioFormat.NumOfChannels = 2;

                        var encoder = new VideoEncoder();
                        string newFile = Path.GetTempFileName();

                        // The recorded size follows the source frame's orientation, not the
                        // rotation value read above.
                        uploadItem.Width = videoSrc.FrameWidth > videoSrc.FrameHeight ? transcoding.width : transcoding.height;
                        uploadItem.Height = videoSrc.FrameWidth > videoSrc.FrameHeight ? transcoding.height : transcoding.width;

                        // Attach to individual file events
                        encoder.EncodeCompleted += completedHandler = (resName) =>
                        {
                            _log.Info("{0} transcoding completed", resName);

                            // The encoder's reported output name becomes the upload file, so the
                            // upload loop deletes it once it is sent.
                            uploadItem.TempFileName = resName;

                            session.ProgressAggregator[videoSrc].SetPreparationCompleted();

                            tcs.TrySetResult(uploadItem);
                        };

                        // A failed encode is recoverable: a RECOVERY error event is raised and the
                        // original video is uploaded instead.
                        encoder.EncodeError += errorHandler = (ex) =>
                        {
                            _log.Error(string.Format("{0} transcoding failed: ", videoSrc), ex);

                            session.OnReportError(null, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.RECOVERY, ex.Message));

                            uploadItem.TempFileName = videoSrc.SrcPath;

                            session.ProgressAggregator[videoSrc].SetPreparationCompleted();

                            tcs.TrySetResult(uploadItem);
                        };

                        // Only updates this video's preparation share of the session progress.
                        encoder.EncodeProgress += progressHandler = (progress) =>
                        {
                            session.ProgressAggregator[videoSrc].PreparationProgress = progress;
                        };

                        encoder.Encode(videoSrc.SrcPath, newFile, audioFormat, videoFormatH264, 0, 0);

                        // Wait blocks this loop with no timeout until one of the two handlers
                        // completes tcs. Only one video is encoded at a time, and the queue stalls
                        // if neither event fires.
                        tcs.Task.Wait();

                        // Measured after the handlers chose the file, so it is the transcoded size
                        // or, after an encode error, the original's.
                        uploadItem.Length = new FileInfo(uploadItem.TempFileName).Length;

                        await _uploadQueue.SendAsync<UploadItem>(uploadItem);

                    }
                    catch (IOException ex)
                    {
                        // Completes tcs if no handler already did.
                        tcs.TrySetException(ex);
                        session.OnReportError(null, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.FILE_NOT_FOUNDED, ex.Message));
                        session.IsSessionValid = false;
                        _apiClient.CancelVideoSession(session.VsId);
                    }
                    catch (Exception exc)
                    {
                        // Any other failure is handled like an encode error: the original video is
                        // uploaded with a RECOVERY error event.
                        _log.Error("Video processing critical exception: ", exc);

                        tcs.TrySetException(exc);

                        session.OnReportError(null, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.RECOVERY, exc.Message));

                        uploadItem.TempFileName = videoSrc.SrcPath;

                        session.ProgressAggregator[videoSrc].SetPreparationCompleted();

                        uploadItem.Length = new FileInfo(videoSrc.SrcPath).Length;

                        SessionPipeline._uploadQueue.Post<UploadItem>(uploadItem);

                    }
                }
            }

        }

        /// <summary>
        /// Keeps chunks at minChunkSize unless that would need more than maxChunks pieces;
        /// otherwise it spreads the file over exactly maxChunks. Example: 100 MiB with min 1 MiB
        /// and max 50 exceeds 50 MiB, so the size is 2 MiB and 50 chunks are sent. A 3 MiB file
        /// gets three 1 MiB chunks. A file of exactly min * max stays at min, in max chunks.
        /// </summary>
        private static long CalculateChunkSize(long fileSize, long minChunkSize, int maxChunks)
        {
            if (fileSize > (minChunkSize * maxChunks))
            {
                return (long)Math.Ceiling((double)fileSize / (double)maxChunks);
            }
            else
            {
                return (minChunkSize);
            }
        }

        public static MediaSession CreateSession(SessionContent sessionData)
        {
            var _apiClient = SimpleIoc.Default.GetInstance<IApiClient>();

            long vsid = _apiClient.StartVideoSession(sessionData.IsAuthomatic);

            // A vsid of 0 means the server opened no session. The returned object is then not
            // registered, so callers must check VsId. A non-zero one is added to ActiveSessions,
            // which switches polling to the in-progress interval.
            if (vsid != 0)
            {
                MediaSession newSession = new MediaSession(vsid, sessionData);
                lock (ActiveSessions)
                    SessionPipeline.ActiveSessions.Add(newSession);
                return newSession;
            }

            return new MediaSession(0, sessionData);
        }

        /// <summary>
        /// Expects a session from CreateSession. Steps run in this order: optional audio track,
        /// registration of every source, metadata for manual sessions, the make call, and only then
        /// queueing of the media. That order means the upload loop finds a hash for each item.
        /// </summary>
        public async static Task StartSession(MediaSession session)
        {
            var _apiClient = SimpleIoc.Default.GetInstance<IApiClient>();

            try
            {
                if (!string.IsNullOrEmpty(session.SessionData.AudioTrackSource))
                {
                    // Errors while uploading the audio track are only logged and never stop the
                    // session.
                    await Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            long fileLength = new FileInfo(session.SessionData.AudioTrackSource).Length;

                            var audioSource = _apiClient.UploadAudioTrack(new UploadSource
                            {
                                Vsid = session.VsId,
                                order = "0",
                                device_id = SingletonBase<DeviceInfoService>.Instance.DevId,
                                file_name = System.IO.Path.GetFileName(session.SessionData.AudioTrackSource),
                                file_size = fileLength,
                                chunk_size = fileLength
                            });

                            // The whole track goes in one chunk: chunk_size equals file_size,
                            // chunks_num is 1, and the file is read fully into memory.
                            _apiClient.UploadChunk(new Chunk
                            {
                                Vsid = session.VsId,
                                FILE = System.IO.File.ReadAllBytes(session.SessionData.AudioTrackSource),
                                hash = audioSource.hash,
                                chunk_index = 0,
                                file_size = fileLength,
                                chunks_num = 1,
                                v3_protocol = bool.TrueString.ToLower(),
                                file_name = session.SessionData.AudioTrackSource
                            });
                        }
                        catch (Exception ex)
                        {
                            _log.Error("Failed upload audio track: ", ex);
                        }
                    });
                }

                /* get info from server as files to upload */
                await Task.Factory.StartNew(() =>
                {
                    // Videos are registered before photos. The first missing file throws out of
                    // the task, the await rethrows it, and the IOException catch cancels the
                    // session.
                    UploadSourceResponse response;
                    foreach (IMediaObjectBase item in session.SessionData.videoSrcPath.Cast<IMediaObjectBase>().Concat(session.SessionData.photoSrcPath))
                    {
                        if (!System.IO.File.Exists(item.SrcPath))
                        {
                            throw new IOException(string.Format("file:{0} doesn't exist", item.SrcPath));
                        }

                        response = _apiClient.UploadSourceVideo(new UploadSource
                                  {
                                      Vsid = session.VsId,
                                      order = "0",
                                      device_id = SingletonBase<DeviceInfoService>.Instance.DevId,
                                      file_name = System.IO.Path.GetFileName(item.SrcPath),
                                      chunk_size = 1024 * 1024,
                                      no_video_info = 1
                                  });

                        SessionPipeline._sourceHashMap[item] = response.hash;
                        SessionPipeline.MaxChunksNum = response.max_chunks;
                        SessionPipeline.MinChunkSize = response.min_chunk_size;
                    }
                });

                // Automatic sessions send no metadata.
                if (!session.SessionData.IsAuthomatic)
                {
                    _log.Debug("Adding manual session video meta {0}", session.VsId);

                    string audio_track_id = string.IsNullOrEmpty(session.SessionData.AudioTrackSource) && session.SessionData.AudioTrackID == 0
                        ? "0"
                        : session.SessionData.AudioTrackID.ToString();

                    // A ThemeID of 0 is sent as auto.
                    _apiClient.AddVideoMetadata(new VideoMetadata
                    {
                        Vsid = session.VsId,
                        audio_track_id = audio_track_id,
                        theme_id = session.SessionData.ThemeID != 0 ? session.SessionData.ThemeID.ToString() : "auto",
                        video_title = session.SessionData.Name
                    });
                }


                _log.Debug("Making session {0}", session.VsId);

                if (STATUS_VALUE.FAIL == _apiClient.MakeVideoSession(session.VsId))
                {
                    _log.Error("Session {0} is not started", session.VsId);

                    // The catch below cancels it on the server and drops it here, so none of its
                    // media is queued.
                    throw new Exception(string.Format("Session {0} is not started", session.VsId));
                }

                // Videos and photos feed separate loops, so both kinds can be prepared at the same
                // time while uploads still go one at a time.
                foreach (var item in session.SessionData.videoSrcPath)
                {
                    _transcodeQueue.Post(item);
                }

                foreach (var image in session.SessionData.photoSrcPath)
                {
                    _resizeQueue.Post(image);
                }

            }
            catch (IOException ex)
            {
                // The session is reported, cancelled on the server and dropped from the active set
                // before the caller is told.
                _log.Error("error in SessionPipeline StartSession:", ex);
                session.OnReportError(session, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.FATAL, ex.Message));
                session.IsSessionValid = false;
                _apiClient.CancelVideoSession(session.VsId);
                lock (ActiveSessions)
                    SessionPipeline.ActiveSessions.Remove(session);
                // The caller sees only this generic message; the original one went out through
                // OnReportError.
                throw new IOException("file doesn't exist");
            }
            catch (Exception e)
            {
                // Not rethrown: the caller's await completes normally and learns of the failure
                // only through the error event.
                _log.Error("error in SessionPipeline StartSession:", e);
                session.OnReportError(session, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.FATAL, e.Message));
                session.IsSessionValid = false;
                _apiClient.CancelVideoSession(session.VsId);
                lock (ActiveSessions)
                    SessionPipeline.ActiveSessions.Remove(session);
            }

        }

        /// <summary>
        /// Works on a snapshot, so server calls run outside the lock. Sessions stay in
        /// ActiveSessions; marking them invalid is what makes every loop drop their queued items. A
        /// failure for one session is logged and the rest are still cancelled.
        /// </summary>
        public static void CancelActiveSessions()
        {
            List<MediaSession> sessions;
            lock (ActiveSessions)
                sessions = ActiveSessions.ToList();
            foreach (var session in sessions)
            {
                try
                {
                    session.IsSessionValid = false;
                    SimpleIoc.Default.GetInstance<IApiClient>().CancelVideoSession(session.VsId);
                    session.OnReportError(null, new SessionErrorEventArgs(SessionErrorEventArgs.ERROR_LEVEL.CANCEL, " session was canceled"));
                }
                catch (Exception ex)
                {
                    _log.Error("Cancelling failed for {0} vsid:", session.VsId, ex);
                }
            }
        }

        /// <summary>
        /// Returns the first valid active session whose progress map holds the object. Items of
        /// invalid or removed sessions get false and a warning.
        /// </summary>
        private static bool TryGetSessionForObject(IMediaObjectBase obj, out MediaSession session)
        {
            lock (ActiveSessions)
                session = ActiveSessions.FirstOrDefault(x => x.ProgressAggregator.Keys.Contains(obj) && x.IsSessionValid);

            if(session == null)
            {
                _log.Warn("Media object {0} is invalid - no dedicated session founded", obj.SrcPath);
            }

            return (session != null);

        }




    }
}
