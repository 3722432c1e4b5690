/*
 * Data shapes for uploading a source video in parts. UploadSource describes the whole file and its
 * video properties, and UploadSourceResponse returns a hash together with chunk-size limits. Chunk
 * carries one piece of the file along with that hash and its position. Chunkv3Response returns an
 * upload address and parameters. The request types extend VideoSession and the responses extend
 * Status, so each picks up those shared members.
 */
using System.Collections.Generic;

namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Upload Source video support.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    internal class UploadSource : VideoSession
    {
        public string order;
        /// <summary>
        /// The date is an integer value here, unlike the string dates in the list replies.
        /// </summary>
        public long date;
        /// <summary>
        /// Raw file bytes; the upper-case name is kept as the wire key.
        /// </summary>
        public byte[] FILE;
        public string file_name;
        public long file_size;
        /// <summary>
        /// chunk_size and file_size are longs, so files larger than 2 GB fit.
        /// </summary>
        public long chunk_size;
        public int duration;
        public float fps;
        public int width;
        public int height;
        public string meta;
        public string client_file_id;
        public string device_id;
        public string gdrive_file_id;
        public string google_access_token;
        /// <summary>
        /// An int rather than a bool, sent as a number.
        /// </summary>
        public int no_video_info;
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    [SuppressMessage("ReSharper", "SuggestVarOrType_BuiltInTypes")]
    internal class VideoMetadata : VideoSession
    {
        /// <summary>
        /// Fields that describe a video's presentation, sent on top of the VideoSession members.
        /// </summary>
        public string audio_track_id;
        public string theme_id;
        public string video_title;
    }

    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    internal class UploadSourceResponse : Status
    {
        /// <summary>
        /// The same hash later travels in each Chunk request.
        /// </summary>
        public string hash;
        public long chunk_size;
        /// <summary>
        /// max_chunks and min_chunk_size bound how the file may be split; the numbers come from the
        /// server.
        /// </summary>
        public int max_chunks;
        public long min_chunk_size;
    }

    /// <summary>
    /// chunk data
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    [SuppressMessage("ReSharper", "CollectionNeverUpdated.Global")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    internal class Chunk : VideoSession
    {
        public string hash;
        /// <summary>
        /// Holds only this chunk's bytes, while file_size still gives the size of the whole file.
        /// </summary>
        public byte[] FILE;
        public int chunks_num;
        /// <summary>
        /// chunk_index identifies this piece among chunks_num pieces of the same file.
        /// </summary>
        public int chunk_index;
        public string v3_protocol;
        public long file_size;
        public long chunk_size;
        public string file_name;
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    internal class Chunkv3Response : Status
    {
        public string upload_url;
        public bool need_redirect;
        /// <summary>
        /// Keys and values are plain strings, so numeric parameters arrive as text.
        /// </summary>
        public Dictionary<string, string> upload_params;
        public string ordering;

        [SuppressMessage("ReSharper", "InconsistentNaming")]
        [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
        [SuppressMessage("ReSharper", "UnassignedField.Global")]
        internal class UploadParams : VideoSession
        {
            /// <summary>
            /// The nested UploadParams type extends VideoSession and repeats some of Chunk's
            /// identity fields, plus width and height.
            /// </summary>
            public string hash;
            public int chunks_num;
            public int chunk_index;
            public long file_size;
            public int width;
            public int height;
        }
    }
}
