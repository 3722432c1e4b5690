/*
 * Album data and the response wrappers that carry albums, videos or a device code. The property
 * names are kept lowercase and snake_case as written, with the naming inspection suppressed on
 * each class. Each response derives from Status, so it carries whatever Status defines alongside
 * its payload. Sketch adds nothing of its own to VideoSession.
 */
namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Album
    {
        public string title { get; set; }
        public string hash { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class AlbumResponse : Status
    {
        public Album[] albums { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class VideoFromAlbumResponse : Status
    {
        public VideoItem[] videos { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class DeviceCode : Status
    {
        public string device_code { get; set; }
    }

    /// <summary>
    /// Parameter of ApiClient.UploadSketch, which the server does not support.
    /// </summary>
    internal class Sketch : VideoSession
    {
    }
}
