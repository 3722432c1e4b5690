/*
 * Probes the file once in the constructor and fills the frame size, duration, frame rate and
 * creation time from that result. Duration and FrameRate stay 0, and DateOfInterest is left unset,
 * when the matching field is missing or cannot be parsed.
 */
using System;
using System.Globalization;

namespace Almelio.Desktop.Media.Database {
	public interface IVideoObject : IMediaObjectBase {
		/// <summary>
		/// Frame size as displayed, with the stream's rotation applied.
		/// </summary>
		int FrameWidth { get; }
		int FrameHeight { get; }
		/// <summary>
		/// Length in whole seconds.
		/// </summary>
		uint Duration { get; }
		double FrameRate { get; }
	}

	/// <summary>
	/// A video, read with ffprobe: displayed frame size, duration, frame rate and creation time.
	/// </summary>
	public class VideoObject : MediaObject, IVideoObject {
		public VideoObject(string path) : base(path) {
			var probe = MediaProbe.Probe(path);
			var stream = MediaProbe.VideoStream(probe, path);
			// A rotation that leaves 90 after modulo 180 turns the picture on its side, so width
			// and height are swapped. For example, a 1920 by 1080 stream with rotation 90 gives
			// FrameWidth 1080 and FrameHeight 1920.
			bool turned = MediaProbe.Rotation(stream) % 180 == 90;
			FrameWidth = (int)stream[turned ? "height" : "width"];
			FrameHeight = (int)stream[turned ? "width" : "height"];

			double seconds;
			// Parsed with the invariant culture, so a decimal point works whatever the machine's
			// locale.
			if (double.TryParse((string)probe["format"]?["duration"], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) {
				// The cast truncates to whole seconds, so 12.9 becomes 12.
				Duration = (uint)seconds;
			}
			// The rate is a fraction written as numerator/denominator. For example, "30000/1001"
			// gives about 29.97; a missing value becomes "0/0", which the den > 0 check rejects,
			// leaving FrameRate at 0.
			string[] rate = ((string)stream["avg_frame_rate"] ?? "0/0").Split('/');
			double num, den;
			if (rate.Length == 2 && double.TryParse(rate[0], NumberStyles.Float, CultureInfo.InvariantCulture, out num)
				&& double.TryParse(rate[1], NumberStyles.Float, CultureInfo.InvariantCulture, out den) && den > 0) {
				FrameRate = num / den;
			}
			DateTime created;
			// The container's creation tag is preferred, and the stream's tag is used only when
			// the container has none.
			string creation = (string)probe["format"]?["tags"]?["creation_time"] ?? (string)stream["tags"]?["creation_time"];
			if (creation != null && DateTime.TryParse(creation, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out created)) {
				// A UTC timestamp is converted to local time, while local or unspecified ones are
				// kept as parsed.
				DateOfInterest = created.Kind == DateTimeKind.Utc ? created.ToLocalTime() : created;
			}
		}

		public int FrameWidth { get; private set; }
		public int FrameHeight { get; private set; }
		public uint Duration { get; private set; }
		public double FrameRate { get; private set; }
	}
}
