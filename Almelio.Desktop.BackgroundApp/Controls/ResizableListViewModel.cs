/*
 * Builds the observable list of tile view models that a tile list shows, from footage, a single
 * event, a list of events, videos, themes or tracks. The two footage constructors put an
 * AddFootageTileViewModel first. Paths added to that tile's SelectedItems come back through
 * SelectedItems_CollectionChanged and AddFootageTileToList, which refuses a second tile with the
 * same source path. Each footage tile's PropertyChanged goes to tile_PropertyChanged, which
 * reports selection changes to listeners as +1 or -1 through SelectTileEvent. The other
 * constructors only wrap each record in a matching tile view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Almelio.Desktop.Media.Database;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.View;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// A footage tile was selected (counter +1) or unselected (counter -1).
    /// </summary>
    public delegate void SelectTileHandler(object sender, int counter);

    internal class ResizableListViewModel : ViewModelBase
    {
        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backing store for ControlList; every constructor creates a fresh collection before
        /// filling it, so it is never null after construction.
        /// </summary>
        private ObservableCollection<ViewModelBase> _controlList;


        /// <summary>
        /// Raised only by tile_PropertyChanged with +1 or -1, so a listener can keep a running
        /// count of selected footage tiles by adding the counter.
        /// </summary>
        public event SelectTileHandler SelectTileEvent;

      
        #region Constructors

        //* Received from Select Footage
        public ResizableListViewModel(IList<IMediaObjectBase> footage)
        {
            _controlList = new ObservableCollection<ViewModelBase>();

            // The add-footage tile sits at index 0, ahead of every footage tile added later.
            var addFootageTile = new AddFootageTileViewModel();
            // New paths placed in the add tile's SelectedItems arrive here and are turned into
            // footage tiles asynchronously.
            addFootageTile.SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;

            _controlList.Add(addFootageTile);

            FootageTileViewModel tile;
            foreach (var mediaItem in footage)
            {
                tile = null;
                // Any item that is not an IVideoObject is cast to IImageObject; an item that is
                // neither makes the cast throw InvalidCastException and ends the constructor.
                if (mediaItem is IVideoObject)
                {
                    tile = new FootageTileViewModel((IVideoObject) mediaItem);
                }
                else
                {
                    tile = new FootageTileViewModel((IImageObject)mediaItem);
                }

                // Subscribing lets later IsSelected changes on this tile reach SelectTileEvent.
                tile.PropertyChanged += tile_PropertyChanged;
                _controlList.Add(tile);
            }
        }

        //* Received from EditEventViewModel
        public ResizableListViewModel(Event selectedEvent)
        {
            _controlList = new ObservableCollection<ViewModelBase>();
            
            var addFootageTile = new AddFootageTileViewModel();
            addFootageTile.SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;

            _controlList.Add(addFootageTile);

            // The event processor comes from the SimpleIoc default container, and
            // SelectBestFootage runs synchronously here, before any footage tile exists.
            var eventProc = SimpleIoc.Default.GetInstance<IEventProcessor>();
            var bestFootage = eventProc.SelectBestFootage(selectedEvent.Footage.ToList());

            // Footage tiles are added later on the UI dispatcher, so right after the constructor
            // returns ControlList may still hold only the add-footage tile.
            DispatcherHelper.RunAsync(()=>
                                          {
                                              
                                              FootageTileViewModel tile;
                                              foreach (var mediaItem in selectedEvent.Footage)
                                              {

                                                  tile = new FootageTileViewModel(mediaItem);
                                                  // The best-footage subset sets each tile's initial
                                                  // selection. For example, an event with 5 items of
                                                  // which SelectBestFootage returns 2 gives 2
                                                  // preselected tiles and 3 unselected ones.
                                                  if (bestFootage.Contains(mediaItem))
                                                  {
                                                      tile.IsSelected = true;
                                                  }
                                                  else
                                                  {
                                                      tile.IsSelected = false;
                                                  }

                                                  // The handler is attached after IsSelected is set,
                                                  // so these initial selections raise no
                                                  // SelectTileEvent; only later toggles are counted.
                                                  tile.PropertyChanged += tile_PropertyChanged;
                                                  _controlList.Add(tile);
                                              }

                                          });

        
        }

        /// <summary>
        /// Maps a change named "IsSelected" while the tile is selected to +1, and a change named
        /// "IsNotSelected" while it is unselected to -1; any other property name raises nothing.
        /// </summary>
        private void tile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FootageTileViewModel tile = sender as FootageTileViewModel;

            if (e.PropertyName == "IsSelected")
            {
                if (tile.IsSelected)
                {
                    SelectTileEvent(this, 1);
                }
            }

            if (e.PropertyName == "IsNotSelected")
            {
                if (!tile.IsSelected)
                {
                    SelectTileEvent(this, -1);
                }
            }
           
        }

        /// <summary>
        /// Each entry in NewItems is treated as a file path string, which
        /// MediaObjectFactory.CreateNew turns into a media object. Tile creation is posted
        /// asynchronously to the application dispatcher so the list changes on the UI thread.
        /// </summary>
        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _log.Debug("Add new items collection changed");
            Application.Current.Dispatcher.InvokeAsync(()=>
                                                           {
                                                               foreach (string newItem in e.NewItems)
                                                               {
                                                                   AddFootageTileToList(MediaObjectFactory.CreateNew(newItem));
                                                               }
                                                           });
        }

        //Called from drag event or File browse event
        public void AddFootageTileToList(IMediaObjectBase item)
        {
            try
            {
                // The tile is built before the duplicate check, so the SrcPath compared is the one
                // the new tile exposes.
                var tile = new FootageTileViewModel(item);

                // A tile counts as a duplicate when an existing footage tile has the same SrcPath.
                // Dropping the same file twice leaves one tile and shows a notification for the
                // second drop.
                if (_controlList.OfType<FootageTileViewModel>() != null && _controlList.OfType<FootageTileViewModel>().
                                                                                FirstOrDefault(footagetile => footagetile.MediaObject.SrcPath ==
                                                                                                              tile.MediaObject.SrcPath) != null)
                {
                    // The notification is skipped while an AddFootagePopUp window is already open,
                    // so several duplicates in one batch do not each open a dialog.
                    var isPopupOpen = Utils.IsWindowOpened<AddFootagePopUp>("");
                    if (isPopupOpen == false)
                    {
                        ShowNotification(string.Format("File already selected: {0}", Path.GetFileName(tile.MediaObject.SrcPath)));
                    }

                    tile = null;
                }
                else
                {
                    // Only tiles that pass the duplicate check are wired to tile_PropertyChanged
                    // and appended to the list.
                    tile.PropertyChanged += tile_PropertyChanged;
                    _log.Debug("Adding {0}", item.SrcPath);

                    _controlList.Add(tile);
                }
            }
            //Unsupported items are not opened
            catch (IOException e)
            {
                _log.Error("Failed to open footage item:", e);
                // An IOException while building or adding the tile is logged and reported in an
                // asynchronous message dialog on the main window, which must be a MetroWindow for
                // the cast to succeed; other exception types propagate to the caller.
                DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow,
                                               "File open error",
                                               string.Format("Unsupported media item format: {0}", e.Message));
            }
        }

        /// <summary>
        /// Shows the message in a modal AddFootagePopUp; ShowDialog blocks the caller until the
        /// popup is closed.
        /// </summary>
        private void ShowNotification(string message)
        {
            var vm = new NotificationViewModel("OOPS...", message, string.Empty);

            new AddFootagePopUp
            {
                DataContext = vm
            }.ShowDialog();
            return;
        }

       

        //* Received from File Browser
        public ResizableListViewModel()
        {
            // Starts with an empty list, with no add-footage tile and no subscriptions; items come
            // only through AddFootageTileToList or by replacing ControlList.
            _controlList = new ObservableCollection<ViewModelBase>();
        }

        //* Received from ViewModelLocator init events
        public ResizableListViewModel(IEnumerable<Event> eventsDb)
        {
            // One NormalEventTileViewModel per event, in input order, with no selection wiring.
            _controlList = new ObservableCollection<ViewModelBase>();

            foreach (Event eventItem in eventsDb)
            {
                _log.Debug("Adding list item of type {0}, eventName: {1}", eventItem.GetType().Name, eventItem.EventName);
                _controlList.Add(new NormalEventTileViewModel(eventItem));
            }
        }

        //* Received from ViewModelLocator.init
        public ResizableListViewModel(List<VideoItem> movieDb)
        {
            _controlList = new ObservableCollection<ViewModelBase>();
            foreach (var movie in movieDb)
            {
                // Videos with status PRCS get an in-progress tile; every other status gets a
                // regular MovieTileViewModel.
                if (movie.status == VIDEO_STATUS.PRCS)
                {
                    _controlList.Add(new MovieInProgressTileViewModel(movie));
                }
                else
                {
                    _controlList.Add(new MovieTileViewModel(movie));
                }
            }
        }

        /// <summary>
        /// Wraps each theme in a ThemeTileViewModel, in input order.
        /// </summary>
        public ResizableListViewModel(IList<Theme> themeDb)
        {
            _controlList = new ObservableCollection<ViewModelBase>();
            foreach (var theme in themeDb)
            {
                _controlList.Add(new ThemeTileViewModel(theme));
            }
        }

        /// <summary>
        /// Wraps each track in a TrackTileViewModel, in input order.
        /// </summary>
        public ResizableListViewModel(IList<Track> trackDb)
        {
            _controlList = new ObservableCollection<ViewModelBase>();
            foreach (Track track in trackDb)
            {
                _controlList.Add(new TrackTileViewModel(track));
            }
        }
        #endregion



        /// <summary>
        /// Adding to or removing from this collection notifies the view through its own
        /// CollectionChanged. The setter replaces the whole collection and raises PropertyChanged
        /// for ControlList.
        /// </summary>
        public ObservableCollection<ViewModelBase> ControlList
        {
            get
            {
                return this._controlList;
            }
            set
            {
                this._controlList = value;
                this.RaisePropertyChanged(() => this.ControlList);
            }
        }
    }
}
