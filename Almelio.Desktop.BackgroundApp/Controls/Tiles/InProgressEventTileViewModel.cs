/*
 * An event tile that wraps a normal tile for a session in progress. It stores the session content
 * and an id, and sets the base gallery image amount to one. ResetState points the wrapped normal
 * tile's CurrentTileVM back at that normal tile.
 */
using Almelio.Desktop.BackgroundApp.Processing;

namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    public class InProgressEventTileViewModel : BaseEventTileViewModel
    {
        private NormalEventTileViewModel NormalTile { get; set; }
        public long DedicatedSessionVsId { get; set; }
        private SessionContent content { get; set; }
        
        public InProgressEventTileViewModel(NormalEventTileViewModel baseObj, long vsid, SessionContent content) : base(baseObj)
        {
           
            CURRENT_GALLERY_IMAGE_AMOUNT = 1;
            NormalTile = baseObj;
            this.content = content;
            DedicatedSessionVsId = vsid;
        }

        public void ResetState()
        {
            _log.Debug("Reset tile set for {0} event", CurrentEventModel.EventName);
            // This makes the normal tile current again in views bound to its CurrentTileVM.
            NormalTile.CurrentTileVM = NormalTile;
        }
    }
}
