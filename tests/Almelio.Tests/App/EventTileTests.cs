/*
 * Exercises the event tile view models without WPF. It checks the property names raised when a
 * tile's event is swapped, that the create-session command refuses a second click, and that a
 * MovieCreated message returns an in-progress tile to its normal view. Shared singletons
 * (NetworkStatusServiceUpdated, SimpleIoc, Messenger) are patched or reset and then restored, so
 * the collection's other tests see them unchanged.
 */
using System.Collections.Generic;
using System.Reflection;
using Almelio.Desktop.BackgroundApp;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.BackgroundApp.Controls;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.ViewModel;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.Media.Database;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Almelio.Tests.App
{
    /// <summary>
    /// The event tiles of the EVENTS screen, through their view models (the views need WPF).
    /// </summary>
    [Collection("AppData")]
    public class EventTileTests
    {
        private static Event NewEvent(string name)
        {
            // Footage is an empty list, not null, so tile code that reads it has something to
            // enumerate.
            return new Event { EventName = name, Footage = new List<IMediaObjectBase>() };
        }

        [Fact]
        public void SwappingTheEventRaisesTheTilesPropertiesByTheirNames()
        {
            var model = new EventTileModel(NewEvent("Old"));
            var raised = new List<string>();
            model.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            model.AttachedEvent = NewEvent("New");
            // Each raised name must match a real property, which catches a misspelled string in a
            // PropertyChanged call.
            Assert.All(raised, name => Assert.NotNull(typeof(EventTileModel).GetProperty(name)));
            Assert.Contains("FullEventName", raised);
            Assert.Contains("PhotoFootage", raised);
            Assert.Contains("BestPhotoFootage", raised);
        }

        /// <summary>
        /// Always reports the machine as online, so the command's connectivity check passes
        /// whatever the real network state.
        /// </summary>
        private class Online : NETWORKLIST.INetworkListManager
        {
            public bool IsConnectedToInternet { get { return true; } }
        }

        [Fact]
        public void CreateSessionRefusesASecondClickWhileTheFirstIsStarting()
        {
            // Swaps the service's private m_nlm by reflection; the finally block puts the original
            // back because the instance is shared.
            var nlmField = typeof(NetworkStatusServiceUpdated).GetField("m_nlm", BindingFlags.NonPublic | BindingFlags.Instance);
            var nlm = nlmField.GetValue(NetworkStatusServiceUpdated.Instance);
            nlmField.SetValue(NetworkStatusServiceUpdated.Instance, new Online());
            try
            {
                // The command's worker needs WPF, so here it never gets as far as the settings.
                var tile = new NormalEventTileViewModel(NewEvent("Trip"));
                Assert.True(tile.CreateSessionCmd.CanExecute(null));
                tile.CreateSessionCmd.Execute(null);
                // Execute has started work that cannot finish without WPF, so the command must
                // stay disabled for a second click.
                Assert.False(tile.CreateSessionCmd.CanExecute(null));
            }
            finally
            {
                nlmField.SetValue(NetworkStatusServiceUpdated.Instance, nlm);
            }
        }

        [Fact]
        public void MovieCreatedResetsItsInProgressTileBesideThePlaceholder()
        {
            Messenger.Reset();
            SimpleIoc.Default.Reset();
            SimpleIoc.Default.Register<IApiClient>(() => null);
            var config = new ConfigurationHost();
            var folderWatchdog = new FolderWatchdog(config);
            using (var processor = new EventProcessor(folderWatchdog, config))
            {
                try
                {
                    // The model is built only for what its constructor does; the reference is not
                    // kept.
                    new EventModel(new DriveWatchdog(config), folderWatchdog, processor);
                    var screen = new EventsSimpleLayoutViewModel();
                    var tile = new NormalEventTileViewModel(NewEvent("Trip"));
                    // 42 is the session id the message below must match, sent there as the string
                    // "42".
                    tile.CurrentTileVM = new InProgressEventTileViewModel(tile, 42, null);
                    screen.EventList = new ResizableListViewModel(new List<Event>());
                    // The placeholder comes first, so the handler has to pass over an entry that
                    // is not an event tile.
                    screen.EventList.ControlList.Add(new MakeFirstMovieViewModel());
                    screen.EventList.ControlList.Add(tile);

                    Messenger.Default.Send(new VideoItem { vsid = "42" }, NotificationType.MovieCreated);
                    // CurrentTileVM points back at the tile itself, meaning the in-progress view
                    // was dropped.
                    Assert.Same(tile, tile.CurrentTileVM);
                }
                finally
                {
                    Messenger.Reset();
                    SimpleIoc.Default.Reset();
                }
            }
        }
    }
}
