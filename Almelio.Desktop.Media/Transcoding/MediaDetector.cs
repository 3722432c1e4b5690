namespace Almelio.Desktop.Media.Transcoding {
	/// <summary>
	/// Tells how a video's frames are turned for display.
	/// </summary>
	public class MediaDetector {
		public struct FormatInfo {
			/// <summary>
			/// Degrees: 0, 90, 180 or 270.
			/// </summary>
			public int rotation;
		}

		private FormatInfo _format;

		/// <summary>
		/// Reads the file; an IOException when it is no readable video.
		/// </summary>
		public void OpenFile(string path) {
			_format.rotation = MediaProbe.Rotation(MediaProbe.VideoStream(MediaProbe.Probe(path), path));
		}

		public void GetVideoFormat(out FormatInfo info) {
			info = _format;
		}
	}
}
