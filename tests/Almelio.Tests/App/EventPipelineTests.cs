/*
 * Runs the real scan chain end to end over a temporary media tree. Each test empties the SimpleIoc
 * container, registers IApiClient with a factory that yields null, and builds ConfigurationHost,
 * FolderWatchdog, EventProcessor and EventModel in that order. It asks the model for events before
 * starting the watchdog and processor, so the request is already waiting when extraction ends.
 * Answers come through the Begin/End callback pair. The tests check how footage is split into
 * events, that an event is handed out as new only once, and that changing scan folders in settings
 * brings a fresh answer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Almelio.Desktop.BackgroundApp;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.BackgroundApp.Controls.SettingsForm;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.Media.Database;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace Almelio.Tests.App
{
    /// <summary>
    /// The startup chain of App: folder watchdog -> event processor -> event model.
    /// </summary>
    [Collection("AppData")]
    public class EventPipelineTests
    {
        [Fact]
        public void ScannedFootageIsGroupedIntoEventsHandedOnOnceAsNew()
        {
            using (var tree = new MediaTree())
            {
                var day1 = new DateTime(2021, 6, 12, 10, 0, 0);
                var day2 = day1.AddDays(1);
                var day3 = day1.AddDays(5);
                var beach = tree.Dir("Beach Day");
                for (int i = 0; i < 4; i++)
                {
                    // Both sizes are at or above the 1000 px minimums that WriteGrabberConfig
                    // writes, so all eight photos count.
                    tree.Photo(beach, "d1_" + i + ".jpg", 1200, 1000, day1.AddMinutes(10 * i));
                    tree.Photo(beach, "d2_" + i + ".jpg", 1200, 1000, day2.AddMinutes(10 * i));
                }
                // The clip is 45 minutes into day1, so it joins the day1 event.
                tree.Clip(beach, "d1.mp4", day1.AddMinutes(45));
                // 300x300 is below the 1000 px minimums, so this photo is left out; the day1 count
                // of 5 depends on that.
                tree.Photo(beach, "icon.jpg", 300, 300, day1);
                var pictures = tree.Dir("Pictures");
                for (int i = 0; i < 4; i++)
                    tree.Photo(pictures, "p" + i + ".jpg", 1000, 1000, day3.AddMinutes(i));
                // The second search folder does not exist, and the scan is expected to go on past
                // it.
                tree.WriteGrabberConfig(tree.Root, System.IO.Path.Combine(tree.Root, "missing"));

                SimpleIoc.Default.Reset();
                SimpleIoc.Default.Register<IApiClient>(() => null);
                var config = new ConfigurationHost();
                var folderWatchdog = new FolderWatchdog(config);
                var processor = new EventProcessor(folderWatchdog, config);
                var driveWatchdog = new DriveWatchdog(config);
                var model = new EventModel(driveWatchdog, folderWatchdog, processor);

                var handedOn = new ManualResetEventSlim();
                int calls = 0;
                // The request is made before Start so it is answered when extraction completes;
                // calls counts how often the model answers.
                IAsyncResult first = model.BeginGetEventsAsync(null, r => { calls++; handedOn.Set(); }, null);
                folderWatchdog.Start();
                processor.Start();
                // A false result means the model never answered within 60 seconds.
                Assert.True(handedOn.Wait(TimeSpan.FromSeconds(60)));
                // Sorting by date gives the fixed order day1, day2, day3 that the assertions below
                // index into.
                List<Event> events = model.EndGetEventsAsync(first).OrderBy(e => e.EventDate).ToList();

                // The Pictures event is named by Utils.FormatDateForEventName for day3, not by its
                // folder's name.
                Assert.Equal(new[] { "Beach Day", "Beach Day", Utils.FormatDateForEventName(day3) }, events.Select(e => e.EventName));
                Assert.Equal(new[] { day1, day2, day3 }, events.Select(e => e.EventDate));
                // 4 photos plus the clip make 5 on day1, and day2 and Pictures have 4 photos each.
                Assert.Equal(new[] { 5, 4, 4 }, events.Select(e => e.Footage.Count));
                Assert.All(events, e => Assert.True(e.IsNew));
                Assert.Contains(events[0].Footage, m => m is IVideoObject);

                // Asked again, the same events are no longer new (the model marks them old after its callback returns).
                SpinWait.SpinUntil(() => processor.EventsStore.All(e => !e.IsNew), TimeSpan.FromSeconds(10));
                // Nothing is new any more, so this request is answered with an empty list, and its
                // callback leaves calls untouched.
                IAsyncResult second = model.BeginGetEventsAsync(null, r => { }, null);
                Assert.Empty(model.EndGetEventsAsync(second));
                Assert.Equal(1, calls);
                // The store still holds all three events; only their new flag changed.
                Assert.Equal(3, processor.EventsStore.Count);
                SimpleIoc.Default.Reset();
            }
        }

        /// <summary>
        /// A processor whose extraction can be completed again, as its waiting timer and the scan's
        /// end both complete it when they meet.
        /// </summary>
        private class RepeatingProcessor : EventProcessor
        {
            public RepeatingProcessor(FolderWatchdog folderWatchdog, ConfigurationHost config) : base(folderWatchdog, config) { }
            /// <summary>
            /// Raises extraction completion with the store as it stands, so the test can complete
            /// it as often as it likes with no scan running.
            /// </summary>
            public void Complete() { OnExtractionCompleted(this, EventsStore); }
        }

        [Fact]
        public void AnEarlyRequestIsAnsweredOnceThoughExtractionCompletesTwice()
        {
            // Starts from an empty container so a processor or model left registered by another
            // test does not interfere.
            SimpleIoc.Default.Reset();
            SimpleIoc.Default.Register<IApiClient>(() => null);
            var config = new ConfigurationHost();
            var folderWatchdog = new FolderWatchdog(config);
            using (var processor = new RepeatingProcessor(folderWatchdog, config))
            {
                var model = new EventModel(new DriveWatchdog(config), folderWatchdog, processor);
                int calls = 0;
                // Asked before any completion, so the request waits; the two Complete calls below
                // must answer it once, not twice.
                model.BeginGetEventsAsync(null, r => calls++, null);
                processor.Complete();
                processor.Complete();
                Assert.Equal(1, calls);
            }
            SimpleIoc.Default.Reset();
        }

        [Fact]
        public void ScanFoldersChangedInSettingsAreScannedAgain()
        {
            using (var tree = new MediaTree())
            {
                var day = new DateTime(2021, 6, 12, 10, 0, 0);
                var beach = tree.Dir("Beach Day");
                var party = tree.Dir("Party");
                for (int i = 0; i < 4; i++)
                {
                    tree.Photo(beach, "b" + i + ".jpg", 1200, 1000, day.AddMinutes(10 * i));
                    tree.Photo(party, "p" + i + ".jpg", 1200, 1000, day.AddDays(3).AddMinutes(10 * i));
                }
                // Only Beach Day is a search folder at first; Party is added later through the
                // settings.
                tree.WriteGrabberConfig(beach);

                Messenger.Reset();
                SimpleIoc.Default.Reset();
                SimpleIoc.Default.Register<IApiClient>(() => null);
                var config = new ConfigurationHost();
                var folderWatchdog = new FolderWatchdog(config);
                var processor = new EventProcessor(folderWatchdog, config);
                var model = new EventModel(new DriveWatchdog(config), folderWatchdog, processor);
                // Each answer is queued as a sorted name array, so next() takes them in order
                // whatever thread the callback runs on.
                var handedOut = new BlockingCollection<string[]>();
                AsyncCallback receive = r => handedOut.Add(model.EndGetEventsAsync(r).Select(e => e.EventName).OrderBy(n => n).ToArray());
                Func<string[]> next = () =>
                {
                    string[] names;
                    // Fails with a message instead of blocking forever if no answer arrives within
                    // 60 seconds.
                    Assert.True(handedOut.TryTake(out names, TimeSpan.FromSeconds(60)), "no events handed out");
                    return names;
                };
                // As the events screen does on REINIT_EVENTS: its list is emptied and the model asked again.
                Messenger.Default.Register<NotificationMessage>(this, m =>
                {
                    // Matched by the Notification string, so any NotificationMessage with the same
                    // text starts a new request.
                    if (m.Notification == Message.REINIT_EVENTS.Notification)
                        model.BeginGetEventsAsync(null, receive, null);
                });
                try
                {
                    model.BeginGetEventsAsync(null, receive, null);
                    folderWatchdog.Start();
                    processor.Start();
                    Assert.Equal(new[] { "Beach Day" }, next());

                    // A SettingsModel over fresh UserSettings; its AddFolder and RemoveFolder are
                    // what must lead to REINIT_EVENTS and a rescan.
                    var settings = new SettingsModel(new UserSettings());
                    settings.AddFolder(party);
                    Assert.Equal(new[] { "Beach Day", "Party" }, next());
                    settings.RemoveFolder(party);
                    Assert.Equal(new[] { "Beach Day" }, next());
                    // After Party is removed the store holds just one event, so removing a folder
                    // also drops its stored events.
                    Assert.Single(processor.EventsStore);
                }
                finally
                {
                    // Clears the handler registered with this test as recipient, so messages in
                    // later tests don't start requests on this model.
                    Messenger.Reset();
                    SimpleIoc.Default.Reset();
                }
            }
        }
    }
}
