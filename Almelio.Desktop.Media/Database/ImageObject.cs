using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Almelio.Desktop.Media.Database {
	public interface IImageObject : IMediaObjectBase {
		int Width { get; }
		int Height { get; }
		ImageMeta Meta { get; }
	}

	public class ImageMeta {
		/// <summary>
		/// The turn that shows the photo upright, from its EXIF orientation.
		/// </summary>
		public RotateFlipType Rotation { get; internal set; }
	}

	/// <summary>
	/// A photo, read with System.Drawing: its size, EXIF date taken (0x9003) and orientation (0x0112).
	/// </summary>
	public class ImageObject : MediaObject, IImageObject {
		private const int EXIF_DATE_TAKEN = 0x9003;
		private const int EXIF_ORIENTATION = 0x0112;
		// Indexed by the EXIF orientation value 1..8.
		private static readonly RotateFlipType[] ORIENTATIONS = {
			RotateFlipType.RotateNoneFlipNone, RotateFlipType.RotateNoneFlipNone, RotateFlipType.RotateNoneFlipX,
			RotateFlipType.Rotate180FlipNone, RotateFlipType.RotateNoneFlipY, RotateFlipType.Rotate90FlipX,
			RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate270FlipX, RotateFlipType.Rotate270FlipNone
		};

		public ImageObject(string path) : base(path) {
			Meta = new ImageMeta();
			Image image;
			try {
				// From the file rather than a stream: libgdiplus reads the EXIF tags only on this path.
				image = Image.FromFile(path);
			} catch (Exception ex) when (ex is ArgumentException || ex is OutOfMemoryException) {
				// GDI+ reports a file it cannot decode as out of memory.
				throw new IOException(string.Format("{0} is not a readable image", path), ex);
			}
			using (image) {
				Width = image.Width;
				Height = image.Height;
				foreach (var item in image.PropertyItems) {
					if (item.Id == EXIF_DATE_TAKEN) {
						DateTime taken;
						string text = Encoding.ASCII.GetString(item.Value).TrimEnd('\0', ' ');
						if (DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out taken)) {
							DateOfInterest = taken;
						}
					} else if (item.Id == EXIF_ORIENTATION && item.Value.Length >= 2) {
						int orientation = BitConverter.ToUInt16(item.Value, 0);
						if (orientation > 0 && orientation < ORIENTATIONS.Length) {
							Meta.Rotation = ORIENTATIONS[orientation];
						}
					}
				}
			}
		}

		public int Width { get; private set; }
		public int Height { get; private set; }
		public ImageMeta Meta { get; private set; }
	}
}
