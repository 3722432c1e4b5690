/*
 * Uses the shared MediaFiles fixture to check MediaObjectFactory.CreateNew. It must pick
 * ImageObject or VideoObject for the file and read size, date and orientation or duration. A file
 * type it does not support gives null, while unreadable content under a media extension throws
 * IOException.
 */
using System;
using System.Drawing;
using System.IO;
using Almelio.Desktop.Media.Database;
using Xunit;

namespace Almelio.Tests.Media
{
    public class MediaObjectFactoryTests : IClassFixture<MediaFiles>
    {
        readonly MediaFiles _files;

        public MediaObjectFactoryTests(MediaFiles files)
        {
            _files = files;
        }

        [Fact]
        public void ReadsPhotoSizeExifDateAndOrientation()
        {
            var photo = Assert.IsType<ImageObject>(MediaObjectFactory.CreateNew(_files.Photo));
            Assert.Equal(64, photo.Width);
            Assert.Equal(48, photo.Height);
            Assert.Equal(new DateTime(2019, 7, 19, 10, 20, 30), photo.DateOfInterest);
            // Checks the EXIF orientation written by the fixture.
            Assert.Equal(RotateFlipType.Rotate90FlipNone, photo.Meta.Rotation);
        }

        [Fact]
        public void ReadsVideoDisplayedSizeDurationAndCreationTime()
        {
            var clip = Assert.IsType<VideoObject>(MediaObjectFactory.CreateNew(_files.Clip));
            // The source is 320x240 and tagged rotate=90, so the displayed width and height are
            // swapped: 240 by 320.
            Assert.Equal(240, clip.FrameWidth);
            Assert.Equal(320, clip.FrameHeight);
            Assert.Equal(2u, clip.Duration);
            // The fixture stored the creation time as UTC, and the object reports it converted to
            // local time.
            Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime(), clip.DateOfInterest);
        }

        [Fact]
        public void RejectsUnsupportedAndBrokenFiles()
        {
            // An unsupported extension is not an error: the factory returns null. Only bad content
            // under a known extension throws.
            Assert.Null(MediaObjectFactory.CreateNew(_files.Write("notes.txt", "text")));
            Assert.Throws<IOException>(() => MediaObjectFactory.CreateNew(_files.Write("broken.jpg", "not a photo")));
            Assert.Throws<IOException>(() => MediaObjectFactory.CreateNew(_files.Write("broken.mov", "not a video")));
        }
    }
}
