/*
 * Plain data types that carry a session's input, its events and per-file upload details.
 * SessionContent holds the chosen videos and photos plus the audio and theme choices, and
 * MediaSession builds its progress entries from the video and photo lists and raises its events
 * with the two EventArgs types. None of these types validates its values.
 */
namespace Almelio.Desktop.BackgroundApp.Processing
{
    using System;
    using System.Collections.Generic;
    using Almelio.Desktop.Media;
    using Almelio.Desktop.Media.Database;
    /// <summary>
    /// Settable holder for a session outcome, matched to its session by Vsid.
    /// </summary>
    public class SessionResult
    {
        public long Vsid
        {
            get;
            set;
        }

        public bool Result
        {
            get;
            set;
        }

        public int ItemsDone
        {
            get;
            set;
        }
    }

    public class SessionErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Members take the default underlying values 0 to 4 in declared order, so reordering them
        /// changes any stored or compared integer value.
        /// </summary>
        public enum ERROR_LEVEL
        {
            FATAL,
            RECOVERY,
            WARNING,
            CANCEL,
            FILE_NOT_FOUNDED
        };

        /// <summary>
        /// Both properties are fixed by the constructor and cannot change afterwards.
        /// </summary>
        public ERROR_LEVEL ErrLvl
        {
            get;
            private set;
        }

        public string Msg
        {
            get;
            private set;
        }

        public SessionErrorEventArgs(ERROR_LEVEL level, string msg)
        {
            ErrLvl = level;
            Msg = msg;
        }
    }

    public class SessionProgressEventArgs : EventArgs
    {
        public string EventMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// MediaSession passes its SessionProgress here, the mean per-item percentage, which stays
        /// within 0 to 100 when every item does.
        /// </summary>
        public double Progress
        {
            get;
            private set;
        }

        public SessionProgressEventArgs(string eventMsg, double progress)
        {
            EventMessage = eventMsg;
            Progress = progress;
        }
    }

    /// <summary>
    /// Mutable description of a session; MediaSession reads only videoSrcPath and photoSrcPath from
    /// it.
    /// </summary>
    public class SessionContent
    {
        public IList<IVideoObject> videoSrcPath
        {
            get;
            set;
        }
        public IList<IImageObject> photoSrcPath
        {
            get;
            set;
        }
        /// <summary>
        /// Kept with the content and copied by Clone, but MediaSession creates no progress entries
        /// for these items.
        /// </summary>
        public IList<IMediaObjectBase> unselectedSrcPath {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public uint Duration
        {
            get;
            set;
        }

        public int AudioTrackID
        {
            get;
            set;
        }

        public string TrackAuthor
        {
            get;
            set;
        }

        public string TrackName
        {
            get;
            set;
        }

        public string TrackThumbnail
        {
            get;
            set;
        }

        public int ThemeID
        {
            get;
            set;
        }

        public string ThemeName
        {
            get;
            set;
        }
        public string ThemeThumbnail
        {
            get;
            set;
        }

        public bool IsAuthomatic
        {
            get;
            set;
        }

        public string AudioTrackSource
        {
            get;
            set;
        }

        /// <summary>
        /// Copies each list into a new List, so adding or removing items in the clone leaves the
        /// original lists unchanged while the media objects themselves stay shared. Every list must
        /// be non-null, as the List constructor throws on null. The result is typed Object, so
        /// callers cast it back to SessionContent.
        /// </summary>
        public Object Clone()
        {
            return new SessionContent()
            {
                photoSrcPath = new List<IImageObject>(this.photoSrcPath),
                videoSrcPath = new List<IVideoObject>(this.videoSrcPath),
                unselectedSrcPath = new List<IMediaObjectBase>(this.unselectedSrcPath),
                ThemeID = this.ThemeID,
                Name = this.Name,
                ThemeName = this.ThemeName,
                ThemeThumbnail = this.ThemeThumbnail,
                TrackAuthor = this.TrackAuthor,
                TrackName = this.TrackName,
                TrackThumbnail = this.TrackThumbnail,
                AudioTrackID = this.AudioTrackID,
                IsAuthomatic = this.IsAuthomatic,
                AudioTrackSource = this.AudioTrackSource,
                Duration = this.Duration
            };
        }
    }

    /// <summary>
    /// Per-file upload record, linked to its session by VsId and to the selected media by Source;
    /// every member is freely settable.
    /// </summary>
    public class UploadItem
    {
        public int Width
        {
            get;
            set;
        }

        public int Height
        {
            get;
            set;
        }

        public long VsId
        {
            get;
            set;
        }

        public IMediaObjectBase Source
        {
            get;
            set;
        }

        public string TempFileName
        {
            get;
            set;
        }

        public bool IsPhoto
        {
            get;
            set;
        }

        public string Hash
        {
            get;
            set;
        }

        public long Length
        {
            get;
            set;
        }
    }
}
