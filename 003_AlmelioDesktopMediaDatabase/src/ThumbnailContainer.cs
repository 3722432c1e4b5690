using System.IO;
using System.Drawing;

using Newtonsoft.Json;

namespace Almelio.Desktop.Media.Database {
	[JsonObject(MemberSerialization.OptIn)]
	class ThumbnailContainer {
		private Bitmap _thumbnail;
		private string _thumbnailPath;
		private readonly string THUMBS_BASE = Path.Combine(Store.ALMELIO_APPDATA, "Thumbs");
		private string _owner = string.Empty;
		public ThumbnailContainer() {
			_owner = string.Empty;
			_thumbnail = null;
			_thumbnailPath = string.Empty;
		}
		public ThumbnailContainer(string thumbOwner, Bitmap thumb) {
			_owner = thumbOwner;
			// Keeps a clone, so the caller may dispose its bitmap; a null thumb throws here.
			_thumbnail = (Bitmap)thumb.Clone();
			// Only the file name without extension is kept, so two owners with the same base name
			// in different folders map to one thumbnail path.
			_thumbnailPath = Path.Combine(THUMBS_BASE, Path.GetFileNameWithoutExtension(_owner) + ".jpg");
		}
		private string ThumbnailPath {
			get { return _thumbnailPath; }
			set { _thumbnailPath = value; }
		}
	}
}
