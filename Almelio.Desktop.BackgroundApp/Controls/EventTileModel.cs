/*
 * Wraps one media Event as a bindable tile model that exposes its name, date, footage lists and
 * counts, plus a separate session progress value. Footage is split into photos and videos by
 * passing each item's source path to Imaging.IsPhotoFootage, and these subsets are lazy iterators
 * that walk the event's lists again on every read. Replacing the attached event raises change
 * notifications for every event-derived property so bound views refresh together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.Media.Database;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    public class EventTileModel : ViewModelBase
    {
        private readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        private Event _attachedEvent;

        /// <summary>
        /// Empty means no override is set, so FootageInfo computes its text from the current photo
        /// and video counts.
        /// </summary>
        private string _footageInfo = string.Empty;

        /// <summary>
        /// Kept as a double for the progress value; SessionStatusText shows only its whole-number
        /// part.
        /// </summary>
        private double _sessionStatus;

        /// <summary>
        /// Display limit for EventName: a 25-character name becomes its first 20 characters plus
        /// "...", while a name of exactly 20 is returned unchanged.
        /// </summary>
        private const int NAME_MAX_LENGHT = 20;

        public EventTileModel(Event currEvent)
        {
            // Assigned through the property setters rather than the fields so the initial values
            // also raise their change notifications.
            AttachedEvent = currEvent;
            SessionStatus = 0;
        }

        public Event AttachedEvent
        {
            get
            {
                return _attachedEvent;
            }
            set
            {
                _attachedEvent = value;
                // Dependents are notified by name string, so a new property that reads
                // _attachedEvent refreshes in bindings only if its name is added to this list.
                RaisePropertyChanged("EventName");
                RaisePropertyChanged("FullEventName");
                RaisePropertyChanged("EventDate");
                RaisePropertyChanged("BestFootage");
                RaisePropertyChanged("Footage");
                RaisePropertyChanged("VideoFootage");
                RaisePropertyChanged("PhotoFootage");
                RaisePropertyChanged("FootageAmount");
                RaisePropertyChanged("SelectedFootage");
                RaisePropertyChanged("BestVideoFootage");
                RaisePropertyChanged("BestPhotoFootage");
                RaisePropertyChanged("BestFootageAmount");
                RaisePropertyChanged("IsNew");
                RaisePropertyChanged("FootageInfo");
            }
        }

        public string EventName
        {
            get
            {
                if (_attachedEvent.EventName.Length > NAME_MAX_LENGHT)
                {
                    return _attachedEvent.EventName.Substring(0, NAME_MAX_LENGHT) + "...";
                }

                return _attachedEvent.EventName;
            }
        }

        public string FullEventName
        {
            get
            {
                return _attachedEvent.EventName;
            }
        }

        public string EventDate
        {
            get
            {
                return _attachedEvent.EventDate.ToString();
            }
        }

        public string FootageInfo
        {
            get
            {
                // Setting FootageInfo to null or empty brings back the computed text, e.g. 3
                // photos and 2 videos give "3 PHOTOS  2 VIDEOS"; each read enumerates Footage
                // twice.
                if (string.IsNullOrEmpty(_footageInfo))
                {
                    return string.Format("{0} PHOTOS  {1} VIDEOS", PhotoFootage.Count(), VideoFootage.Count());
                }
                return _footageInfo;
            }
            set
            {
                _footageInfo = value;
                RaisePropertyChanged("FootageInfo");
            }
        }

        public IList<IMediaObjectBase> Footage
        {
            get
            {
                return _attachedEvent.Footage;
            }
        }

        public IList<IMediaObjectBase> BestFootage
        {
            get
            {
                return _attachedEvent.BestFootage;
            }
        }

        public IList<IMediaObjectBase> SelectedFootage
        {
            get
            {
                return _attachedEvent.SelectedFootage;
            }
        }

        public IEnumerable<IImageObject> PhotoFootage
        {
            get
            {
               // Lazy iterator: the cast runs during enumeration, so an item classified as a photo
               // that does not implement IImageObject throws InvalidCastException at that point.
               foreach (var photo in Footage)
                {
                    if (IsPhotoFootage(photo))
                    {
                        yield return (IImageObject)photo;
                    }
                }
            }
        }

        public IEnumerable<IVideoObject> VideoFootage
        {
            get
            {
                foreach (var video in Footage)
                {
                    // Anything not classified as a photo counts as video, so every such item has
                    // to implement IVideoObject for the cast to succeed.
                    if (!IsPhotoFootage(video))
                    {
                        yield return (IVideoObject)video;
                    }
                }
            }
        }

        public IEnumerable<IImageObject> BestPhotoFootage
        {
            get
            {
                // Applies the same photo test as PhotoFootage, but only to the event's BestFootage
                // list.
                foreach (var photo in BestFootage)
                {
                    if (IsPhotoFootage(photo))
                    {
                        yield return (IImageObject)photo;
                    }
                }
            }
        }

        public IEnumerable<IVideoObject> BestVideoFootage
        {
            get
            {
                foreach (var video in BestFootage)
                {
                    if (!IsPhotoFootage(video))
                    {
                        yield return (IVideoObject)video;
                    }
                }
            }
        }

        public int FootageAmount
        {
            get
            {
                // Counts photos and videos together, read directly from the list without applying
                // the photo test.
                return _attachedEvent.Footage.Count;
            }
        }

        public int BestFootageAmount
        {
            get
            {
                return _attachedEvent.BestFootage.Count;
            }
        }

        public bool IsNew
        {
            get
            {
                return _attachedEvent.IsNew;
            }
        }

        public string SessionStatusText
        {
            get
            {
                // The cast truncates toward zero, e.g. 42.7 gives "42" and -0.5 gives "0".
                return ((int)_sessionStatus).ToString();
            }
        }

        public double SessionStatus
        {
            get
            {
                return _sessionStatus;
            }
            set
            {
                _sessionStatus = value;
                // Both names are raised because the text form is derived from the same field.
                RaisePropertyChanged("SessionStatus");
                RaisePropertyChanged("SessionStatusText");
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        public bool IsPhotoFootage(IMediaObjectBase obj)
        {
            // Classification depends only on SrcPath, so items that share a path always fall into
            // the same subset.
            return Imaging.IsPhotoFootage(obj.SrcPath);
        }
    }
}
