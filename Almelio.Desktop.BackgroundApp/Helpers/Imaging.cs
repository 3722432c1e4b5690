using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    public static class Imaging
    {
        // The media library's photo extensions (MediaObjectFactory); everything else it opens is a clip.
        private static readonly string[] PHOTO_EXTENSIONS = { ".jpg", ".jpeg" };

        public static bool IsPhotoFootage(string path)
        {
            return PHOTO_EXTENSIONS.Contains(Path.GetExtension(path).ToLowerInvariant());
        }

        /// <summary>
        /// The middle square of the image, scaled to size x size. The source bitmap is disposed.
        /// </summary>
        public static Bitmap CropImage(Bitmap image, int size)
        {
            using (image)
            {
                int side = Math.Min(image.Width, image.Height);
                var source = new Rectangle((image.Width - side) / 2, (image.Height - side) / 2, side, side);
                var result = new Bitmap(size, size);
                using (var g = Graphics.FromImage(result))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(image, new Rectangle(0, 0, size, size), source, GraphicsUnit.Pixel);
                }
                return result;
            }
        }
    }
}
