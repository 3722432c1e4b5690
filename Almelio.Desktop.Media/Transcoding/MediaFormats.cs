namespace Almelio.Desktop.Media.Transcoding {
	public struct PackedSize {
		public PackedSize(uint width, uint height) {
			Width = width;
			Height = height;
		}
		public uint Width { get; private set; }
		public uint Height { get; private set; }
	}

	/// <summary>
	/// The target video stream: subtype GUID (H.264 is the one the encoder writes), frame size, average bit rate (bits/s),
	/// and the H.264 profile (66 baseline, 77 main, 100 high) and level (ten times the level, 31 = 3.1); 0 leaves a value to the encoder.
	/// </summary>
	public class VideoFormat {
		public VideoFormat(string subtype) {
			Subtype = subtype;
		}
		public string Subtype { get; private set; }
		public PackedSize FrameSize { get; set; }
		public uint AvgBitRate { get; set; }
		public uint Mpeg2_Level { get; set; }
		public uint Mpeg2_Profile { get; set; }

		public override string ToString() {
			return string.Format("{0} {1}x{2} {3} bit/s profile {4} level {5}", Subtype, FrameSize.Width, FrameSize.Height, AvgBitRate, Mpeg2_Profile, Mpeg2_Level);
		}
	}

	/// <summary>
	/// The target audio stream: subtype GUID (AAC is the one the encoder writes) and channel count (0 keeps the source's).
	/// </summary>
	public class AudioFormat {
		public AudioFormat(string subtype) {
			Subtype = subtype;
		}
		public string Subtype { get; private set; }
		public uint NumOfChannels { get; set; }
	}
}
