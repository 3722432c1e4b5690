/*
 * Rotates footage thumbnails across every registered event tile. One shared timer fires every 700
 * ms. On each tick it picks one registered view model at random, avoiding the previous pick when
 * another is available. That model then swaps one of its four shown thumbnails for the footage
 * index not currently on screen, and raises the matching "ThumbN" change. Register and Unregister
 * guard the shared list with the same lock the timer uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Almelio.Desktop.Media.Database;
using System.Diagnostics;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
  public class BaseEventTileViewModel : GalaSoft.MvvmLight.ViewModelBase
  {
    protected readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// The footage indices 0 to 4 add up to 10, so subtracting the four shown indices leaves the
    /// one index that is off screen.
    /// </summary>
    private const int allThumbs = 10;
    private const int minimalAmountOfThumbnails = 5;
    private readonly string _propertyName = "Thumb";

    #region Gallery

    /// <summary>
    /// Slots 0 to 3 hold the footage indices that Thumb0 to Thumb3 read.
    /// </summary>
    private int[] currentTiles = { 0, 1, 2, 3, 4 };
    /// <summary>
    /// The order in which slots are replaced, one slot per turn, starting again from the beginning
    /// after the last entry.
    /// </summary>
    List<int> _shuffleSequence = new List<int>() { 0, 3, 2, 1 };
    private int _shuffleSequenceIndex = 0;
    public int CURRENT_GALLERY_IMAGE_AMOUNT;

    static BaseEventTileViewModel()
    {
      // Fires once straight away and then every 700 ms on a thread-pool thread, shared by all
      // instances.
      _GalleryTimer = new Timer(OnGalleryChange, null, 0, 700);
    }

    #endregion

    #region ctors

    public BaseEventTileViewModel(BaseEventTileViewModel baseObj)
    {
      // Shares the same EventTileModel instance as the source tile.
      CurrentEventModel = baseObj.CurrentEventModel;
      CURRENT_GALLERY_IMAGE_AMOUNT = 5;
    }
    public BaseEventTileViewModel(Event item)
    {
      CurrentEventModel = new EventTileModel(item);
      CURRENT_GALLERY_IMAGE_AMOUNT = 5;
    }

    #endregion

    #region tiles handling

    public string Thumb0
    {
      get
      {
        // SelectedFootage needs at least five items, because any slot can hold index 4; with
        // fewer, ElementAt throws ArgumentOutOfRangeException.
        return CurrentEventModel.SelectedFootage.ElementAt(currentTiles[0]).SrcPath;
      }
    }
    public string Thumb1
    {
      get
      {
        return CurrentEventModel.SelectedFootage.ElementAt(currentTiles[1]).SrcPath;
      }
    }
    public string Thumb2
    {
      get
      {
        return CurrentEventModel.SelectedFootage.ElementAt(currentTiles[2]).SrcPath;
      }
    }
    public string Thumb3
    {
      get
      {
        return CurrentEventModel.SelectedFootage.ElementAt(currentTiles[3]).SrcPath;
      }
    }

    #endregion

    #region download

    private void Thumb_DownloadCompleted(object sender, EventArgs e)
    {
      _log.Debug("Thumb download completed");
    }
    #endregion

    #region Registration\Unregistration

    private static readonly IList<BaseEventTileViewModel> RegisteredModels = new List<BaseEventTileViewModel>();
    public static void Register(BaseEventTileViewModel tileModel)
    {
      lock (RegisteredModels)
      {
        RegisteredModels.Add(tileModel);
      }
    }

    public static void Unregister(BaseEventTileViewModel tileModel)
    {
      lock (RegisteredModels)
      {
        RegisteredModels.Remove(tileModel);
        // The model is removed before Cleanup, and the lock is held, so no tick can pick it during
        // or after cleanup.
        tileModel.Cleanup();
      }
    }

    #endregion

    #region Gallery changing

    private static readonly Timer _GalleryTimer;
    /// <summary>
    /// Index in RegisteredModels of the previous tick's pick; -1 before the first pick.
    /// </summary>
    private static int _LastWinner = -1;

    private static void OnGalleryChange(object state)
    {
      try
      {
        lock (RegisteredModels)
        {
          if (RegisteredModels.Count > 0)
          {
            // With a single registered model whose index matches _LastWinner, this is empty and
            // the else branch picks that model again.
            var candidates = Enumerable.Range(0, RegisteredModels.Count).Where(i => i != _LastWinner);
            if (candidates.Count() > 0)
            {
              var winner = RegisteredModels.ElementAt(candidates.ElementAt( new Random().Next(0,candidates.Count())));
              winner.onGalleryChange(state, new EventArgs());
              _LastWinner = RegisteredModels.IndexOf(winner);
            }
            else
            {
              RegisteredModels.First().onGalleryChange(state, new EventArgs());
            }
          }
        }
      }
      catch (Exception)
      {
        // Swallow. The timer will attempt again shortly
      }
    }

    private void onGalleryChange(object state, EventArgs e)
    {
      int winner = 0;
      int lastShuffle = 0;

      try
      {
        var shuffle = Enumerable.Range(0, CurrentEventModel.SelectedFootage.Count);
        // Wraps the cursor, so the slots are replaced in the order 0, 3, 2, 1, 0, and so on.
        if (_shuffleSequenceIndex == _shuffleSequence.Count) _shuffleSequenceIndex = 0;
        winner = _shuffleSequence[_shuffleSequenceIndex];

        _shuffleSequenceIndex++;

        // Starting from {0,1,2,3}: spare = 10 - 6 = 4, and slot 0 becomes 4. The next turn gives
        // 10 - (4+1+2+3) = 0, and slot 3 becomes 0.
        int spareIndex = allThumbs - currentTiles[0] - currentTiles[1] - currentTiles[2] - currentTiles[3];

        currentTiles[winner] = spareIndex;
        if (winner < 4)
          RaisePropertyChanged(_propertyName + winner);
      }
      catch (ArgumentOutOfRangeException exception)
      {
        _log.Warn("Thumbnail change not succeed {0}->{1}: {2}", winner, lastShuffle, exception);
      }
    }

    #endregion

    #region Properties

    private BaseEventTileViewModel _currentTileVM;
    private EventTileModel _currentEventModel;

    public BaseEventTileViewModel CurrentTileVM
    {
      get
      {
        return _currentTileVM;
      }
      set
      {
        _currentTileVM = value;
        RaisePropertyChanged("CurrentTileVM");
      }
    }

    public EventTileModel CurrentEventModel
    {
      get
      {
        return _currentEventModel;
      }
      set
      {
        _currentEventModel = value;
        RaisePropertyChanged("CurrentEventModel");
      }
    }
    #endregion

  }
}
