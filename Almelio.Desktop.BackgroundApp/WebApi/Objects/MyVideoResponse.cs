/*
 * Holds one page of the user's video list, with paging counters, on top of the inherited status
 * fields.
 */
namespace Almelio.Desktop.BackgroundApp.WebApi.Objects
{
    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    internal class MyVideoResponse : Status
    {
        public VideoItem[] items { get; set; }

        /// <summary>
        /// These three counters describe where this page of items sits within the full list.
        /// </summary>
        public int curr_page { get; set; }
        public int num_pages { get; set; }
        public int total_items { get; set; }
    }
}
