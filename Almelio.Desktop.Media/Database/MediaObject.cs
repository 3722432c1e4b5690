using System;
using System.IO;

namespace Almelio.Desktop.Media.Database {
	public interface IMediaObjectBase {
		string SrcPath { get; }
		/// <summary>
		/// When the footage was taken (photo EXIF date or video creation time), else the file's last write time.
		/// </summary>
		DateTime DateOfInterest { get; }
	}

	/// <summary>
	/// A photo or video on disk. Compared by reference: the sessions key their progress by the object itself.
	/// </summary>
	public abstract class MediaObject : IMediaObjectBase {
		protected MediaObject(string path) {
			SrcPath = path;
			DateOfInterest = File.GetLastWriteTime(path);
		}
		public string SrcPath { get; private set; }
		public DateTime DateOfInterest { get; protected set; }
	}
}
