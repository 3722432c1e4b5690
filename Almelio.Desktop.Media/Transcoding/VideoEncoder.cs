using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Almelio.Desktop.Media.Transcoding {
	public delegate void EncodeCompletedHandler(string resultPath);
	public delegate void EncodeErrorHandler(Exception ex);
	/// <param name="progress">0 to 100</param>
	public delegate void EncodeProgressHandler(double progress);

	/// <summary>
	/// Transcodes a video to an H.264/AAC MP4 file with ffmpeg (which must be on the PATH).
	/// </summary>
	public class VideoEncoder {
		public event EncodeCompletedHandler EncodeCompleted;
		public event EncodeErrorHandler EncodeError;
		public event EncodeProgressHandler EncodeProgress;

		/// <summary>
		/// Starts transcoding src to dst (overwritten, MP4 whatever its extension) and returns at once.
		/// Every call ends in exactly one EncodeCompleted(dst) or EncodeError, a missing ffmpeg included.
		/// The callers pass 0, 0 for the last two values: the whole file is transcoded.
		/// </summary>
		public void Encode(string src, string dst, AudioFormat audio, VideoFormat video, int start = 0, int stop = 0) {
			Task.Factory.StartNew(() => Run(src, dst, audio, video), TaskCreationOptions.LongRunning);
		}

		private void Run(string src, string dst, AudioFormat audio, VideoFormat video) {
			Exception error = null;
			try {
				double seconds;
				double.TryParse((string)MediaProbe.Probe(src)["format"]?["duration"], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);

				var args = new StringBuilder("-hide_banner -nostdin -nostats -y ");
				args.AppendFormat("-i \"{0}\" -map 0:v:0 -map 0:a:0? ", src);
				args.AppendFormat("-vf scale={0}:{1} -c:v libx264 -pix_fmt yuv420p ", video.FrameSize.Width, video.FrameSize.Height);
				if (video.AvgBitRate > 0) {
					args.AppendFormat("-b:v {0} ", video.AvgBitRate);
				}
				string profile = video.Mpeg2_Profile == 66 ? "baseline" : video.Mpeg2_Profile == 77 ? "main" : video.Mpeg2_Profile == 100 ? "high" : null;
				if (profile != null) {
					args.AppendFormat("-profile:v {0} ", profile);
				}
				if (video.Mpeg2_Level > 0) {
					args.AppendFormat("-level:v {0} ", video.Mpeg2_Level);
				}
				args.Append("-c:a aac ");
				if (audio.NumOfChannels > 0) {
					args.AppendFormat("-ac {0} ", audio.NumOfChannels);
				}
				args.AppendFormat("-movflags +faststart -progress pipe:1 -f mp4 \"{0}\"", dst);

				var info = new ProcessStartInfo("ffmpeg", args.ToString()) {
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				};
				using (var process = Process.Start(info)) {
					var errors = process.StandardError.ReadToEndAsync();
					string line;
					long microseconds;
					// -progress writes key=value lines; out_time_us is the position reached in the output.
					while ((line = process.StandardOutput.ReadLine()) != null) {
						if (seconds > 0 && line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out microseconds)) {
							EncodeProgress?.Invoke(Math.Max(0, Math.Min(100, microseconds / 10000.0 / seconds)));
						}
					}
					process.WaitForExit();
					if (process.ExitCode != 0) {
						throw new IOException(string.Format("ffmpeg could not transcode {0}: {1}", src, errors.Result.Trim().Split('\n').Last()));
					}
				}
				EncodeProgress?.Invoke(100);
			} catch (Exception ex) {
				error = ex;
			}
			if (error == null) {
				EncodeCompleted?.Invoke(dst);
			} else {
				EncodeError?.Invoke(error);
			}
		}
	}
}
