/*
 * Tracks per-item progress for one upload session and reports the mean to subscribers on a timer.
 * The constructor adds one entry per video and photo and starts the timer, and entries are updated
 * through the public ProgressAggregator. Reporting stops when the mean reaches 100 or when
 * IsSessionValid is set to false, as both dispose the timer.
 */
namespace Almelio.Desktop.BackgroundApp.Processing
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Helpers;
    using Newtonsoft.Json;
    using Properties;
    using WebApi.Objects;
    using NLog;
    using Almelio.Desktop.Media.Database;

    public class MediaSession
    {
        private bool _isSessionValid;

        private Timer _progressTimer;

        

        public delegate void SessionProgressEventHandler(object sender, SessionProgressEventArgs e);
        public delegate void SessionErrorEventHandler(object sender, SessionErrorEventArgs e);

        /// <summary>
        /// Mean of each item's Overall, e.g. items at 75 and 0 give 37.5; with no items it returns
        /// 0 instead of calling Average on an empty sequence, which would throw.
        /// </summary>
        public double SessionProgress
        {
            get
            {
                if (ProgressAggregator.Values.Count > 0)
                {
                    return ProgressAggregator.Values.Select(x => x.Overall()).Average();
                } else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Setting false disposes the timer through CleanUp; setting true only stores the flag.
        /// </summary>
        public bool IsSessionValid
        {
            set
            {
                _isSessionValid = value;
                if (!value)
                {
                    this.CleanUp();
                }
            }
            get
            {
                return _isSessionValid;
            }
        }

        /// <summary>
        /// This is an exact comparison with 100. When items stay within 0 to 100, the mean reaches
        /// 100 only when every item is at 100. With no items it is false, as SessionProgress is 0.
        /// </summary>
        public bool IsPreparationCompleted
        {
            get
            {
                return this.ProgressAggregator.Values.Select(x => x.PreparationProgress).DefaultIfEmpty().Average() == 100;
            }
        }

        public bool IsUploadCompleted
        {
            get
            {
                return ProgressAggregator.Values.Select(x => x.UploadProgress).DefaultIfEmpty().Average() == 100;
            }
        }

        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        public event SessionProgressEventHandler ReportProgress;
        public event SessionErrorEventHandler ReportError;

        /// <summary>
        /// ProgressReport enumerates its values on a thread-pool thread, and a ConcurrentDictionary
        /// tolerates changes made during that enumeration.
        /// </summary>
        public IDictionary<IMediaObjectBase, MediaItemProgress> ProgressAggregator = new ConcurrentDictionary<IMediaObjectBase, MediaItemProgress>();

        public long ChunkSize
        {
            get;
            set;
        }

        public long VsId
        {
            get;
            private set;
        }

        public SessionContent SessionData
        {
            get;
            private set;
        }

        public MediaSession(long vsid, SessionContent sessionData)
        {
            this.VsId = vsid;
            this.IsSessionValid = true;
            this.SessionData = sessionData;
            // Videos are cast to the shared base interface so both lists form one sequence; both
            // lists must be non-null, and unselectedSrcPath gets no entry.
            foreach (var entry in sessionData.videoSrcPath.Cast<IMediaObjectBase>().Concat(sessionData.photoSrcPath))
            {
                // Add throws ArgumentException when the same media object appears twice across the
                // two lists.
                ProgressAggregator.Add(entry, new MediaItemProgress());
            }
            // ProgressReport first runs after 1000 ms and then every 2000 ms on a thread-pool
            // thread, so ReportProgress handlers run on that thread too.
            _progressTimer = new Timer(ProgressReport, null, 1000, 2000);
        }

        private void ProgressReport(Object state)
        {
            // Nothing is reported while progress is 0. Once it reaches exactly 100, that last
            // report is sent and then the timer is disposed, which stops further callbacks.
            if(SessionProgress > 0)
            {
                _log.Debug("Reporting progress to the Event vsid {0}: {1:F2}", VsId, SessionProgress);
                OnReportProgress(null, new SessionProgressEventArgs(Resources.Uploading_Footage, SessionProgress));
            }
            if (SessionProgress == 100)
            {
                _progressTimer.Dispose();
            }
        }

        /// <summary>
        /// The session itself is passed as sender; the sender argument is ignored.
        /// </summary>
        protected virtual void OnReportProgress(object sender, SessionProgressEventArgs e)
        {
            if (ReportProgress != null)
                ReportProgress(this, e);
        }

        /// <summary>
        /// Being public, it lets callers raise ReportError through the session, and the session is
        /// again the sender.
        /// </summary>
        public virtual void OnReportError(object sender, SessionErrorEventArgs e)
        {
            if (ReportError != null)
                ReportError(this, e);
        }

        public void CleanUp()
        {
            _progressTimer.Dispose();
        }
    }
}
