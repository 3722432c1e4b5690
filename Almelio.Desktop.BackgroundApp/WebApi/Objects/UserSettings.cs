/*
 * Shapes of two settings answers: account settings with session limits and the photo transcoding
 * size, and device configuration with two encoder profiles. The nested classes follow the answer's
 * nesting. A limit is therefore read through general, then session_limit, then the field, and each
 * step is a reference that is null unless it was set. Numeric fields default to 0 when never
 * assigned.
 */
namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Answer of api/account/settings. A non-null active_package means a premium account.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class UserSettings
    {
        /// <summary>
        /// A null package means the account has no premium package.
        /// </summary>
        public Package active_package { get; set; }
        public General general { get; set; }

        public class Package
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        public class General
        {
            /// <summary>
            /// Null when the settings object was built without one, so readers must check it before
            /// reaching a limit.
            /// </summary>
            public SessionLimit session_limit { get; set; }
            public TranscodingSettings transcoding { get; set; }
        }

        public class SessionLimit
        {
            public int image_pt { get; set; }
            public int max_images { get; set; }
            public int max_clips { get; set; }
            public int max_duration { get; set; }
            public int min_total_src { get; set; }
            public int max_size { get; set; }
        }

        public class TranscodingSettings
        {
            /// <summary>
            /// Photo settings come one level below transcoding, so max_dimension is read as
            /// transcoding.photo.max_dimension.
            /// </summary>
            public PhotoSettings photo { get; set; }
        }

        public class PhotoSettings
        {
            public int max_dimension { get; set; }
        }
    }

    /// <summary>
    /// Answer of api/device_conf: the encoder profiles.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DeviceConfiguration
    {
        public TranscodingProfile transcoding { get; set; }

        public class TranscodingProfile
        {
            /// <summary>
            /// Two profiles, high and fast, with the same fields each; either may be null until
            /// assigned.
            /// </summary>
            public Transcoding ffmpeg_high { get; set; }
            public Transcoding ffmpeg_fast { get; set; }

            public class Transcoding
            {
                public int width { get; set; }
                public int height { get; set; }
                public int bitrate { get; set; }
                public int MF_MT_MPEG2_LEVEL { get; set; }
                public int MF_MT_MPEG2_PROFILE { get; set; }
            }
        }
    }
}
