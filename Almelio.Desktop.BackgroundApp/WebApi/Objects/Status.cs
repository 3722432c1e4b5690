namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Values of the "status" field of every server answer.
    /// </summary>
    public enum STATUS_VALUE
    {
        OK,
        FAIL,
        SUCCESS
    }

    /// <summary>
    /// Movie states; OK and VRERD are only sent as filters of api/video/mine.
    /// </summary>
    public enum VIDEO_STATUS
    {
        INIT,
        PRCS,
        DONE,
        DRFT,
        ERR,
        CNCL,
        OK,
        VRERD
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class Status
    {
        public STATUS_VALUE status { get; set; }
        public string error { get; set; }
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class VideoSession : Status
    {
        public long Vsid { get; set; }
    }

    /// <summary>
    /// Answer of api/windows/ver.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class UpdateData : Status
    {
        public string last_ver { get; set; }
        public string installation_file { get; set; }
        public string release_notes { get; set; }
    }
}
