/*
 * Checks that ResourceManager writes icons to disk. The embedded drawer icon is written to the
 * working directory as a 16-pixel icon. A PNG is turned into an ICO of the same size next to it,
 * the ICO replaces a longer file already there, and a missing PNG gives an empty string.
 */
using System.Drawing;
using System.IO;
using Almelio.Desktop.Resources;
using Xunit;

namespace Almelio.Tests.Libraries
{
    public class ResourcesTests
    {
        [Fact]
        public void GetNotificationAppIconWritesTheEmbeddedDrawerIcon()
        {
            // The delete comes first so that the file checked below is the one written by this
            // call, not one left behind by an earlier run.
            File.Delete("ic_drawer.ico");
            string name = ResourceManager.Instance.GetNotificationAppIcon();
            Assert.Equal("ic_drawer.ico", name);
            using (var icon = new Icon(name))
                Assert.Equal(16, icon.Width);
            File.Delete(name);
        }

        [Fact]
        public void PngResourceToIcoWritesTheIconBesideThePng()
        {
            // A fresh random folder keeps this test's files apart, and the finally block removes
            // the folder even when an assert fails.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                string png = Path.Combine(dir, "logo.png");
                using (var bmp = new Bitmap(32, 32))
                    bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                string ico = ResourceManager.Instance.PngResourceToIco(png);
                Assert.Equal(Path.Combine(dir, "logo.ico"), ico);
                using (var icon = new Icon(ico))
                    Assert.Equal(32, icon.Width);
                // A longer file already there is written over whole.
                byte[] written = File.ReadAllBytes(ico);
                // Appending 4096 bytes makes the old file longer than a fresh icon. If the next
                // write did not truncate the file, those bytes would remain and the byte
                // comparison would fail.
                File.AppendAllText(ico, new string('x', 4096));
                ResourceManager.Instance.PngResourceToIco(png);
                Assert.Equal(written, File.ReadAllBytes(ico));

                Assert.Equal(string.Empty, ResourceManager.Instance.PngResourceToIco(Path.Combine(dir, "missing.png")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
