/*
 * Checks that a session made with empty photo and video lists reports neither preparation nor
 * upload as completed; the finally block marks the session invalid whatever the asserts do.
 */
using System.Collections.Generic;
using Almelio.Desktop.BackgroundApp.Processing;
using Almelio.Desktop.Media.Database;
using Xunit;

namespace Almelio.Tests.Create
{
    public class MediaSessionTests
    {
        [Fact]
        public void SessionWithNoFootageIsNotCompleted()
        {
            var session = new MediaSession(1, new SessionContent { photoSrcPath = new List<IImageObject>(), videoSrcPath = new List<IVideoObject>() });
            try
            {
                Assert.False(session.IsPreparationCompleted);
                Assert.False(session.IsUploadCompleted);
            }
            finally
            {
                session.IsSessionValid = false;
            }
        }
    }
}
