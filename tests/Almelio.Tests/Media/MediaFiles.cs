/*
 * A class fixture that builds test media once in a fresh temp folder. It makes a 64x48 JPEG with a
 * hand-built EXIF segment spliced in, then a 2-second ffmpeg test clip remuxed with a creation
 * time and rotate=90 metadata. ffmpeg must be on PATH, and the constructor throws if either ffmpeg
 * run fails. Write adds other files to the same folder, and Dispose deletes the folder and
 * everything in it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Almelio.Tests.Media
{
    /// <summary>
    /// Test media made once per test class: a photo with EXIF date and orientation, and a 2 s clip turned 90 degrees.
    /// </summary>
    public class MediaFiles : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "almelio-media-" + Guid.NewGuid().ToString("N"));
        public string Photo { get { return Path.Combine(Folder, "photo.jpg"); } }
        public string Clip { get { return Path.Combine(Folder, "clip.mp4"); } }

        public MediaFiles()
        {
            Directory.CreateDirectory(Folder);
            using (var bitmap = new Bitmap(64, 48))
            using (var jpeg = new MemoryStream())
            {
                bitmap.Save(jpeg, ImageFormat.Jpeg);
                byte[] bytes = jpeg.ToArray();
                // The test class expects orientation 6 to be read back as Rotate90FlipNone.
                byte[] exif = ExifSegment("2019:07:19 10:20:30", 6);
                using (var file = File.Create(Photo))
                {
                    // The first two bytes are the JPEG start-of-image marker. The APP1 segment
                    // goes right after it, then the rest of the encoded image follows unchanged.
                    file.Write(bytes, 0, 2);
                    file.Write(exif, 0, exif.Length);
                    file.Write(bytes, 2, bytes.Length - 2);
                }
            }
            string plain = Path.Combine(Folder, "plain.mp4");
            // Renders a 320x240, 10 fps, 2-second test pattern with a sine tone as audio, in
            // yuv420p.
            Ffmpeg("-f lavfi -i testsrc=d=2:s=320x240:r=10 -f lavfi -i sine=d=2 -shortest -pix_fmt yuv420p \"" + plain + "\"");
            // Copies the streams without re-encoding. It only adds a container creation time and a
            // 90-degree rotate tag on the video stream, which is why readers report the clip as
            // 240 wide and 320 high.
            Ffmpeg("-i \"" + plain + "\" -c copy -metadata creation_time=2020-05-01T10:00:00Z -metadata:s:v:0 rotate=90 \"" + Clip + "\"");
        }

        public string Write(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// A JPEG APP1 segment (little-endian TIFF) holding Orientation in IFD0 and DateTimeOriginal in the Exif IFD.
        /// </summary>
        static byte[] ExifSegment(string taken, ushort orientation)
        {
            var tiff = new MemoryStream();
            var w = new BinaryWriter(tiff);
            // Writes "II" for little-endian, the TIFF magic 42 and the offset 8, where IFD0 begins
            // right after this 8-byte header.
            w.Write(new byte[] { 0x49, 0x49, 0x2A, 0x00 }); w.Write(8);
            w.Write((ushort)2);
            // Orientation tag, type SHORT, count 1. The value is written as a 4-byte int, so in
            // little-endian order the short sits in the first two bytes of the value field.
            w.Write((ushort)0x0112); w.Write((ushort)3); w.Write(1); w.Write((int)orientation);
            // Exif IFD pointer, type LONG. It points to 38 because IFD0 takes 2 (count) + 2×12
            // (entries) + 4 (next offset) bytes from offset 8, and 8 + 30 = 38.
            w.Write((ushort)0x8769); w.Write((ushort)4); w.Write(1); w.Write(38);
            w.Write(0);
            w.Write((ushort)1);
            // DateTimeOriginal, type ASCII, count 20, which is 19 characters plus NUL. The string
            // lies at 56 because the Exif IFD takes 2 + 12 + 4 = 18 bytes from 38.
            w.Write((ushort)0x9003); w.Write((ushort)2); w.Write(20); w.Write(56);
            w.Write(0);
            w.Write(Encoding.ASCII.GetBytes(taken + "\0"));
            w.Flush();
            byte[] body = tiff.ToArray();
            var segment = new MemoryStream();
            // The JPEG segment length counts its own 2 length bytes and the 6-byte "Exif\0\0"
            // header but not the FF E1 marker, and it is written big-endian.
            int length = body.Length + 8;
            segment.Write(new byte[] { 0xFF, 0xE1, (byte)(length >> 8), (byte)length }, 0, 4);
            segment.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
            segment.Write(body, 0, body.Length);
            return segment.ToArray();
        }

        static void Ffmpeg(string args)
        {
            // "-v error" keeps ffmpeg quiet unless it fails, and "-y" lets it overwrite an
            // existing output file.
            using (var p = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y " + args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException("ffmpeg " + args);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
