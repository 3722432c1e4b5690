/*
 * Builds a throwaway folder tree under the temp directory. It fills the tree with generated JPEGs
 * and ffmpeg test clips, each dated by its last-write time, and writes the grabber config that
 * points a scan at chosen folders. Dispose removes the tree.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json;

namespace Almelio.Tests.App
{
    /// <summary>
    /// A folder tree of test-made photos and clips, and the grabber config that points the scan at it.
    /// </summary>
    internal sealed class MediaTree : IDisposable
    {
        public string Root { get; private set; }

        public MediaTree()
        {
            // A GUID in the name keeps concurrent or leftover trees apart.
            Root = Path.Combine(Path.GetTempPath(), "almelio-scan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Dir(string name)
        {
            var dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public string Photo(string dir, string name, int width, int height, DateTime taken)
        {
            var path = Path.Combine(dir, name);
            // A solid-colour bitmap of the requested size; the size is what the scan's minimums
            // are tested against.
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(Color.CornflowerBlue);
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            // Set after saving, since writing the file updates it; the tests treat this time as
            // when the photo was taken.
            File.SetLastWriteTime(path, taken);
            return path;
        }

        public string Clip(string dir, string name, DateTime taken, int seconds = 2)
        {
            var path = Path.Combine(dir, name);
            // Needs ffmpeg on the PATH: lavfi's testsrc makes a 320x240 clip lasting the given
            // seconds, and -y overwrites an existing file.
            var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y -f lavfi -i testsrc=d=" + seconds + ":s=320x240 -pix_fmt yuv420p \"" + path + "\"") { UseShellExecute = false });
            // Waits so the file is complete before its time is set.
            ffmpeg.WaitForExit();
            File.SetLastWriteTime(path, taken);
            return path;
        }

        /// <summary>
        /// Writes %AppData%\Almelio\grabber.config.json as ConfigurationHost and ConfigService read it.
        /// </summary>
        public void WriteGrabberConfig(params string[] searchFolders)
        {
            var dir = Path.Combine(TestHome.AppData, "Almelio");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "grabber.config.json"), JsonConvert.SerializeObject(new
            {
                SearchFolders = searchFolders,
                DefaultThumbnailSize = new { width = 200, height = 200 },
                ImageHorizontalSizeMin = 1000,
                ImageVerticalSizeMin = 1000,
                MediaDbPath = "mediaDb.bin"
            }));
            // A relative MediaDbPath resolves against the current directory, so that directory is
            // pinned to the test binaries' folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            // An IOException, such as from a file still held open, leaves the tree behind instead
            // of failing the test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
