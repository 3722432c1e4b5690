/*
 * Drives VideoEncoder through its events. The Encode helper builds the target video and audio
 * formats, subscribes to completion, error and progress, and starts the encode. It waits up to 60
 * seconds for the first outcome, then waits a little longer so that a second, wrong outcome would
 * also be counted. The tests check that there is exactly one outcome, that progress stays within
 * 0–100 and ends at 100, and the size and duration of the output. A broken source must raise only
 * the error event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Almelio.Desktop.Media.Database;
using Almelio.Desktop.Media.Transcoding;
using Xunit;

namespace Almelio.Tests.Media
{
    public class VideoEncoderTests : IClassFixture<MediaFiles>
    {
        readonly MediaFiles _files;

        public VideoEncoderTests(MediaFiles files)
        {
            _files = files;
        }

        /// <summary>
        /// Encodes as SessionPipeline.TranscodeVideo does and returns "completed:PATH" or "error:MESSAGE", counting the outcomes.
        /// </summary>
        static string Encode(string src, string dst, List<double> progress, out int outcomes)
        {
            var video = new VideoFormat("34363248-0000-0010-8000-00aa00389b71")
            {
                FrameSize = new PackedSize(160, 120), AvgBitRate = 200000, Mpeg2_Level = 31, Mpeg2_Profile = 77
            };
            var audio = new AudioFormat("00001610-0000-0010-8000-00aa00389b71") { NumOfChannels = 2 };
            var result = new TaskCompletionSource<string>();
            int count = 0;
            var encoder = new VideoEncoder();
            // TrySetResult keeps a second outcome from throwing inside the handler, while count
            // still records every outcome that is raised.
            encoder.EncodeCompleted += path => { count++; result.TrySetResult("completed:" + path); };
            encoder.EncodeError += ex => { count++; result.TrySetResult("error:" + ex.Message); };
            encoder.EncodeProgress += p => progress.Add(p);
            encoder.Encode(src, dst, audio, video, 0, 0);
            // The wait gives up after 60 seconds, so a missing event fails the test instead of
            // hanging it.
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(60)));
            // The 200 ms pause gives a late completion or error event time to arrive, so the
            // single-outcome assert can see it.
            System.Threading.Thread.Sleep(200);
            outcomes = count;
            return result.Task.Result;
        }

        [Fact]
        public void TranscodesToTheAskedSizeWithProgressTo100()
        {
            // GetTempFileName creates an empty file at this path, and the encoder writes its
            // output over it.
            string dst = Path.GetTempFileName();
            var progress = new List<double>();
            int outcomes;
            Assert.Equal("completed:" + dst, Encode(_files.Clip, dst, progress, out outcomes));
            Assert.Equal(1, outcomes);
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.All(progress, p => Assert.InRange(p, 0, 100));
            var output = new VideoObject(dst);
            Assert.Equal(160, output.FrameWidth);
            Assert.Equal(120, output.FrameHeight);
            // The output keeps the 2-second length of the fixture clip while being scaled to the
            // asked 160x120.
            Assert.Equal(2u, output.Duration);
            File.Delete(dst);
        }

        [Fact]
        public void BrokenSourceRaisesOnlyTheErrorEvent()
        {
            string dst = Path.GetTempFileName();
            int outcomes;
            // The broken file is written into the fixture folder, so Dispose removes it with the
            // rest.
            Assert.StartsWith("error:", Encode(_files.Write("broken.mp4", "not a video"), dst, new List<double>(), out outcomes));
            Assert.Equal(1, outcomes);
            File.Delete(dst);
        }
    }
}
