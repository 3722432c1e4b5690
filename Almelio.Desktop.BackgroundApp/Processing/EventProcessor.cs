/*
 * Groups scanned footage into events. The folder watchdog reports each scanned folder. Its visible
 * items are filtered by path and by total duration, then split wherever consecutive capture times
 * are at least maxEventGap seconds apart. Each group that stays long enough after best-footage
 * selection is stored as an event with up to five tile thumbnails. The stored list is handed to
 * ExtractionCompleted subscribers in one of two ways: a 30-second timer does it as soon as any
 * event exists, or the scan's completion does; later completions send a reload message instead.
 * syncEvent makes the completion handler wait until folder processing has signalled, and
 * ReinitProcessor resets the hand-over state for a new scan.
 */
namespace Almelio.Desktop.BackgroundApp.Processing
{
  using GalaSoft.MvvmLight.Ioc;
  using GalaSoft.MvvmLight.Messaging;
  using GalaSoft.MvvmLight.Threading;
  using Almelio.Desktop.BackgroundApp.Caching;
  using Almelio.Desktop.BackgroundApp.Configuration;
  using Almelio.Desktop.BackgroundApp.Controls.Balloons;
  using Almelio.Desktop.BackgroundApp.Helpers;
  using Almelio.Desktop.BackgroundApp.Providers;
  using Almelio.Desktop.BackgroundApp.Services.MonitoringSystems;
  using Almelio.Desktop.Media.Database;
  using Almelio.Desktop.ReportingSystem;
  using NLog;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Timers;

  public class EventProcessor : IEventProcessor, IDisposable
  {
    /// <summary>
    /// Target count of tile thumbnails: selection by step yields four spaced items plus the last
    /// one, and short lists are padded with videos up to this count.
    /// </summary>
    const int minimalAmountOfThumbnails = 5;


    readonly Logger _log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Is used for multi-threaded extarction of footage from specified folders
    /// </summary>
    protected AutoResetEvent syncEvent = new AutoResetEvent(false);
    IFolderWatchdog _folderWatchdog;
    /// <summary>
    /// Holds the event list that EventsStore exposes and that folder processing fills.
    /// </summary>
    IEvents _eventsDb = new Events();

    EventsConfig _config;

    System.Timers.Timer _waitingTimer;

    /// <summary>
    /// True once the list has been handed over through ExtractionCompleted; it decides between
    /// hand-over and reload on scan completion and suppresses the scanning toast.
    /// </summary>
    public bool IsInitialized { get; set; }

    /// <summary>
    /// Gets the events store.
    /// </summary>
    public IList<Almelio.Desktop.Media.Database.Event> EventsStore
    {
      get { return _eventsDb.EventDb; }
    }

    public EventProcessor(IFolderWatchdog folderWatchdog, IConfigurationHost config)
    {
      _config = config.EventsParams;
      _folderWatchdog = folderWatchdog;


      IsInitialized = false;

      _folderWatchdog.ScanAborted += new ScanAbortedEventHandler(_folderWatchdog_ScanAborted);
      _folderWatchdog.ScanCompleted += new ScanCompletedEventHandler(_folderWatchdog_ScanCompleted);
      _folderWatchdog.ScanFolderFinished += new ScanFolderFinishedEventHandler(_folderWatchdog_ScanFolderFinished);

      EventsStore.Clear();
      // Polls every 30 seconds so events found during a long scan reach subscribers before the
      // scan completes; AutoReset keeps it ticking while the store is still empty.
      _waitingTimer = new System.Timers.Timer(30000);
      _waitingTimer.AutoReset = true;
      _waitingTimer.Elapsed += new ElapsedEventHandler((obj, state) =>
      {
        _log.Debug("Timer elapsed : events now {0}", EventsStore.Count());
        // Once any event exists, the list is handed over and the timer stops, so later scan
        // completions take the reload branch.
        if (EventsStore.Count > 0)
        {
          IsInitialized = true;
          _waitingTimer.Stop();
          OnExtractionCompleted(null, EventsStore);
        }
        else
        {
          _log.Debug("Proceeding with timer");
        }
      });
      _waitingTimer.Start();

      // MainViewModel asks for the scanning toast the first time the events screen opens. It is
      // shown while the scan has not handed over its events yet.
      Messenger.Default.Register<MessageFromMessenger>(this, Message.SHOW_SCANNING, m =>
      {
        if (!IsInitialized)
          NotificationService.ShowScanningToast(new ScanningViewModel());
      });

      // A change of the scan folders (Settings) gathers the events anew from the folders the
      // grabber config holds now; the events screen asks for them again on the same message.
      Messenger.Default.Register<NotificationMessage>(this, m =>
      {
        if (m.Notification == Message.REINIT_EVENTS.Notification)
        {
          // ReinitProcessor runs between Stop and Start, so the store is cleared and the timer
          // restarted before the new scan begins.
          _folderWatchdog.Stop();
          ReinitProcessor();
          _folderWatchdog.Start();
        }
      });

      // Registers a factory returning this instance, so resolving IEventProcessor from the default
      // container yields this object.
      SimpleIoc.Default.Register<IEventProcessor>(() => this);
    }

    void _folderWatchdog_ScanAborted()
    {
      // An aborted scan drops every event gathered so far from the database list.
      preventToSaveOldEvents();
    }

    public void SetOldEvents()
    {
      _eventsDb.SetEventsAsOld();
    }

    void preventToSaveOldEvents()
    {
      _eventsDb.EventDb.Clear();
    }

    /// <summary>
    /// Handles the ScanCompleted event of the _folderWatchdog control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="IStore" /> instance containing the event data.</param>
    void _folderWatchdog_ScanCompleted(object sender, IStore e)
    {
      // Blocks until a folder handler sets syncEvent; being an AutoResetEvent, the successful wait
      // also consumes that signal.
      syncEvent.WaitOne();
      _log.Info("event store count {0}, Is initialized {1}", EventsStore.Count().ToString(), IsInitialized.ToString());

      // First completion with events only hands the list over; first completion with none hands
      // over the empty list and shows the completed toast; after hand-over, subscribers get a
      // reload message plus the toast.
      if (!IsInitialized && EventsStore.Count > 0)
      {
        InitializeEventsList();
      }
      else if (!IsInitialized && EventsStore.Count == 0)
      {
        InitializeEventsList();
        ShowScanCompletedNotification();
      }
      else if (IsInitialized)
      {
        // Events found after the list was handed over reach the events screen through a reload.
        Messenger.Default.Send(Message.RELOAD_EVENTS);
        ShowScanCompletedNotification();
      }

      // The scan is over, so its scanning toast goes.
      DispatcherHelper.RunAsync(() => NotificationService.CloseNotification<ScanningViewModel>());
    }

    /// <summary>
    /// Stops the timer so it cannot hand the list over a second time, then marks the hand-over and
    /// raises ExtractionCompleted with EventsStore.
    /// </summary>
    private void InitializeEventsList()
    {
      IsInitialized = true;
      _waitingTimer.Stop();
      OnExtractionCompleted(null, EventsStore);
    }

    /// <summary>
    /// The toast is built on the UI dispatcher; its view model gets whether any event was added
    /// since the last ReinitProcessor.
    /// </summary>
    private void ShowScanCompletedNotification()
    {
      Action action = () =>
      {
        NotificationService.ShowScanningCompleteToast(new ScanCompletedViewModel(_isNewEventsFounded));
      };
      DispatcherHelper.RunAsync(action);
    }

    /// <summary>
    /// Handles the ScanFolderFinished event of the _folderWatchdog control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ScanFolderFinishedEventArgs" /> instance containing the event data.</param>
    void _folderWatchdog_ScanFolderFinished(object sender, ScanFolderFinishedEventArgs e)
    {
      // Hidden files are removed before clustering, so they never enter the duration checks or an
      // event.
      _folderWatchdog_ScanFolderCompleted(null, WithoutHiddenFiles(e.FolderDb));
    }

    /// <summary>
    /// The folder's footage without the files the user hid with their events.
    /// </summary>
    private Store WithoutHiddenFiles(Store store)
    {
      var hideEventHelper = new HideEventHelper();
      var visible = new Store();
      // A new Store is filled, and the watchdog's store is not modified here.
      foreach (var item in store.Content.Where(x => !hideEventHelper.IsHidden(x.SrcPath)))
      {
        visible.Add(item);
      }
      return visible;
    }

    /// <summary>
    /// Handles the ScanFolderCompleted event of the _folderWatchdog control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="store">The <see cref="Store" /> instance containing the event data.</param>
    void _folderWatchdog_ScanFolderCompleted(object sender, Store store)
    {
      // Clears any leftover signal so a ScanCompleted arriving meanwhile waits for this folder;
      // every exit path below sets it again.
      syncEvent.Reset();
      _log.Info("Starting events clustering... {0} items", store.AssetsAmount);

      // An empty store, for example one whose files were all hidden, returns at once, which also
      // keeps First() below from throwing.
      if (store.AssetsAmount == 0)
      {
        syncEvent.Set();
        return;
      }

      // The folder is the directory of the first item's path; the filters, score and event names
      // below use it for the whole store.
      string folder = Path.GetDirectoryName(store.Content.First().SrcPath);

      string[] avoidApps = new string[]
      {
        "digital photo professional",
        "photoshop",
        "paint",
        "inkscape",
        "imaging",
        @"c:\windows",
        "appdata"
      };

      // Paths are lowered before the substring test, so a path under ...\AppData\Local is skipped;
      // folders that pass must also reach minDirectoryDuration of content.
      if (avoidApps.Where(x => folder.ToLower().Contains(x)).Count() == 0)
      {
        uint dur = CalculateFolderDuration(store.Content);
        if (dur < _config.minDirectoryDuration)
        {
          _log.Debug("Omitting folder base {0} with {1} secs duration too small", folder, dur);
          syncEvent.Set();
          return;
        }

      }
      else
      {
        _log.Debug("Omitting folder base {0}  - in the list of avoid apps", folder);
        syncEvent.Set();
        return;
      }

      _log.Debug("Directory statistics for [{0}] folder:", folder);

      TimeSpan timeDiff = new TimeSpan();
      // The span from earliest to latest DateOfInterest, in days, feeds the same-day test and the
      // score.
      DateTime minDate = store.Content.Min(x => x.DateOfInterest);
      DateTime maxDate = store.Content.Max(x => x.DateOfInterest);
      timeDiff = maxDate - minDate;

      double DayDuration = timeDiff.TotalDays;


      _log.Debug("Event days number -  {0}", DayDuration);

      bool dirGoodName = false;
      // Any preferred name found in the lowered path sets the flag; config names are compared as
      // written, so only lower-case entries can match.
      foreach (var goodName in _config.preferDirectoryNames)
      {
        dirGoodName |= folder.ToLower().Contains(goodName);
      }
      _log.Debug("Directory name is good - {0}", dirGoodName);

      int nAssets = store.AssetsAmount;
      _log.Debug("Number of assets - {0}", nAssets);


      uint weightedFolderDur = 0; // account for the pics and the video quality
      bool hasVideo = false;
      bool hasHDvideo = false;
      VideoObject video;

      // Each ImageObject adds photoDuration; a video adds its full Duration when at least 1280x720
      // and a quarter otherwise, e.g. a Duration of 120 at 640x480 adds 30 (integer division).
      foreach (var item in store.Content)
      {
        if (item is ImageObject)
        {
          weightedFolderDur += _config.photoDuration;
        }

        if (item is VideoObject)
        {
          video = item as VideoObject;
          hasVideo = true;

          bool isVideoHD = (video.FrameWidth >= 1280 && video.FrameHeight >= 720);
          hasHDvideo |= isVideoHD;

          if (isVideoHD)
          {
            weightedFolderDur += video.Duration;
          }
          else
          {
            weightedFolderDur += video.Duration / 4;
          }
        }
      }
      _log.Debug("Has video - {0}", hasVideo);
      _log.Debug("Has HD video - {0}", hasHDvideo);

      _log.Debug("Weighted duration - {0}", weightedFolderDur);

      // A span of up to one day counts as the same day, even across midnight.
      bool isSameDay = DayDuration <= 1;

      _log.Debug("Is sameDay - {0}", isSameDay);

      /* We try to normalize the scores in a way that each folder with at least n_min photos and pass some filters
       * gets a minimal score. Additional points are added for the directory name, and other heuristics that make the event better.
       */

      double folderScore = Math.Pow(weightedFolderDur, 0.7) / Math.Sqrt(Math.Min(DayDuration, 30) + 0.5);

      // The base score grows with weighted duration to the power 0.7 and shrinks with the square
      // root of the span (capped at 30 days) plus 0.5, so a zero span does not divide by zero;
      // e.g. 100 weighted over 0.5 days gives 25.1 / 1 ≈ 25.1. Each matching trait then multiplies
      // it by its configured price, and at most one of the two video prices applies.
      if (dirGoodName)
        folderScore *= _config.dirNameIsGoodDirectoryPrice;
      if (hasVideo && !hasHDvideo)
        folderScore *= _config.hasVideoDirectoryPrice;
      if (hasHDvideo)
        folderScore *= _config.hasHDVideoDirectoryPrice;
      if (isSameDay && nAssets >= 2)
        folderScore *= _config.inSameDayDirectoryPrice;

      _log.Debug("Folder Score - {0:F2}", folderScore);

      
      // syncEvent stays reset while this folder's events are created, and setting it afterwards
      // releases a waiting ScanCompleted.
      syncEvent.Reset();
      CreateEventsFromFolder(folder, store);
      syncEvent.Set();
    }

    /// <summary>
    /// Splits the footage, ordered by DateOfInterest, into groups where each next item lies less
    /// than maxEventGap seconds after the previous one; e.g. with a gap of 3600, items at 10:00,
    /// 10:30 and 12:00 form two groups, since 12:00 is not before 10:30 + 1 h. Each group goes to
    /// ProcessPreEventList with its first item's time as event date.
    /// </summary>
    private void CreateEventsFromFolder(string folder, IStore store)
    {
      _log.Debug("Check folder {0}, items number {1}", folder, store.AssetsAmount);

      var orderedFootage = store.Content.OrderBy(x => x.DateOfInterest);
      var startEventDate = orderedFootage.Min(x => x.DateOfInterest);
      
      // The first item always falls before this bound, so the loop never flushes an empty group.
      var endEventDate = startEventDate.Add(new TimeSpan(0, 0, _config.maxEventGap));
      List<IMediaObjectBase> preEventList = new List<IMediaObjectBase>();

      foreach (var item in orderedFootage)
      {
        if (item.DateOfInterest >= endEventDate)
        {
          _log.Debug("Checking new event within time range {0}-{1}: , {2} items", startEventDate, endEventDate, preEventList.Count);
          ProcessPreEventList(preEventList, startEventDate, folder);
          preEventList.Clear();
          startEventDate = item.DateOfInterest;
        }

        _log.Debug("Adding {0} as pre event item", item.SrcPath);
        // The bound moves with every item, so the gap is measured from the previous item, not from
        // the event start.
        endEventDate = item.DateOfInterest.Add(new TimeSpan(0, 0, _config.maxEventGap));
        preEventList.Add(item);
      }


      // The caller never passes an empty store, so the list holds at least one item here.
      _log.Debug("Checking last event within time range {0}-{1}: , {2} items", startEventDate, preEventList.Last().DateOfInterest, preEventList.Count);
      ProcessPreEventList(preEventList, startEventDate, folder);
      preEventList.Clear();
    }

    /// <summary>
    /// A group becomes an event only if both its whole content and its best footage reach
    /// minEventDuration; the event keeps the whole group as Footage and draws its tile thumbnails
    /// from the whole group too.
    /// </summary>
    private void ProcessPreEventList(List<IMediaObjectBase> preEventList, DateTime eventDate, string folder)
    {
      if (_config.minEventDuration <= CalculateFolderDuration(preEventList))
      {
        IList<IMediaObjectBase> bestFootage = SelectBestFootage(preEventList);

        if (_config.minEventDuration <= CalculateFolderDuration(bestFootage))
        {
          string folderName = new DirectoryInfo(folder).Name;
          // One event is added for each configured folder whose string occurs in the folder path,
          // so a folder under none yields no event; it is named after the folder unless the
          // lowered name is in avoidDefaultEventNames, which uses the formatted date instead.
          foreach (string configFolder in ConfigService.GetFoldersFromConfig().ToArray())
          {
            if (folder.Contains(configFolder))
            {
              // Footage gets its own list through ToList because CreateEventsFromFolder clears
              // preEventList after this call.
              _eventsDb.AddEventObject(new Almelio.Desktop.Media.Database.Event()
              {
                EventDate = eventDate,
                EventName = _config.avoidDefaultEventNames.Contains(folderName.ToLower()) ? Utils.FormatDateForEventName(eventDate) : folderName,
                Footage = preEventList.ToList(),
                SelectedFootage = GetThumbnailsForEventTile(preEventList),
                IsNew = true
              });
              _isNewEventsFounded = true;
            }
          }
        }
        else
        {
          _log.Debug("Event rejected: not enough content for best footage - best footage duration = {0}", CalculateFolderDuration(bestFootage));
        }
      }
      else
      {
        _log.Debug("Event rejected: not enough content - event duration = {0}", CalculateFolderDuration(preEventList));
      }
    }

    /// <summary>
    /// Premium users get the premium counts and, as maximum duration, the session limit from their
    /// settings; others use the config limits. Photos are taken largest area first up to maxPhotos,
    /// their count times photoDuration is the photo share, and videos then fill what is left.
    /// </summary>
    public IList<IMediaObjectBase> SelectBestFootage(List<IMediaObjectBase> preEventList)
    {
      var maxPhotos = SingletonBase<UserInfoService>.Instance.IsUserPremium ? _config.maxNPhotosInPremiumEvent : _config.maxNPhotosInEvent;
      var maxVideos = SingletonBase<UserInfoService>.Instance.IsUserPremium ? _config.maxNVideosInPremiumEvent : _config.maxNVideosInEvent;
      var maxApproximatedDuration = SingletonBase<UserInfoService>.Instance.IsUserPremium ? SingletonBase<UserInfoService>.Instance.UserSettings.general.session_limit.max_duration : _config.maxVideoDurationInEvent;

      /* Rules for determine best footage:
       * 
       * Assets should sort by type. 
       * Videos should be taken until the maximum amount of videos is taken or the event duration is exceeded.
       * The rest should be dedecated to photos.
       * Then the system should check whether the total duration of best footage is lower than maximum allowed duration.
       * If not - remove last video and check again.
       * */

      var bestFootage = new List<IMediaObjectBase>();
      long footageDuration = 0;

      IEnumerable<IImageObject> imageObjects = preEventList.OfType<IImageObject>();
      foreach (var photo in imageObjects.OrderByDescending(img => img.Height * img.Width))
      {
        // Every photo is visited, but once maxPhotos are in the list the rest are passed over.
        if (bestFootage.OfType<IImageObject>().Count() < maxPhotos)
        {
          _log.Debug("image item to add {0}", photo.SrcPath);
          bestFootage.Add(photo);
        }
      }

      footageDuration = _config.photoDuration * bestFootage.Count;
      IEnumerable<IVideoObject> videoObjects = preEventList.OfType<IVideoObject>();
      if (videoObjects.Count() > 0)
      {
        bestFootage.AddRange(GetVideosForBestFootage(videoObjects, maxVideos, maxApproximatedDuration, footageDuration));
      }

      imageObjects = null;
      videoObjects = null;

      return bestFootage;
    }

    /// <summary>
    /// High-quality videos (either side at least highQualityVideoSize) are taken shortest first,
    /// trimmed to maxVideos, then trimmed from the longest end to fit the budget left after photos;
    /// with room left, low-quality ones follow shortest first. E.g. maxDuration 60, photos 20
    /// (budget 40), high-quality 10, 25, 30, maxVideos 3: 30 is dropped (65 &gt; 40), leaving 35;
    /// the total becomes 55, and a low-quality 3 brings it to 58 and three videos.
    /// </summary>
    private List<IVideoObject> GetVideosForBestFootage(IEnumerable<IVideoObject> allVideos, int maxVideos, int maxDuration, long currentDuration)
    {
      List<IVideoObject> list;

      IEnumerable<IVideoObject> videoItems = allVideos.Where(x => x.FrameHeight >= _config.highQualityVideoSize || x.FrameWidth >= _config.highQualityVideoSize);
      list = videoItems.OrderBy(y => y.Duration).ToList();
      // From here currentDuration holds the video budget, not the duration used so far.
      currentDuration = maxDuration - currentDuration;
      if (list != null)
      {
        while (list.Count - maxVideos > 0)
        {
          list.RemoveAt(list.Count() - 1);
        }

        // Removing from the end drops the longest remaining video first, since the list is in
        // ascending duration.
        while (list.Count > 0 && list.Sum(x => x.Duration) > currentDuration)
        {
          list.RemoveAt(list.Count() - 1);
        }
      }
      else
      {
        list = new List<IVideoObject>();
      }

      if (list.Count < maxVideos)
      {
        if (list.Sum(x => x.Duration) < currentDuration)
        {
          // From here the running total counts the photos (maxDuration less the video budget)
          // and the chosen videos, and is compared with the whole maxDuration.
          currentDuration = maxDuration - currentDuration + list.Sum(x => x.Duration);
          var lowQualityVideoItems = allVideos.Where(x => x.FrameHeight < _config.highQualityVideoSize && x.FrameWidth < _config.highQualityVideoSize);
          var additionalVideoItems = lowQualityVideoItems.OrderBy(y => y.Duration).ToList();

          if (additionalVideoItems != null)
          {
            foreach (var videoItem in additionalVideoItems)
            {
              // The test comes before adding, so the last video added may push the total over
              // maxDuration.
              if (list.Count() >= maxVideos || currentDuration > maxDuration)
              {
                break;
              }

              list.Add(videoItem);
              currentDuration += videoItem.Duration;
            }
          }

          // The loop stops at the first overshoot, so only the last added video can have crossed
          // maxDuration, and removing it brings the total back within the limit.
          if (currentDuration > maxDuration)
          {
            list.Remove(list.Last());
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Matches the concrete ImageObject and VideoObject types: each photo adds photoDuration, each
    /// video its Duration, any other item nothing, and an empty list gives 0.
    /// </summary>
    private uint CalculateFolderDuration(IEnumerable<IMediaObjectBase> list)
    {
      uint duration = 0;

      foreach (IMediaObjectBase item in list)
      {
        if (item is ImageObject)
        {
          duration += _config.photoDuration;
        }

        if (item is VideoObject)
        {
          duration += (item as VideoObject).Duration;
        }
      }


      _log.Debug("Calculated folder duration {0}", duration);
      return duration;
    }

    #region Events

    public event NewEventCreatedEventHandler NewEventCreated;

    /// <summary>
    /// Raises with this instance as sender whatever the sender argument is; the two other raisers
    /// below do the same.
    /// </summary>
    protected virtual void OnNewEventCreated(object sender, NewEventArgs e)
    {
      if (NewEventCreated != null)
      {
        NewEventCreated(this, e);
      }
    }

    #endregion

    /// <summary>
    /// Set when any event is added and cleared only by ReinitProcessor; the scan-completed toast
    /// reports it.
    /// </summary>
    bool _isNewEventsFounded;

    #region Public members

    /// <summary>
    /// Resets hand-over state, empties the store and drops every ExtractionCompleted subscriber, so
    /// listeners must subscribe again to receive the new list. The timer is stopped if running and
    /// started afresh, giving a full 30-second wait before its first poll.
    /// </summary>
    public void ReinitProcessor()
    {
      IsInitialized = false;
      _isNewEventsFounded = false;
      this.ExtractionCompleted = null;
      EventsStore.Clear();

      if (_waitingTimer.Enabled)
      {
        _waitingTimer.Stop();
      }
      _waitingTimer.Start();
    }

    #endregion

    #region IEventProcessor

    public event ExtactionCompletedEventHandler ExtractionCompleted;

    protected virtual void OnExtractionCompleted(object sender, IList<Almelio.Desktop.Media.Database.Event> e)
    {
      if (ExtractionCompleted != null)
      {
        ExtractionCompleted(this, e);
      }
    }

    public event EventHandler ProcessingCompleted;

    protected virtual void OnProcessingCompleted(object sender, EventArgs e)
    {
      if (ProcessingCompleted != null)
      {
        ProcessingCompleted(this, e);
      }
    }

    #endregion

    #region functions for getting list of thumbnails from media

    /// <summary>
    /// Four or more images get five picks spread over them. With no images, five or more videos are
    /// picked the same way with step count/5, while fewer are all taken and cycled up to five. With
    /// one to three images, all are taken and padded with cycled videos, e.g. two images and one
    /// video V give I1, I2, V, V, V. Each chosen item goes to ThumbnailCache.
    /// </summary>
    private List<IMediaObjectBase> GetThumbnailsForEventTile(IList<IMediaObjectBase> Footage)
    {
      List<IMediaObjectBase> collectionOfFootage = new List<IMediaObjectBase>();
      List<IImageObject> images = new List<IImageObject>(Footage.OfType<IImageObject>());
      List<IVideoObject> videos = new List<IVideoObject>(Footage.OfType<IVideoObject>());


      int thumbnailStep = (images.Count() / 4);
      if ((thumbnailStep > 0) || (images.Count() > minimalAmountOfThumbnails))
      {
        collectionOfFootage = FillCollectionWithSelectedThumbnails(thumbnailStep, images.Cast<IMediaObjectBase>());
      }
      else
      {
        int imgCount = images.Count();
        if (imgCount == 0)
        {
          thumbnailStep = (videos.Count() / minimalAmountOfThumbnails);
          if (thumbnailStep > 0)
          {
            collectionOfFootage = FillCollectionWithSelectedThumbnails(thumbnailStep, videos.Cast<IMediaObjectBase>()).ToList();
          }
          else
          {
            collectionOfFootage = FillCollectionWithSelectedThumbnailsToEnd(videos.Cast<IMediaObjectBase>(), videos).ToList();
          }
        }
        else
        {
          collectionOfFootage = FillCollectionWithSelectedThumbnailsToEnd(images.Cast<IMediaObjectBase>(), videos).ToList();
        }
      }
      images = null;
      videos = null;

      foreach (var item in collectionOfFootage)
      {
        ThumbnailCache.CacheItem(item);
      }

      return collectionOfFootage;
    }

    /// <summary>
    /// Takes indexes 0, step, 2·step and 3·step, then the last item, giving five; e.g. ten images
    /// with step 2 give indexes 0, 2, 4, 6 and 9. Callers pass a step of at least 1 with at least
    /// four items, so 3·step stays below the count.
    /// </summary>
    private List<IMediaObjectBase> FillCollectionWithSelectedThumbnails(int step, IEnumerable<IMediaObjectBase> footageCollection)
    {
      var collectionOfFootage = new List<IMediaObjectBase>();

      int iter = 0;
      for (int idx = 0; idx < 4; idx++)
      {
        collectionOfFootage.Add(footageCollection.ElementAt(iter));
        if (idx == 3)
        {
          collectionOfFootage.Add(footageCollection.ElementAt(footageCollection.Count() - 1));
          break;
        }
        iter += step;
      }
      return collectionOfFootage;
    }

    /// <summary>
    /// Copies all media; if that is fewer than five and there are videos, appends videos from the
    /// start of videoCollection, wrapping to its first item, until there are five. With no media
    /// and no videos the result is empty.
    /// </summary>
    private List<IMediaObjectBase> FillCollectionWithSelectedThumbnailsToEnd(IEnumerable<IMediaObjectBase> collectionOfMedia,
                                                                             IEnumerable<IVideoObject> videoCollection)
    {
      List<IMediaObjectBase> collectionOfFootage = new List<IMediaObjectBase>();

      for (int idx = 0; idx < collectionOfMedia.Count(); idx++)
      {
        collectionOfFootage.Add(collectionOfMedia.ElementAt(idx));
      }
      if (collectionOfFootage.Count() < minimalAmountOfThumbnails && videoCollection.Any())
      {
        int count = collectionOfFootage.Count();
        int iter = 0;
        while (count < minimalAmountOfThumbnails)
        {
          if (iter < videoCollection.Count())
          {
            collectionOfFootage.Add(videoCollection.ElementAt(iter));
            iter++;
          }
          else
          {
            iter = 0;
            collectionOfFootage.Add(videoCollection.ElementAt(iter));
            iter++;
          }
          count++;
        }
      }

      return collectionOfFootage;
    }

    #endregion


    #region unused
    public void Start() { }

    public void Stop() { }
    #endregion

    #region Dispose
    /// <summary>
    /// Stops the 30-second polls, detaches the three watchdog handlers and removes every Messenger
    /// registration of this instance.
    /// </summary>
    public void Dispose()
    {
      _waitingTimer.Dispose();
      _folderWatchdog.ScanAborted -= _folderWatchdog_ScanAborted;
      _folderWatchdog.ScanCompleted -= _folderWatchdog_ScanCompleted;
      _folderWatchdog.ScanFolderFinished -= _folderWatchdog_ScanFolderFinished;
      Messenger.Default.Unregister(this);
    }
    #endregion

  }
}
