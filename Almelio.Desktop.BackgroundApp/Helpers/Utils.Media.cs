using System.Collections.Generic;
using System.Linq;
using Almelio.Desktop.BackgroundApp.Providers;
using Almelio.Desktop.Media.Database;

namespace Almelio.Desktop.BackgroundApp.Helpers
{
    public static partial class Utils
    {
        /// <summary>
        /// Seconds of footage: each photo counts the server's image_pt, each clip its length.
        /// </summary>
        public static long GetFootageDuration(IList<IImageObject> images, IList<IVideoObject> videos)
        {
            var settings = SingletonBase<UserInfoService>.Instance.UserSettings;
            long photoSeconds = settings != null ? settings.general.session_limit.image_pt : 0;
            return images.Count * photoSeconds + videos.Sum(v => (long)v.Duration);
        }
    }
}
