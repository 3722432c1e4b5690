/*
 * Runs the same scan chain once per call. Scan builds a fresh watchdog, processor and model,
 * starts only the folder watchdog, and waits for the model's answer. NewProcessor clears the
 * processor and model registrations first so each new instance can take the container's slot. The
 * tests use this to check that a hidden event stays out of the next scan, that footage selection
 * keeps to the event length and the plan limits, and what the scan-completed toast says. Shared
 * state (the user settings singleton, the hidden list file) is restored or deleted in finally
 * blocks, because other tests in the collection read it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Almelio.Desktop.BackgroundApp;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.BackgroundApp.Controls.Balloons;
using Almelio.Desktop.BackgroundApp.Controls.Tiles;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.BackgroundApp.Model;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.BackgroundApp.Properties;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.BackgroundApp.WebApi;
using Almelio.Desktop.BackgroundApp.WebApi.Objects;
using Almelio.Desktop.Media.Database;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace Almelio.Tests.App
{
    /// <summary>
    /// The scan as App starts it (folder watchdog -> event processor -> event model), run once per call.
    /// </summary>
    [Collection("AppData")]
    public class EventScanTests
    {
        /// <summary>
        /// A processor as App makes it; it registers itself, so the last one made is dropped first.
        /// </summary>
        private static EventProcessor NewProcessor(FolderWatchdog folderWatchdog, ConfigurationHost config)
        {
            // Without removing these first, a previous processor's or model's registration would
            // still be in place when the new one registers.
            SimpleIoc.Default.Unregister<IEventProcessor>();
            SimpleIoc.Default.Unregister<EventModel>();
            // Registered only when absent, so calling this twice in one test keeps the first
            // factory.
            if (!SimpleIoc.Default.IsRegistered<IApiClient>())
                SimpleIoc.Default.Register<IApiClient>(() => null);
            return new EventProcessor(folderWatchdog, config);
        }

        private static List<Event> Scan(out EventProcessor processor)
        {
            var config = new ConfigurationHost();
            var folderWatchdog = new FolderWatchdog(config);
            processor = NewProcessor(folderWatchdog, config);
            var model = new EventModel(new DriveWatchdog(config), folderWatchdog, processor);
            var handedOn = new ManualResetEventSlim();
            // Only the watchdog is started here; the wait relies on the model's callback alone.
            IAsyncResult result = model.BeginGetEventsAsync(null, r => handedOn.Set(), null);
            folderWatchdog.Start();
            Assert.True(handedOn.Wait(TimeSpan.FromSeconds(60)));
            return model.EndGetEventsAsync(result);
        }

        [Fact]
        public void HiddenEventStaysOutOfTheNextScan()
        {
            // The hidden list lives in the test AppData folder; it is deleted in finally, or the
            // event would stay hidden for later tests.
            var hiddenList = Path.Combine(TestHome.AppData, "Almelio", "hidden.json");
            using (var tree = new MediaTree())
            {
                var day1 = new DateTime(2021, 7, 3, 10, 0, 0);
                var day2 = day1.AddDays(1);
                var trip = tree.Dir("Trip");
                for (int i = 0; i < 4; i++)
                {
                    // Photos one minute apart on two days give two events, one per day.
                    tree.Photo(trip, "a" + i + ".jpg", 1000, 1000, day1.AddMinutes(i));
                    tree.Photo(trip, "b" + i + ".jpg", 1000, 1000, day2.AddMinutes(i));
                }
                tree.WriteGrabberConfig(tree.Root);
                EventProcessor processor;
                try
                {
                    var first = Scan(out processor);
                    Assert.Equal(2, first.Count);

                    // Executing HideEvent on the day1 tile is the step under test; no view is
                    // needed.
                    new NormalEventTileViewModel(first.Single(e => e.EventDate == day1)).HideEvent.Execute(null);

                    var next = Scan(out processor);
                    Assert.Equal(new[] { day2 }, next.Select(e => e.EventDate));
                    // Every remaining item is a "b" photo, so none of the hidden day1 footage
                    // reached the day2 event.
                    Assert.All(next[0].Footage, m => Assert.StartsWith("b", Path.GetFileName(m.SrcPath)));
                }
                finally
                {
                    File.Delete(hiddenList);
                }
            }
        }

        /// <summary>
        /// The footage CreateSessionCmd sends for an event, and whether its plan-limit rule lets it
        /// through to the pipeline (the command's worker itself needs WPF).
        /// </summary>
        private static bool PassesCreateSessionLimits(EventProcessor processor, IEnumerable<IMediaObjectBase> footage)
        {
            // Reads the limits from the UserInfoService singleton, which the calling test has
            // replaced.
            var settings = SingletonBase<UserInfoService>.Instance.UserSettings;
            // The limit check sees the footage after selection has trimmed it, not everything
            // passed in.
            var src = processor.SelectBestFootage(footage.ToList());
            var content = new SessionContent
            {
                photoSrcPath = new List<IImageObject>(src.OfType<IImageObject>()),
                videoSrcPath = new List<IVideoObject>(src.OfType<IVideoObject>())
            };
            var footageDuration = Utils.GetFootageDuration(content.photoSrcPath, content.videoSrcPath);
            // Asserted first so a false return below can come only from the plan's caps, not from
            // too little footage; with min_total_src 9, even 4 photos at 3 s (12 s) pass.
            Assert.True(footageDuration > settings.general.session_limit.min_total_src);
            return NormalEventTileViewModel.IsWithinSessionLimits(settings, content, footageDuration);
        }

        [Fact]
        public void CreateSessionRefusesAnEventOverTheFreePlanAndPassesOneWithin()
        {
            // The singleton's settings are swapped for this test and put back in finally, since
            // other tests read them.
            var userInfo = SingletonBase<UserInfoService>.Instance;
            var before = userInfo.UserSettings;
            // The stand-in server's free plan.
            userInfo.UserSettings = new UserSettings
            {
                general = new UserSettings.General
                {
                    session_limit = new UserSettings.SessionLimit { image_pt = 3, max_images = 30, max_clips = 10, max_duration = 120, min_total_src = 9 }
                }
            };
            using (var tree = new MediaTree())
            {
                try
                {
                    var config = new ConfigurationHost();
                    var processor = NewProcessor(new FolderWatchdog(config), config);
                    var dir = tree.Dir("Holiday");
                    var day = new DateTime(2021, 9, 4, 12, 0, 0);
                    // ToList makes each file and media object once; without it, the Concat and the
                    // Take below would enumerate again, writing the photos and running ffmpeg a
                    // second time.
                    var photos = Enumerable.Range(0, 20).Select(i => MediaObjectFactory.CreateNew(tree.Photo(dir, i + ".jpg", 400, 300, day))).ToList();
                    var clips = Enumerable.Range(0, 2).Select(i => MediaObjectFactory.CreateNew(tree.Clip(dir, i + ".mp4", day, 40))).ToList();

                    // The free event's own caps keep 20 photos (60 s) and both 40 s clips: 140 s, over the plan's 120.
                    Assert.False(PassesCreateSessionLimits(processor, photos.Concat(clips)));
                    // 4 photos at 3 s plus one 40 s clip make 52 s, within the 120 s maximum and
                    // above the 9 s minimum.
                    Assert.True(PassesCreateSessionLimits(processor, photos.Take(4).Concat(clips.Take(1))));
                }
                finally
                {
                    userInfo.UserSettings = before;
                }
            }
        }

        [Fact]
        public void BestFootageWithLowResolutionClipsStaysWithinTheEventsLength()
        {
            using (var tree = new MediaTree())
            {
                var config = new ConfigurationHost();
                var processor = NewProcessor(new FolderWatchdog(config), config);
                var dir = tree.Dir("Lake");
                var day = new DateTime(2021, 9, 5, 12, 0, 0);
                // Left lazy: the files are written when ToList below enumerates them, which
                // happens once and inside the using.
                var photos = Enumerable.Range(0, 20).Select(i => MediaObjectFactory.CreateNew(tree.Photo(dir, i + ".jpg", 400, 300, day)));
                var clips = Enumerable.Range(0, 2).Select(i => MediaObjectFactory.CreateNew(tree.Clip(dir, i + ".mp4", day, 65)));

                // A free event holds 180 s: 20 photos at 3 s leave room for one 65 s clip, not two.
                var best = processor.SelectBestFootage(photos.Concat(clips).ToList());
                Assert.Equal(20, best.OfType<IImageObject>().Count());
                // 20 photos at 3 s make 60 s; one 65 s clip brings it to 125 s, and a second would
                // make 190 s, over the 180 s.
                Assert.Single(best.OfType<IVideoObject>());
            }
        }

        /// <summary>
        /// The toast's view model as EventProcessor.ShowScanCompletedNotification makes it (the toast
        /// itself needs WPF).
        /// </summary>
        private static ScanCompletedViewModel ScanCompletedToast(EventProcessor processor)
        {
            // Reads the private flag by name; if the field is renamed, GetField returns null and
            // the test fails with a NullReferenceException here.
            var found = typeof(EventProcessor).GetField("_isNewEventsFounded", BindingFlags.NonPublic | BindingFlags.Instance);
            return new ScanCompletedViewModel((bool)found.GetValue(processor));
        }

        [Fact]
        public void ScanCompletedToastSaysWhetherTheScanKeptNewEvents()
        {
            using (var tree = new MediaTree())
            {
                // Enough footage for the folder to be looked at, but no two photos within an event's gap.
                var walks = tree.Dir("Walks");
                var day = new DateTime(2021, 8, 1, 6, 0, 0);
                for (int i = 0; i < 4; i++)
                    tree.Photo(walks, "w" + i + ".jpg", 1000, 1000, day.AddHours(5 * i));
                tree.WriteGrabberConfig(tree.Root);
                EventProcessor processor;
                Assert.Empty(Scan(out processor));
                // No events are handed out, and the processor's flag must say that no new events
                // were found.
                Assert.Equal(Resources.Scan_Completed_No_Events, ScanCompletedToast(processor).Message);

                // Party is under Root, so the next Scan, with a new processor, picks it up without
                // rewriting the config.
                var party = tree.Dir("Party");
                for (int i = 0; i < 4; i++)
                    tree.Photo(party, "p" + i + ".jpg", 1000, 1000, day.AddMinutes(i));
                // Only Party forms an event; the Walks photos still don't.
                Assert.Single(Scan(out processor));
                Assert.Equal(Resources.Scan_Completed_New_Events, ScanCompletedToast(processor).Message);
            }
        }
    }
}
