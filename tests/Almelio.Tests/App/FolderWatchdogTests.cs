/*
 * Runs FolderWatchdog alone over a temporary tree and records its events: ScanFolderFinished for
 * each folder it reads, then either ScanCompleted with a store of all assets or ScanAborted when
 * Stop is called mid-scan. The first test also shows that a throwing handler, images below the
 * size minimums, non-media files and a missing search folder neither stop the scan nor get into
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Almelio.Desktop.BackgroundApp;
using Almelio.Desktop.BackgroundApp.Configuration;
using Almelio.Desktop.Media.Database;
using Xunit;

namespace Almelio.Tests.App
{
    /// <summary>
    /// Shares an xUnit collection with the other tests that write the same AppData config, so they
    /// don't run in parallel.
    /// </summary>
    [Collection("AppData")]
    public class FolderWatchdogTests
    {
        [Fact]
        public void ScanRaisesEachReadableFolderThenCompletesWithoutSmallImages()
        {
            using (var tree = new MediaTree())
            {
                var day = new DateTime(2021, 6, 12, 10, 0, 0);
                var trip = tree.Dir("Trip");
                tree.Photo(trip, "a.jpg", 1200, 1000, day);
                // 400x300 is under the 1000 px minimums, so it is absent from Trip's content.
                tree.Photo(trip, "small.jpg", 400, 300, day);
                tree.Clip(trip, "c.mp4", day);
                var nested = tree.Dir(Path.Combine("Trip", "Day2"));
                // 1000x1200 meets both minimums exactly, so it counts.
                tree.Photo(nested, "b.jpg", 1000, 1200, day.AddDays(1));
                File.WriteAllText(Path.Combine(nested, "notes.txt"), "not media");
                tree.WriteGrabberConfig(tree.Root, Path.Combine(tree.Root, "missing"));

                var watchdog = new FolderWatchdog(new ConfigurationHost());
                var folders = new Dictionary<string, Store>();
                IStore all = null;
                var done = new ManualResetEventSlim();
                watchdog.ScanFolderFinished += (s, e) =>
                {
                    folders[e.Folder] = e.FolderDb;
                    // Thrown on every call; all three folders still being recorded shows the scan
                    // carries on past a failing handler.
                    throw new InvalidOperationException("a failing handler does not stop the scan");
                };
                watchdog.ScanCompleted += (s, store) => { all = store; done.Set(); };

                watchdog.Start();
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)));

                // The missing search folder is never raised; only Root and the two real folders
                // are.
                Assert.Equal(new[] { tree.Root, trip, nested }.OrderBy(x => x), folders.Keys.OrderBy(x => x));
                Assert.Equal(new[] { "a.jpg", "c.mp4" }, folders[trip].Content.Select(x => Path.GetFileName(x.SrcPath)).OrderBy(x => x));
                // a.jpg, c.mp4 and b.jpg make three; small.jpg and notes.txt are left out.
                Assert.Equal(3, all.AssetsAmount);
            }
        }

        [Fact]
        public void StopDuringScanAbortsIt()
        {
            using (var tree = new MediaTree())
            {
                for (int i = 0; i < 3; i++)
                    tree.Photo(tree.Dir("f" + i), "p.jpg", 1000, 1000, DateTime.Now);
                tree.WriteGrabberConfig(tree.Root);

                var watchdog = new FolderWatchdog(new ConfigurationHost());
                int folders = 0;
                bool completed = false;
                var aborted = new ManualResetEventSlim();
                // Stop is called from inside the first folder's handler.
                watchdog.ScanFolderFinished += (s, e) => { folders++; watchdog.Stop(); };
                watchdog.ScanCompleted += (s, store) => completed = true;
                watchdog.ScanAborted += () => aborted.Set();

                watchdog.Start();
                Assert.True(aborted.Wait(TimeSpan.FromSeconds(60)));
                // Exactly one folder was raised before the scan stopped, and completion never
                // fired.
                Assert.Equal(1, folders);
                Assert.False(completed);
            }
        }
    }
}
