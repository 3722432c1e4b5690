/*
 * Checks that two photos with the same file name in different folders get separate cached
 * thumbnails. The photos differ only in width, so the height comparison at the end shows that each
 * thumbnail path holds the thumbnail of its own photo and neither overwrote the other. The
 * temporary root is removed in finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Almelio.Desktop.BackgroundApp.Caching;
using Almelio.Desktop.Media.Database;
using Xunit;

namespace Almelio.Tests.App
{
    public class ThumbnailCacheTests
    {
        [Fact]
        public void PhotosOfOneNameInTwoFoldersKeepTheirOwnThumbnails()
        {
            string root = Path.Combine(Path.GetTempPath(), "almelio-thumbs-" + Guid.NewGuid().ToString("N"));
            try
            {
                var thumbs = new string[2];
                for (int i = 0; i < 2; i++)
                {
                    string photo = Path.Combine(root, "folder" + i, "photo.jpg");
                    Directory.CreateDirectory(Path.GetDirectoryName(photo));
                    // i * 20 gives widths of 40 and 60 at the same height of 30.
                    using (var bitmap = new Bitmap(40 + i * 20, 30))
                        bitmap.Save(photo, ImageFormat.Jpeg);
                    IMediaObjectBase item = MediaObjectFactory.CreateNew(photo);
                    ThumbnailCache.CacheItem(item);
                    thumbs[i] = ThumbnailCache.GetThumbPath(item);
                }
                Assert.NotEqual(thumbs[0], thumbs[1]);
                using (Image first = Image.FromFile(thumbs[0]), second = Image.FromFile(thumbs[1]))
                    Assert.NotEqual(first.Height, second.Height);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
