using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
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
			// The file name without extension, and the MD5 of the whole path, so that owners with the
			// same base name in different folders or with other extensions get their own thumbnails.
			using (var md5 = MD5.Create())
				_thumbnailPath = Path.Combine(THUMBS_BASE, Path.GetFileNameWithoutExtension(_owner) + "_" + BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(_owner))).Replace("-", "") + ".jpg");
		}
		private string ThumbnailPath {
			get { return _thumbnailPath; }
			set { _thumbnailPath = value; }
		}
	}
}
