using System;
using System.IO;
using System.Linq;

namespace Almelio.Desktop.Media.Database {
	public static class MediaObjectFactory {
		private static readonly string[] IMAGE_EXTENSIONS = { ".jpg", ".jpeg" };
		private static readonly string[] VIDEO_EXTENSIONS = { ".mpg", ".avi", ".mov", ".mp4", ".3gp", ".3gpp" };

		/// <summary>
		/// The photo or video object for a file of a supported type, null for any other file.
		/// Throws an IOException when the file is missing or cannot be read as media.
		/// </summary>
		public static IMediaObjectBase CreateNew(string path) {
			string extension = Path.GetExtension(path).ToLowerInvariant();
			if (IMAGE_EXTENSIONS.Contains(extension)) {
				return new ImageObject(path);
			}
			if (VIDEO_EXTENSIONS.Contains(extension)) {
				return new VideoObject(path);
			}
			return null;
		}
	}
}
