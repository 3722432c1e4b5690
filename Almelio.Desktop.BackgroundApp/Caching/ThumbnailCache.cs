/*
 * Makes a JPEG thumbnail for a media item and keeps it on disk under a path derived from the
 * item's source path. A video gets its first frame from an external ffmpeg process. Any other item
 * is loaded with System.Drawing and scaled down. Once the file exists it is reused, and any
 * failure is logged instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Almelio.Desktop.BackgroundApp.Helpers;
using Almelio.Desktop.Media.Database;
using NLog;

namespace Almelio.Desktop.BackgroundApp.Caching
{
    /// <summary>
    /// Keeps a small JPEG of each event tile's footage under %AppData%\Almelio\Thumbs, named as the
    /// media library's thumbnails are (the file name without its extension and the MD5 of its path).
    /// </summary>
    internal static class ThumbnailCache
    {
        private const int THUMB_SIZE = 200;
        private static readonly string THUMBS_BASE = Path.Combine(Store.ALMELIO_APPDATA, "Thumbs");
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public static string GetThumbPath(IMediaObjectBase item)
        {
            // The name is the source file name without its extension, then "_", then the
            // 32-character hex MD5 of the full source path. For example, C:\v\clip.mp4 becomes
            // clip_<hash>.jpg.
            return Path.Combine(THUMBS_BASE, Path.GetFileNameWithoutExtension(item.SrcPath) + "_" + item.SrcPath.CalculateMD5HashFromString() + ".jpg");
        }

        public static void CacheItem(IMediaObjectBase item)
        {
            var thumbPath = GetThumbPath(item);
            // A thumbnail already on disk is returned as is, so each source is converted only
            // once.
            if (File.Exists(thumbPath))
                return;
            try
            {
                Directory.CreateDirectory(THUMBS_BASE);
                if (item is IVideoObject)
                {
                    // The first frame, scaled by ffmpeg.
                    var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", string.Format("-v error -y -i \"{0}\" -frames:v 1 -vf scale={1}:-2 \"{2}\"", item.SrcPath, THUMB_SIZE, thumbPath))
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                    // Blocks the calling thread until ffmpeg exits, so the JPEG is in place before
                    // CacheItem returns.
                    ffmpeg.WaitForExit();
                    return;
                }
                using (var image = Image.FromFile(item.SrcPath))
                {
                    // Scales the longer side to THUMB_SIZE and keeps the aspect ratio. An 800x600
                    // image gives 0.25 and a 200x150 thumbnail, while a 100x50 image gives 2 and
                    // is enlarged to 200x100.
                    double scale = (double)THUMB_SIZE / Math.Max(image.Width, image.Height);
                    // The Math.Max(1, ...) guard keeps very narrow images valid. A 4000x10 image
                    // has scale 0.05, so its height 0.5 truncates to 0 and is raised to 1.
                    using (var thumb = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                        thumb.Save(thumbPath, ImageFormat.Jpeg);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so no thumbnail is written and the next call for the
                // same item tries again.
                _log.Warn("Thumbnail of {0} not cached: {1}", item.SrcPath, ex.Message);
            }
        }
    }
}
