using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Almelio.Desktop.Media {
	/// <summary>
	/// Reads a media file's container and stream facts with ffprobe (from the ffmpeg tools, which must be on the PATH).
	/// </summary>
	internal static class MediaProbe {
		/// <summary>
		/// Returns ffprobe's JSON report (format and streams); an IOException when the file cannot be read as media.
		/// </summary>
		public static JObject Probe(string path) {
			var info = new ProcessStartInfo("ffprobe", string.Format("-v error -print_format json -show_format -show_streams \"{0}\"", path)) {
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			try {
				using (var process = Process.Start(info)) {
					var errors = process.StandardError.ReadToEndAsync();
					string json = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					if (process.ExitCode != 0) {
						throw new IOException(string.Format("{0} is not readable media: {1}", path, errors.Result.Trim().Split('\n').Last()));
					}
					return JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
				}
			} catch (Win32Exception ex) {
				throw new IOException("ffprobe could not be started", ex);
			} catch (JsonException ex) {
				throw new IOException(string.Format("{0} is not readable media", path), ex);
			}
		}

		/// <summary>
		/// The first video stream of a report; an IOException when there is none.
		/// </summary>
		public static JToken VideoStream(JObject probe, string path) {
			var stream = (probe["streams"] ?? new JArray()).FirstOrDefault(s => (string)s["codec_type"] == "video");
			if (stream == null) {
				throw new IOException(string.Format("{0} holds no video stream", path));
			}
			return stream;
		}

		/// <summary>
		/// The rotation in degrees (0, 90, 180, 270) a player applies to the stream, from its display matrix or rotate tag.
		/// </summary>
		public static int Rotation(JToken stream) {
			var matrix = (stream["side_data_list"] ?? new JArray()).FirstOrDefault(d => d["rotation"] != null);
			int rotation = matrix != null ? -(int)matrix["rotation"] : (int?)stream["tags"]?["rotate"] ?? 0;
			return ((rotation % 360) + 360) % 360;
		}
	}
}
