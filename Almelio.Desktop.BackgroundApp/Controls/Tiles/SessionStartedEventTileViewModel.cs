/*
 * Event tile built from a normal tile; its constructor's only own step sets the gallery image
 * amount to one.
 */
namespace Almelio.Desktop.BackgroundApp.Controls.Tiles
{
    public class SessionStartedEventTileViewModel : BaseEventTileViewModel
    {

        public SessionStartedEventTileViewModel(NormalEventTileViewModel baseObj)
            : base(baseObj)
        {
            CURRENT_GALLERY_IMAGE_AMOUNT = 1;
        }

    }
}
