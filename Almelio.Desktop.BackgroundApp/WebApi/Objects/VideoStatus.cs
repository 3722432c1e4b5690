/*
 * Holds the reply to a processing status query: the session's status, an estimate and the video
 * hash, on top of the inherited Status fields.
 */
namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    internal class VideoStatus : Status
    {
        public VIDEO_STATUS session_status;
        public int estimate;
        public string hash;
    }
}
